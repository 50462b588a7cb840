/*
 * Combines the progress of a series of operations, all reported through one shared progress
 * object, into a single 0-100 total. Each operation gets an equal share: finished operations count
 * in full and the running one counts in proportion to its percentage. The total is only ever
 * raised. Call InitInstallFlow with the operation count before the first operation reports; until
 * then one operation is assumed.
 */
using System;
using Installer.Core.Helpers.Log;

namespace Installer.Core.Helpers.Progress
{
	public class TotalProgressReporter : ITotalProgressReporter<int>, IDisposable
	{
		private readonly ILogger _logger = LogManager.GetCurrentClassLogger();
		private int _expectedOperationsCount;
		private int _completedOperationsCount;
		private int _totalProgress;

		public event Action<int> TotalProgressChanged;

		public IProgress<int> CurrentOperationProgress { get; }

		public TotalProgressReporter(IProgress<int> currentProgress)
		{
			CurrentOperationProgress = currentProgress;
			CurrentOperationProgress.ProgressReported += OperationProgressReported;
			CurrentOperationProgress.Reseted += OperationProgressReseted;
			CurrentOperationProgress.Completed += CurrentOperationCompleted;
			_expectedOperationsCount = 1;
		}

		public void InitInstallFlow(int expectedOperationsCount)
		{
			_expectedOperationsCount = expectedOperationsCount;
		}

		private void OperationProgressReported(int i)
		{
			RecalculateTotalProgress(i);
		}

		private void OperationProgressReseted()
		{
			RecalculateTotalProgress();
		}

		private void CurrentOperationCompleted()
		{
			// Completions beyond the expected count are logged and not counted, so the completed
			// count never passes the expected count.
			if (_completedOperationsCount < _expectedOperationsCount)
				_completedOperationsCount++;
			else
				_logger.Warn("Count of completed operations exceeds expected count of all operations");

			RecalculateTotalProgress();
		}

		/// <summary>
		/// Example: 4 expected, 1 completed, current at 50: each share is 25, the finished part is
		/// 25 and the current part is 50/100*25 = 12.5, so the total is (int)37.5 = 37. Resets and
		/// completions pass 0 for the current operation.
		/// </summary>
		private void RecalculateTotalProgress(int currentOperationProgress = 0)
		{
			var newProgress = 0;
			if (_completedOperationsCount == _expectedOperationsCount)
			{
				newProgress = 100;
			}
			else
			{
				const int maxProgress = 100;
				var maxOneOperationProgress = (1.0 / _expectedOperationsCount) * maxProgress;
				double progressInFinishedOperations = maxOneOperationProgress * _completedOperationsCount;
				double currentOperationProgressRelatively = (double)currentOperationProgress / maxProgress * maxOneOperationProgress;
				newProgress = (int)(progressInFinishedOperations + currentOperationProgressRelatively);
			}

			// A reset would drop the running share back to zero; accepting only increases keeps
			// the reported total from moving backwards.
			if (newProgress > _totalProgress)
			{
				_totalProgress = newProgress;
				TotalProgressChanged?.Invoke(_totalProgress);
			}
		}

		private void UnsubscribeEvents()
		{
			if (CurrentOperationProgress != null)
			{
				CurrentOperationProgress.ProgressReported -= OperationProgressReported;
				CurrentOperationProgress.Reseted -= OperationProgressReseted;
				CurrentOperationProgress.Completed -= CurrentOperationCompleted;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected bool _disposed;
		protected virtual void Dispose(bool disposing)
		{
			if (_disposed)
				return;

			_disposed = true;
			if (disposing)
			{
				UnsubscribeEvents();
			}
		}
	}
}
