/*
 * Publish drops every message below Error, and drops everything until Configure has set a
 * non-empty host. Otherwise it builds a GELF 1.1 record, serializes it with Json.NET and sends it
 * as a UTF-8 body to that host. The id fields use whatever SetGameCenterId and SetUserInfo last
 * stored, so records sent before those calls carry 0 and empty strings.
 */
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using SimpleLogger;
using UnityEngine;

namespace UnityClient.UnityLogger
{
    /// <summary>
    /// Sends error messages to the log server as GELF records, tagged with the player's ids once
    /// they are known.
    /// </summary>
    public class LogServerHandler : ILoggerHandler
    {
        /// <summary>
        /// Syslog severity 3, which GELF uses for errors.
        /// </summary>
        private const int GELF_ERROR_LEVEL = 3;

        private string _host;
        private string _gameCenterId = string.Empty;
        private int _userId;
        private string _username = string.Empty;
        private long _facebookId;

        public LogServerHandler Configure(string host)
        {
            _host = host;
            return this;
        }

        public void SetGameCenterId(string gameCenterId)
        {
            _gameCenterId = gameCenterId;
        }

        public void SetUserInfo(int userId, string username, long facebookId)
        {
            _userId = userId;
            _username = username;
            _facebookId = facebookId;
        }

        public void Publish(LogMessage logMessage)
        {
            if (logMessage.Level != SimpleLogger.Logger.Level.Error || string.IsNullOrEmpty(_host))
            {
                return;
            }
            // The "host" field carries the device's unique id, not the log server; names starting
            // with an underscore are GELF additional fields.
            var record = new Dictionary<string, object>
            {
                {"version", "1.1"},
                {"host", SystemInfo.deviceUniqueIdentifier},
                {"short_message", logMessage.Text},
                {"level", GELF_ERROR_LEVEL},
                {"_app_version", Application.version},
                {"_user_id", _userId},
                {"_username", _username},
                {"_facebook_id", _facebookId},
                {"_gamecenter_id", _gameCenterId}
            };
            // Giving WWW a body makes it a POST; the request runs by itself and Publish returns at
            // once.
            new WWW(_host, Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(record)));
        }
    }
}
