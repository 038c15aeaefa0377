// Stand-in for the Facebook SDK (Facebook.Unity): the player is never logged in, so logins, Graph API calls and app requests
// answer with that error and there is no dialog to show.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result);

    public enum HttpMethod
    {
        GET,
        POST
    }

    public delegate void InitDelegate();

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }

    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IAppRequestResult : IResult
    {
    }

    internal class GraphResult : IGraphResult, ILoginResult, IAppRequestResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
        public Texture2D Texture { get; set; }
    }

    /// <summary>
    /// The session's token; there is none, as no one signs in here.
    /// </summary>
    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; private set; }

        public string UserId { get; private set; }
        public string TokenString { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
    }

    public static class FB
    {
        private const string NotLoggedIn = "The user is not logged in";

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        public static void Init(InitDelegate onInitComplete)
        {
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        /// <summary>
        /// Sign-in is not available: the login ends with an error and no token.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Fail(callback);
        }

        public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Fail(callback);
        }

        /// <summary>
        /// Nobody is logged in, so there is no session to end.
        /// </summary>
        public static void LogOut()
        {
        }

        public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds,
            int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
        {
            Fail(callback);
        }

        private static void Fail<T>(FacebookDelegate<T> callback) where T : class, IResult
        {
            if (callback != null)
            {
                callback(new GraphResult { Error = NotLoggedIn, RawResult = string.Empty } as T);
            }
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData)
        {
            if (callback != null)
            {
                callback(new GraphResult { Error = NotLoggedIn, RawResult = string.Empty });
            }
        }

        public static class Mobile
        {
            /// <summary>
            /// There is no invite dialog to show.
            /// </summary>
            public static void AppInvite(Uri appLinkUrl)
            {
            }
        }
    }
}
