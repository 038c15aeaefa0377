using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using UnityClient;
using UnityEngine;
using Logger = SimpleLogger.Logger;

namespace QuaneRel.Socials
{
    /// <summary>
    /// The game's side of the Facebook SDK: session (login, logout, id, token, permissions), linking
    /// the session's id to the server user, name and page-like queries, and app invites.
    /// </summary>
    public class FacebookService
    {
        private static readonly string[] ReadPermissions = { "public_profile", "email", "user_friends" };
        private const string LIKES_PERMISSION = "user_likes";
        private const string PUBLISH_PERMISSION = "publish_actions";

        private readonly INetworkManager _networkManager;

        public event Action OnLoginStarted;
        public event Action<bool> OnLoginFinished;
        public event Action OnLogoutFinished;
        /// <summary>
        /// Raised after a login that asked for the likes permission, once the page like has been
        /// checked.
        /// </summary>
        public event Action OnLikeCheckedAfterLogin;

        public FacebookService(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        public bool IsLoggedIn
        {
            get { return FB.IsInitialized && FB.IsLoggedIn && Facebook.Unity.AccessToken.CurrentAccessToken != null; }
        }

        /// <summary>
        /// The Facebook id of the session; null while logged out.
        /// </summary>
        public long? UserId
        {
            get
            {
                long id;
                if (IsLoggedIn && long.TryParse(Facebook.Unity.AccessToken.CurrentAccessToken.UserId, out id))
                {
                    return id;
                }
                return null;
            }
        }

        public string AccessToken
        {
            get { return IsLoggedIn ? Facebook.Unity.AccessToken.CurrentAccessToken.TokenString : null; }
        }

        public bool CanLike
        {
            get { return HasPermission(LIKES_PERMISSION); }
        }

        public bool CanPublish
        {
            get { return HasPermission(PUBLISH_PERMISSION); }
        }

        private bool HasPermission(string permission)
        {
            return IsLoggedIn && Facebook.Unity.AccessToken.CurrentAccessToken.Permissions != null
                && Facebook.Unity.AccessToken.CurrentAccessToken.Permissions.Contains(permission);
        }

        /// <summary>
        /// readOnly asks for read permissions (plus likes when readLike), otherwise for publishing.
        /// Every call ends in OnLoginFinished.
        /// </summary>
        public void Login(bool readOnly, bool readLike = false)
        {
            Logger.Log<FacebookService>("Login, read only: " + readOnly + ", read like: " + readLike);
            if (OnLoginStarted != null)
            {
                OnLoginStarted();
            }

            if (FB.IsInitialized)
            {
                DoLogin(readOnly, readLike);
            }
            else
            {
                FB.Init(() => DoLogin(readOnly, readLike));
            }
        }

        private void DoLogin(bool readOnly, bool readLike)
        {
            FacebookDelegate<ILoginResult> callback = result => OnLoginResult(result, readLike);
            if (readOnly)
            {
                var permissions = readLike ? ReadPermissions.Concat(new[] { LIKES_PERMISSION }) : ReadPermissions;
                FB.LogInWithReadPermissions(permissions, callback);
            }
            else
            {
                FB.LogInWithPublishPermissions(new[] { PUBLISH_PERMISSION }, callback);
            }
        }

        private void OnLoginResult(ILoginResult result, bool readLike)
        {
            bool success = string.IsNullOrEmpty(result.Error) && !result.Cancelled && IsLoggedIn;
            Logger.Log<FacebookService>("Login result: " + success + (string.IsNullOrEmpty(result.Error) ? string.Empty : ", error " + result.Error));
            if (success)
            {
                PlayerPrefs.SetString("lastFBatLogin", UserId.GetValueOrDefault(0).ToString());
                PlayerPrefs.Save();
            }

            if (OnLoginFinished != null)
            {
                OnLoginFinished(success);
            }

            if (success && readLike)
            {
                CheckLikeAfterLogin();
            }
        }

        /// <summary>
        /// A page liked before the like offer was taken cannot earn the offer's reward, so the offer
        /// is marked spoiled for this Facebook id.
        /// </summary>
        private void CheckLikeAfterLogin()
        {
            long userId = UserId.GetValueOrDefault(0);
            HasFBLike(FuseboxxManager.Instance.GetAppFBPageID(), liked =>
            {
                bool rewarded = _networkManager.Client != null && _networkManager.Client.User.DbEntity.FbLikeBonusReceived;
                if (liked && !rewarded)
                {
                    PlayerPrefs.SetInt(userId + "_like_offer_corrupted", 1);
                    PlayerPrefs.Save();
                }

                if (OnLikeCheckedAfterLogin != null)
                {
                    OnLikeCheckedAfterLogin();
                }
            });
        }

        public void Logout()
        {
            if (!IsLoggedIn)
            {
                return;
            }

            Logger.Log<FacebookService>("Logout");
            FB.LogOut();
            if (OnLogoutFinished != null)
            {
                OnLogoutFinished();
            }
        }

        /// <summary>
        /// Links the session's Facebook id to the server user and verifies it with the access token;
        /// allowUnlinkingExisting takes the id over from another user.
        /// </summary>
        public void DoLinkFB(Action<bool> callback, bool allowUnlinkingExisting)
        {
            if (!UserId.HasValue)
            {
                callback(false);
                return;
            }

            long id = UserId.Value;
            string token = AccessToken;
            if (_networkManager.Client.User.DbEntity.FacebookId == id)
            {
                Verify(token, allowUnlinkingExisting, callback);
                return;
            }

            _networkManager.Client.MasterService.SetFacebook(id, new long[0]).OnReceived += res =>
            {
                if (res.HasResult && res.Result)
                {
                    Verify(token, allowUnlinkingExisting, callback);
                }
                else
                {
                    Logger.Log<FacebookService>(Logger.Level.Error, "DoLinkFB: SetFacebook " + id + " failed");
                    callback(false);
                }
            };
        }

        private void Verify(string token, bool allowUnlinkingExisting, Action<bool> callback)
        {
            _networkManager.Client.MasterService.VerifyFacebook(token, allowUnlinkingExisting).OnReceived += res =>
            {
                bool ok = res.HasResult && res.Result == QuaneRel.Operations.Master.SetAuthenticationFactorResponse.Ok;
                Logger.Log<FacebookService>("DoLinkFB: verify " + (res.HasResult ? res.Result.ToString() : "no answer"));
                callback(ok);
            };
        }

        /// <summary>
        /// Gives the session's user name, or an empty string when logged out or on error.
        /// </summary>
        public void QueryName(Action<string> callback)
        {
            if (!IsLoggedIn)
            {
                callback(string.Empty);
                return;
            }

            FB.API("me?fields=name", HttpMethod.GET, result =>
            {
                string name = string.Empty;
                if (string.IsNullOrEmpty(result.Error))
                {
                    var fields = Util.DeserializeJSONObject(result.RawResult);
                    object value;
                    if (fields != null && fields.TryGetValue("name", out value) && value != null)
                    {
                        name = value.ToString();
                    }
                }
                callback(name);
            }, null);
        }

        /// <summary>
        /// Tells whether the session's user likes the page with the given id.
        /// </summary>
        public void HasFBLike(string pageId, Action<bool> callback)
        {
            if (!IsLoggedIn)
            {
                callback(false);
                return;
            }

            FB.API("me/likes/" + pageId, HttpMethod.GET, result =>
            {
                callback(string.IsNullOrEmpty(result.Error) && Util.DeserializeJSONFriends(result.RawResult).Count > 0);
            }, null);
        }

        /// <summary>
        /// Opens the app request dialog for the given friends (any friends when null).
        /// </summary>
        public void InviteFriends(string[] to, Action<bool> callback, string title)
        {
            if (!IsLoggedIn)
            {
                if (callback != null)
                {
                    callback(false);
                }
                return;
            }

            FB.AppRequest("Come and play " + title + " with me!", to, null, null, null, string.Empty, title, result =>
            {
                bool sent = string.IsNullOrEmpty(result.Error) && !result.Cancelled;
                Logger.Log<FacebookService>("Invite friends: " + sent);
                if (callback != null)
                {
                    callback(sent);
                }
            });
        }
    }
}
