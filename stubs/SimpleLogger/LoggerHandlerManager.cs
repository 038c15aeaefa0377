// Stand-in for SimpleLogger's handler list: every message logged goes to each handler added.
using System;
using System.Collections.Generic;

namespace SimpleLogger
{
    public interface ILoggerHandler
    {
        void Publish(LogMessage logMessage);
    }

    public sealed class LogMessage
    {
        public LogMessage(Logger.Level level, string text, Type callingClass, bool muteUnity)
        {
            Level = level;
            Text = text;
            CallingClass = callingClass;
            MuteUnity = muteUnity;
        }

        public Logger.Level Level { get; private set; }
        public string Text { get; private set; }
        public Type CallingClass { get; private set; }
        public bool MuteUnity { get; private set; }
    }

    public static class LoggerHandlerManager
    {
        private static readonly List<ILoggerHandler> _handlers = new List<ILoggerHandler>();

        public static void AddHandler(ILoggerHandler handler)
        {
            lock (_handlers)
            {
                _handlers.Add(handler);
            }
        }

        internal static void Publish(LogMessage message)
        {
            ILoggerHandler[] handlers;
            lock (_handlers)
            {
                handlers = _handlers.ToArray();
            }
            foreach (var handler in handlers)
            {
                handler.Publish(message);
            }
        }
    }
}
