/*
 * Gives callers loggers that write through Trace and tag each message with a name, either given or
 * taken from the calling class. Each call returns a new logger, and nothing is cached.
 */
using System.Diagnostics;

namespace PellaRa.LineGene.Commons.Log
{
    /// <summary>
    /// Hands out named loggers that write through System.Diagnostics.Trace.
    /// </summary>
    public class LogManager
    {
        public static LogManager Default { get; } = new LogManager();

        public ILogger GetLogger(string name)
        {
            return new TraceLogger(name);
        }

        /// <summary>
        /// Names the logger after the class that calls this method.
        /// </summary>
        public static ILogger GetCurrentClassLogger()
        {
            // Frame 1 is the method that called this one, so that method's declaring type names
            // the logger.
            return new TraceLogger(new StackFrame(1, false).GetMethod().DeclaringType.FullName);
        }

        private class TraceLogger : ILogger
        {
            private readonly string _name;

            public TraceLogger(string name)
            {
                _name = name;
            }

            public bool IsDebugEnabled
            {
                // Reports enabled whenever any trace listener is registered.
                get { return Trace.Listeners.Count > 0; }
            }

            public void Debug(string format, params object[] args)
            {
                // The logger name is passed as the Trace category.
                Trace.WriteLine(string.Format(format, args), _name);
            }

            public void Info(string message)
            {
                Trace.WriteLine(message, _name);
            }
        }
    }
}
