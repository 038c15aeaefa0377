// Stand-in for SimpleLogger's Logger: writes each message to the engine's Debug (or, muted, to the
// console) and passes it to the handlers added. Plain messages of a class are written only once the
// class has been added through Configurator; warnings and errors always are.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace SimpleLogger
{
    public static class Logger
    {
        public enum Level
        {
            Info,
            Warning,
            Error
        }

        public static readonly ClassConfigurator Configurator = new ClassConfigurator();

        /// <summary>
        /// Logs the name of the calling method.
        /// </summary>
        public static void Log()
        {
            var method = new StackFrame(1).GetMethod();
            Write(Level.Info, null, method == null ? "?" : method.DeclaringType + "." + method.Name, false);
        }

        public static void Log(string message, bool muteUnity = false)
        {
            Write(Level.Info, null, message, muteUnity);
        }

        public static void Log(Level level, string message, bool muteUnity = false)
        {
            Write(level, null, message, muteUnity);
        }

        public static void Log<T>(string message, bool muteUnity = false)
        {
            Write(Level.Info, typeof(T), message, muteUnity);
        }

        public static void Log<T>(Level level, string message, bool muteUnity = false)
        {
            Write(level, typeof(T), message, muteUnity);
        }

        /// <summary>
        /// The text itself as a plain message.
        /// </summary>
        public static void Log(this string message)
        {
            Write(Level.Info, null, message, false);
        }

        /// <summary>
        /// A message of the sender's class, as Log&lt;T&gt;.
        /// </summary>
        public static void Log(this object sender, string message, bool muteUnity = false)
        {
            Write(Level.Info, sender.GetType(), message, muteUnity);
        }

        public static void Log(this object sender, Level level, string message, bool muteUnity = false)
        {
            Write(level, sender.GetType(), message, muteUnity);
        }

        private static void Write(Level level, Type callingClass, string message, bool muteUnity)
        {
            string prefix = null;
            if (callingClass != null && !Configurator.TryGetPrefix(callingClass, out prefix) && level == Level.Info)
            {
                return;
            }
            var text = callingClass == null ? message : "[" + callingClass.Name + "] " + prefix + message;
            if (muteUnity)
            {
                Console.WriteLine(level + ": " + text);
            }
            else if (level == Level.Error)
            {
                UnityEngine.Debug.LogError(text);
            }
            else if (level == Level.Warning)
            {
                UnityEngine.Debug.LogWarning(text);
            }
            else
            {
                UnityEngine.Debug.Log(text);
            }
            LoggerHandlerManager.Publish(new LogMessage(level, text, callingClass, muteUnity));
        }

        /// <summary>
        /// The classes whose plain messages are written, each with the prefix given for it.
        /// </summary>
        public sealed class ClassConfigurator
        {
            private readonly Dictionary<Type, string> _classes = new Dictionary<Type, string>();

            public ClassConfigurator AddClass<T>(string prefix)
            {
                return AddClass(typeof(T), prefix);
            }

            public ClassConfigurator AddClass(Type type, string prefix)
            {
                if (type != null)
                {
                    lock (_classes)
                    {
                        _classes[type] = prefix ?? string.Empty;
                    }
                }
                return this;
            }

            internal bool TryGetPrefix(Type type, out string prefix)
            {
                lock (_classes)
                {
                    return _classes.TryGetValue(type, out prefix);
                }
            }
        }
    }
}
