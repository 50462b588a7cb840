/*
 * Sends a handled exception with a message to Exceptionless.
 */
using System;
using Exceptionless;

namespace Installer.Core.Helpers
{
	public static class ExceptionlessExt
	{
		public static void SendToExceptionless(Exception exception, string message)
		{
			ExceptionlessClient.Default.SubmitException(new Exception(message, exception));
		}
	}
}
