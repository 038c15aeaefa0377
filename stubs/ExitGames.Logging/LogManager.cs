// Stand-in for ExitGames.Logging's LogManager: loggers named after their class, writing to System.Diagnostics.Trace.
using System.Diagnostics;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("QuaneRel.Client.Serialization")]

namespace ExitGames.Logging
{
    internal static class LogManager
    {
        /// <summary>
        /// A logger named after the class whose static initializer or method calls this.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ILogger GetCurrentClassLogger()
        {
            return new TraceLogger(new StackFrame(1, false).GetMethod().DeclaringType.FullName);
        }

        private sealed class TraceLogger : ILogger
        {
            private readonly string _name;

            public TraceLogger(string name)
            {
                _name = name;
            }

            public void Debug(string message) { Write("DEBUG", message); }
            public void Error(string message) { Write("ERROR", message); }
            public void Fatal(string message) { Write("FATAL", message); }
            public void Info(string message) { Write("INFO", message); }
            public void Warn(string message) { Write("WARN", message); }

            private void Write(string level, string message)
            {
                Trace.WriteLine(message, level + " " + _name);
            }
        }
    }
}
