/*
 * Percentage progress of one operation that raises its events to whoever listens.
 */
using System;

namespace Installer.Core.Helpers.Progress
{
	public class Progress : IProgress<int>
	{
		public event Action<int> ProgressReported;
		public event Action Reseted;
		public event Action Completed;

		public void Report(int value)
		{
			ProgressReported?.Invoke(value);
		}

		public void Reset()
		{
			Reseted?.Invoke();
		}

		public void SetCompleted()
		{
			Completed?.Invoke();
		}
	}
}
