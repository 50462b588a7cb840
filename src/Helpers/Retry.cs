/*
 * Runs a call up to three times with a short pause between tries; the last failure is rethrown.
 */
using System;
using System.Threading.Tasks;

namespace Installer.Core.Helpers
{
	public static class Retry
	{
		private const int Attempts = 3;
		private const int DelayMilliseconds = 500;

		public static async Task<T> ExecuteWithRetry<T>(Func<T> action)
		{
			for (var attempt = 1; ; attempt++)
			{
				try
				{
					return action();
				}
				catch (Exception)
				{
					if (attempt >= Attempts)
						throw;
				}
				await TaskEx.Delay(DelayMilliseconds);
			}
		}
	}
}
