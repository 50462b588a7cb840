/*
 * Stand-in for the Exceptionless client, which is not served here: only the members the installer
 * calls. Submitted events wait in an in-memory queue; ProcessQueue empties it, since no
 * Exceptionless service is reachable from this machine.
 */
using System;
using System.Collections.Concurrent;

namespace Exceptionless
{
    public class ExceptionlessClient
    {
        private readonly ConcurrentQueue<string> _queue = new ConcurrentQueue<string>();
        private bool _registered;

        public static ExceptionlessClient Default { get; } = new ExceptionlessClient();

        public ExceptionlessConfiguration Configuration { get; } = new ExceptionlessConfiguration();

        public void Register(bool showDialog)
        {
            _registered = true;
        }

        public void Shutdown(AppDomain appDomain)
        {
            _registered = false;
        }

        public void SubmitException(Exception exception)
        {
            _queue.Enqueue(exception.ToString());
        }

        public void SubmitLog(string message)
        {
            if (_registered)
                _queue.Enqueue(message);
        }

        public void ProcessQueue()
        {
            string ignored;
            while (_queue.TryDequeue(out ignored))
            {
            }
        }
    }
}
