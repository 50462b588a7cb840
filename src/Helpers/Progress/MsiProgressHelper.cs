/*
 * Converts MSI progress messages into a 0-100 percentage on an IProgress<int>. The installation is
 * treated as up to three phases of one third each, and each phase begins with an OperationStart
 * message that sets its tick total.
 */
using InstallManager.Msi;

namespace Installer.Core.Helpers.Progress
{
	internal class MsiProgressHelper
	{
		private const double MaxProgress = 100;
		private const int ExpectedCountOfResets = 2;
		private readonly IProgress<int> _progress;
		private int _msiProgress;

		public MsiProgressHelper(IProgress<int> progress)
		{
			_progress = progress;
			_maxMsiProgress = (int)MaxProgress;
		}

		private int _maxMsiProgress;
		private int _realProgress;

		// The first OperationStart opens the first phase and brings the count to zero.
		private int _countOfResets = -1;

		public int RealProgress
		{
			get
			{
				// Example: in the third phase the earlier phases give 66.67; 50 of 200 ticks adds
				// 25/3 = 8.33, so the result is 75. A value above 100 leaves the last value in
				// place.
				var progressFromSeriesOfMsi = _countOfResets * MaxProgress / 3;
				var newProgress = (int)((_msiProgress * MaxProgress / _maxMsiProgress) / 3 + progressFromSeriesOfMsi);

				if (newProgress <= MaxProgress)
					_realProgress = newProgress;

				return _realProgress;
			}
		}

		public void ReportComplete()
		{
			_progress.SetCompleted();
		}

		private void Report(int value)
		{
			_msiProgress += value;
			_progress.Report(RealProgress);
		}

		private void Reset(int maxValue)
		{
			// Phases past the third stay counted as the third, so any later phase keeps scaling
			// within the last third.
			if (_countOfResets < ExpectedCountOfResets)
				_countOfResets++;

			_maxMsiProgress = maxValue;
			_msiProgress = 0;
		}

		public void HandleMsiProgress(MsiProgressMessage progressMessage)
		{
			var value = progressMessage.Value.Value;
			if (progressMessage.ProgressMessageType.Value == MsiProgressMessageType.OperationStart)
				Reset(value);
			else if (progressMessage.ProgressMessageType.Value == MsiProgressMessageType.ProgressReport)
				Report(value);
		}
	}
}
