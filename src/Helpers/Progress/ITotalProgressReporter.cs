/*
 * Combines the progress of a series of operations into one total.
 */
using System;

namespace Installer.Core.Helpers.Progress
{
	public interface ITotalProgressReporter<T>
	{
		IProgress<T> CurrentOperationProgress { get; }

		event Action<T> TotalProgressChanged;

		void InitInstallFlow(int expectedOperationsCount);
	}
}
