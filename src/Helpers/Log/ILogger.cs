/*
 * Writes installer log messages at the info, debug, warning and error levels.
 */
using System;

namespace Installer.Core.Helpers.Log
{
	public interface ILogger
	{
		void Info(string message);
		void Debug(Exception exception, string message);
		void Debug(string message);
		void Warn(Exception exception, string message);
		void Warn(string message);
		void Error(string message);
		void Error(Exception exception, string message);
		void Error(Exception exception);
		void Flush();
	}
}
