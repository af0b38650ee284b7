/*
 * Hands out ILog instances that write each message through System.Diagnostics.Trace. It also hands
 * out tracers that log at Debug level when they are created and when they are disposed. Wrapping a
 * method body in a using block over GetTracer therefore logs the leave message when the block
 * ends, also when it ends by an exception.
 */
using System;
using System.Diagnostics;

namespace com.mivenia.framework.common.logging
{
    public static class LogManager
    {
        public static ILog GetLogger(Type type)
        {
            return new TraceLogger(type.Name);
        }

        /// <summary>
        /// writes the entering and the leaving of the calling method at Debug level
        /// </summary>
        public static IDisposable GetTracer(ILog logger)
        {
            // StackFrame(1) is the frame of the method that called GetTracer, so that method's
            // name, not GetTracer's, appears in both messages.
            return new Tracer(logger, new StackFrame(1).GetMethod().Name);
        }

        private class TraceLogger : ILog
        {
            private readonly string _typeName;

            public TraceLogger(string typeName)
            {
                _typeName = typeName;
            }

            public void Debug(string message) { Write("DEBUG", message); }
            public void Info(string message) { Write("INFO", message); }
            public void Warn(string message) { Write("WARN", message); }
            public void Error(string message) { Write("ERROR", message); }

            private void Write(string level, string message)
            {
                // A line reads like "DEBUG ExifAnalyzer: message"; only the short type name is
                // kept, without its namespace.
                Trace.WriteLine(level + " " + _typeName + ": " + message);
            }
        }

        private class Tracer : IDisposable
        {
            private readonly ILog _logger;
            private readonly string _methodName;

            public Tracer(ILog logger, string methodName)
            {
                _logger = logger;
                _methodName = methodName;
                _logger.Debug("Betrete " + _methodName);
            }

            public void Dispose()
            {
                _logger.Debug("Verlasse " + _methodName);
            }
        }
    }
}
