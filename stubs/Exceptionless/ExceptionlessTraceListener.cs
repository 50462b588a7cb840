/*
 * Stand-in for the Exceptionless trace listener: every traced line becomes a log event of the
 * default client while that client is registered.
 */
using System.Diagnostics;

namespace Exceptionless.Diagnostics
{
    public class ExceptionlessTraceListener : TraceListener
    {
        public override void Write(string message)
        {
            ExceptionlessClient.Default.SubmitLog(message);
        }

        public override void WriteLine(string message)
        {
            ExceptionlessClient.Default.SubmitLog(message);
        }
    }
}
