/*
 * Internal logging interface with one string method per severity level, from Debug to Warn.
 */
namespace ExitGames.Logging
{
    internal interface ILogger
    {
        void Debug(string message);
        void Error(string message);
        void Fatal(string message);
        void Info(string message);
        void Warn(string message);
    }
}
