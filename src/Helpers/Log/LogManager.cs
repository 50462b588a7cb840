/*
 * Sets up process-wide tracing and hands out Logger instances named after the class that asks for
 * them. ConfigureLogViaCode replaces all trace listeners, so it belongs once at startup, before
 * loggers write.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Exceptionless.Diagnostics;

namespace Installer.Core.Helpers.Log
{
	public class LogManager
	{
		private const string DefaultLoggerName = "DefaultLogger";
		private const string LogFileName = "installer.log";

		public static ExceptionlessTraceListener ExceptionlessListener { get; private set; }

		public static ILogger GetCurrentClassLogger()
		{
			return new Logger(GetClassFullName());
		}

		public static ILogger GetCurrentClassLogger(Type type)
		{
			return new Logger(type.Name);
		}

		public static void ConfigureLogViaCode()
		{
			var logfile = $"{ApplicationPathes.InstallerDataFolder}\\{LogFileName}";
			var logger = new FormattedTraceLogger(logfile);
			// Clearing removes the default listener; the three listeners added next receive every
			// Trace call from all loggers.
			Trace.Listeners.Clear();
			Trace.Listeners.Add(logger);
			Trace.Listeners.Add(new ConsoleTraceListener(false));
			Trace.Listeners.Add(ExceptionlessListener = new ExceptionlessTraceListener());
			Trace.AutoFlush = true;
			Trace.IndentSize = 4;

			// The file listener appends to an existing log, so the two blank lines set each run's
			// output apart from the previous one.
			logger.WriteLine(string.Empty);
			logger.WriteLine(string.Empty);
		}

		private static string GetClassFullName()
		{
			try
			{
				// Offset 2 skips this method and GetCurrentClassLogger and lands on the caller;
				// frames whose declaring type lives in mscorlib are skipped until a type outside
				// it is found.
				var offset = 2;
				string classFullName;
				Type type;
				do
				{
					var methodBase = new StackFrame(offset, false).GetMethod();
					type = methodBase.DeclaringType;
					if (type == null)
					{
						classFullName = methodBase.Name;
						break;
					}
					offset++;
					classFullName = type.Name;
				} while (type.Module.Name.Equals("mscorlib.dll", StringComparison.OrdinalIgnoreCase));
				return classFullName;
			}
			catch (Exception)
			{
				return DefaultLoggerName;
			}
		}
	}
}
