/*
 * Turns WebClient's event-based file download into a Task that yields the file path, and forwards
 * percentage updates to a progress object. The progress handler and the completion handler share
 * the _downloadCompleted flag under one lock, so once the download has reset or completed the
 * progress, no later percentage reaches it. Cancelling through the token gives a cancelled task,
 * and a download error gives a faulted task.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Installer.Core.Helpers.Progress;

namespace Installer.Core.Helpers
{
	public class WebClientAsyncWrapper
	{
		private readonly object _downloadCompletedSync = new object();
		private bool _downloadCompleted;

		public Task<string> DownloadFileAsync(string url, string filePath, CancellationToken ct, Progress.IProgress<int> progress)
		{
			var webClient = new WebClient();
			var tcs = new TaskCompletionSource<string>();
			var registration = default(CancellationTokenRegistration);

			_downloadCompleted = false;
			webClient.DownloadProgressChanged += (o, args) =>
			{
				if (_downloadCompleted)
					return;

				lock (_downloadCompletedSync)
				{
					if (!_downloadCompleted)
					{
						progress.Report(args.ProgressPercentage);
					}
				}
			};

			webClient.DownloadFileCompleted += (o, arg) =>
			{
				try
				{
					if (arg.Cancelled || ct.IsCancellationRequested)
					{
						ResetProgress(progress);
						tcs.TrySetCanceled();
						return;
					}

					if (arg.Error != null)
					{
						ResetProgress(progress);
						tcs.TrySetException(arg.Error);
						return;
					}

					CompleteProgress(progress);
					tcs.TrySetResult(filePath);
				}
				finally
				{
					registration.Dispose();
					webClient.Dispose();
				}
			};
			webClient.DownloadFileAsync(new Uri(url), filePath);
			// Registered once the download has started, so a token that is already cancelled stops
			// it too. Cancelling only asks WebClient to stop; the task ends cancelled when
			// DownloadFileCompleted then fires, even where the stop shows as an error.
			registration = ct.Register(() => webClient.CancelAsync());

			return tcs.Task;
		}

		private void CompleteProgress(Progress.IProgress<int> progress)
		{
			lock (_downloadCompletedSync)
			{
				_downloadCompleted = true;
				progress.SetCompleted();
			}
		}
		private void ResetProgress(Progress.IProgress<int> progress)
		{
			lock (_downloadCompletedSync)
			{
				_downloadCompleted = true;
				progress.Reset();
			}
		}
	}
}
