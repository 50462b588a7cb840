/*
 * Progress of one operation: reported values, a reset to the start and completion, each raised as
 * an event for the listeners.
 */
using System;

namespace Installer.Core.Helpers.Progress
{
	public interface IProgress<T>
	{
		event Action<T> ProgressReported;
		event Action Reseted;
		event Action Completed;

		void Report(T value);
		void Reset();
		void SetCompleted();
	}
}
