// Stand-in for the engine's UnityEngine.Debug: the log goes to the console.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Write("", message);
        }

        public static void LogWarning(object message)
        {
            Write("Warning: ", message);
        }

        public static void LogError(object message)
        {
            Write("Error: ", message);
        }

        public static void LogException(Exception exception)
        {
            Write("Exception: ", exception);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write("", string.Format(format, args));
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write("Warning: ", string.Format(format, args));
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write("Error: ", string.Format(format, args));
        }

        // pauses the editor; a player has no editor, so the call does nothing there
        public static void Break()
        {
        }

        private static void Write(string level, object message)
        {
            Console.WriteLine(level + (message ?? "Null"));
        }
    }
}
