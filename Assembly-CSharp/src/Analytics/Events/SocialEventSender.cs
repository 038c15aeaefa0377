/*
 * Sends social analytics events: friend adds and responses, team invites and the time taken to
 * answer them, account links and unlinks, retention milestones and a second session on the install
 * day. The once-only state lives in PlayerPrefs keys, so the retention events, the second-session
 * event and the per-service link flags survive restarts. The team invite start time is held only
 * by this instance. Link and unlink calls read and write the same flag keys, so a link is reported
 * once until an unlink clears its flag.
 */
using System;
using System.Collections;
using Ninject;
using System.Collections.Generic;
using System.Linq;
using QuaneRel.Db.Model.Entities.Static;
using UnityEngine;

namespace Analytics.Events
{
    public class SocialEventSender : AnalyticsEventSender, ISocialEvent
    {
        private const string SOURCE_OF_ADD = "sourceOfAdd";

        private const string RESPONSE_TYPE = "responseType";

        private const string ADD = "add";

        private const string INVITE = "invite";

        private const string SOURCE_SEARCH = "search";

        private const string SOURCE_MATCH_RESULT = "matchResults";

        private const string RESPONSE_TIME = "responseTimeMilliseconds";

        private const string LINK_TYPE = "linkType";

        private const string GAME_CENTER = "GameCenter";

        private const string GPG = "GooglePlayGames";

        private const string FACEBOOK = "Facebook";

        private const string GAME_SERVICE_LINKED = "gsLinked";

        private const string FB_SERVICE_LINKED = "fbLinked";

        public const string FRIEND_ADD = "friendAdd";

        public const string FRIEND_RESPONSE = "friendResponse";

        public const string TEAM_INVITE = "teamInvite";
        
        public const string TEAM_RESPONSE = "teamResponse";
        
        public const string ACCOUNT_LINK = "accountLink";
        
        public const string ACCOUNT_UNLINK = "accountUnlink";
        
        public const string FIRST_DAY_RETENTION = "day_1_retention";
        
        public const string SEVENTH_DAY_RETENTION = "day_7_retention";
        
        public const string SECOD_SESSIONS = "2_sessions_on_install_day";

        public SocialEventSender(IKernel kernel) : base(kernel)
        {
        }
        
        /// <summary>
        /// A window of hours since account creation that excludes its start and includes its end.
        /// Its sent flag is the presence of a PlayerPrefs key named after the event.
        /// </summary>
        private struct RetetionRange
        {
            private readonly int _beginOfRange;

            private readonly int _endOfRange;

            public readonly string EventName;

            public RetetionRange(string eventName, int beginOfRange, int endOfRange)
            {
                _beginOfRange = beginOfRange;
                _endOfRange = endOfRange;
                EventName = eventName;
            }

            public bool InScope(int hours)
            {
                // With the 24 to 48 range, hours 24 and 49 are out, while 25 and 48 are in.
                return hours > _beginOfRange && hours <= _endOfRange;
            }
            
            /// <summary>
            /// FirstOrDefault returns a default struct when no range matches. That struct has a
            /// null EventName and zero bounds, which makes this true.
            /// </summary>
            public bool IsEmpty => Equals(default(RetetionRange));
            
            /// <summary>
            /// The flag lives in PlayerPrefs, so setting it on a copied struct still persists.
            /// </summary>
            public bool WasSent
            {
                get
                {
                    return PlayerPrefs.HasKey(EventName);
                }
                set
                {
                    if (value)
                        PlayerPrefs.SetInt(EventName, 1);
                    else
                        PlayerPrefs.DeleteKey(EventName);
                }
            }
        }
        
        private static readonly List<RetetionRange> Retentions = new List<RetetionRange>
        {
            new RetetionRange(FIRST_DAY_RETENTION, 24, 48),
            new RetetionRange(SEVENTH_DAY_RETENTION, 168, 192)
        };
        
        private DateTime _startInvitationTime;

        public void RetentionUpdate()
        {
            // Outside both windows, such as at hour 100, no range matches and nothing is sent.
            // Inside a window the event goes out at most once per PlayerPrefs store.
            var range = Retentions.FirstOrDefault(r => r.InScope(HoursSinceCreation));
            if (range.IsEmpty || range.WasSent) return;
            OnNext(MessageTemplate(range.EventName));
            range.WasSent = true;
        }

