using SimpleLogger;
using UnityEngine;

namespace UnityClient.UnityLogger
{
    /// <summary>
    /// Writes log messages to the engine console at their level; muted ones are skipped.
    /// </summary>
    public class UnityConsoleHandler : ILoggerHandler
    {
        public void Publish(LogMessage logMessage)
        {
            if (logMessage.MuteUnity)
            {
                return;
            }
            switch (logMessage.Level)
            {
                case SimpleLogger.Logger.Level.Error:
                    Debug.LogError(logMessage.Text);
                    break;
                case SimpleLogger.Logger.Level.Warning:
                    Debug.LogWarning(logMessage.Text);
                    break;
                default:
                    Debug.Log(logMessage.Text);
                    break;
            }
        }
    }
}
