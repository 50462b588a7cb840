/*
 * Implements ILogger by sending each message through the static Trace API, prefixed with the
 * logger's name, so every registered trace listener receives it. With the listeners LogManager
 * sets up, a file line reads timestamp|Error|name|message.
 */
using System;
using System.Diagnostics;

namespace Installer.Core.Helpers.Log
{
	public class Logger : ILogger
	{
		private readonly string _loggerName;

		public Logger(string loggerName)
		{
			_loggerName = loggerName;
		}

		#region ILogger implementation

		public void Info(string message)
		{
			Trace.TraceInformation(LayoutMessage(message));
		}

		public void Debug(Exception exception, string message)
		{
		}

		public void Debug(string message)
		{
		}

		public void Warn(Exception exception, string message)
		{
			// The exception variants append the exception's ToString text, with its type, message
			// and stack trace, after the message.
			var ex = FormatExceptionMessage(exception, message);
			Trace.TraceWarning(LayoutMessage(ex));
		}

		public void Warn(string message)
		{
			Trace.TraceWarning(LayoutMessage(message));
		}

		public void Error(string message)
		{
			Trace.TraceError(LayoutMessage(message));
		}

		public void Error(Exception exception, string message)
		{
			var ex = FormatExceptionMessage(exception, message);
			Trace.TraceError(LayoutMessage(ex));
		}

		public void Error(Exception exception)
		{
			Trace.TraceError(LayoutMessage(exception.ToString()));
		}

		public void Flush()
		{
			// Pushes the buffered output of every trace listener to its target.
			Trace.Flush();
		}

		#endregion

		private string FormatExceptionMessage(Exception exception, string message)
		{
			return $"{message} Exception details: {exception}";
		}

		private string LayoutMessage(string message)
		{
			return $"{_loggerName}|{message}";
		}
	}
}