        public void SecondSession()
        {
            // The first call on a device only writes 1 to the key. A later call sends the event if
            // fewer than 24 hours have passed since creation, then stores 2 so it never repeats.
            // Calls at hours 0 and 3 send once; calls at hours 0 and 30 never send.
            if (!PlayerPrefs.HasKey(SECOD_SESSIONS))
            {
                PlayerPrefs.SetInt(SECOD_SESSIONS, 1);
                return;
            }
            if(HoursSinceCreation >= 24 || PlayerPrefs.GetInt(SECOD_SESSIONS) > 1) return;
            OnNext(MessageTemplate(SECOD_SESSIONS));
            PlayerPrefs.SetInt(SECOD_SESSIONS, 2);
        }

        public void FriendAdd(FriendsAddSource source)
        {
            var message = MessageTemplate(FRIEND_ADD);
            message.ParamValue = source == FriendsAddSource.Search ? SOURCE_SEARCH : SOURCE_MATCH_RESULT;
            OnNext(message);
        }

        public void FriendResponse(InvitationResponse response)
        {
            var message = MessageTemplate(FRIEND_RESPONSE);
            // The parameter is ADD followed directly by the string form of the response, with no
            // separator.
            message.ParamValue = ADD + response;
            OnNext(message);
        }

        public void TeamInvite()
        {
            // Stored so TeamResponse can measure how long the answer took. A later invite
            // overwrites it.
            _startInvitationTime = DateTime.UtcNow;
            var message = MessageTemplate(TEAM_INVITE);
            message.ParamValue = PlayerTier.ToString();
            OnNext(message);
        }

        public void TeamResponse(InvitationResponse response)
        {
            var message = MessageTemplate(TEAM_RESPONSE);
            message.ParamValue = INVITE + response;
            // Elapsed milliseconds since the most recent TeamInvite on this instance, truncated to
            // int.
            var millisec = (int) (DateTime.UtcNow - _startInvitationTime).TotalMilliseconds;
            message.VariableValue = millisec;
            OnNext(message);
        }

        public void AccountLink(bool isFaceboock)
        {
            var linkType = GetServiceType(isFaceboock);
            // A link is reported only when the flag key for that service is missing.
            // SwitchAccountStatus then sets the key, so repeat calls stay silent.
            if (!isFaceboock && !PlayerPrefs.HasKey(GAME_SERVICE_LINKED))
                SwitchAccountStatus(ACCOUNT_LINK, linkType);
            
            else if(isFaceboock && !PlayerPrefs.HasKey(FB_SERVICE_LINKED))
                SwitchAccountStatus(ACCOUNT_LINK, linkType);
        }

        public void AccountAlreadyLinked()
        {
            // Sets the game-service flag without sending anything, so a later AccountLink(false)
            // reports nothing.
            PlayerPrefs.SetInt(GAME_SERVICE_LINKED, 1);
        }

        public void AccountUnlink(bool isFaceboock)
        {
            // An unlink is reported only when the service is flagged as linked.
            if(!PlayerPrefs.HasKey(!isFaceboock ? GAME_SERVICE_LINKED : FB_SERVICE_LINKED)) return;
            SwitchAccountStatus(ACCOUNT_UNLINK, GetServiceType(isFaceboock));
            // The flag is deleted after SwitchAccountStatus because that method sets it to 1. In
            // the other order the flag would stay set and block the next link event.
            PlayerPrefs.DeleteKey(!isFaceboock ? GAME_SERVICE_LINKED : FB_SERVICE_LINKED);
        }
        

        private void SwitchAccountStatus(string status, string service)
        {
            var message = MessageTemplate(status);
            message.ParamValue = service;
            message.VariableValue = new Hashtable
            {
                {PLAYER_TIER, PlayerTier},
                {HOURS_SINCE_CREATION, HoursSinceCreation}
            };
            // The flag is chosen by comparing the service with FACEBOOK. GetServiceType yields
            // only FACEBOOK or GPG, so GPG maps to the game-service flag.
            PlayerPrefs.SetInt(service == FACEBOOK ? FB_SERVICE_LINKED : GAME_SERVICE_LINKED, 1);
            OnNext(message);
        }

        private string GetServiceType(bool isFacebook)
        {
            var linkType = FACEBOOK;
            if (!isFacebook) linkType = GPG;

            return linkType;
        }
    }
}
