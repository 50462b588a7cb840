/*
 * Writes trace events to a log file, one line each, in the form timestamp|event type|message.
 */
using System;
using System.Diagnostics;

namespace Installer.Core.Helpers.Log
{
	public class FormattedTraceLogger : TextWriterTraceListener
	{
		const string _dateTimeFormat = "yyyy-MM-dd HH:mm:ss.ffff";

		public FormattedTraceLogger(string logFile) : base(logFile)
		{
		}

		/// <summary>
		/// The single-message calls Trace.TraceInformation, TraceWarning and TraceError arrive
		/// through this overload.
		/// </summary>
		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
		{
			if (Filter != null && !Filter.ShouldTrace(eventCache, source, eventType, id, message, null, null, null))
				return;
			if (string.IsNullOrEmpty(message))
				return;
			WriteLine($"{DateTime.Now.ToString(_dateTimeFormat)}|{eventType}|{message}");
		}
	}
}
