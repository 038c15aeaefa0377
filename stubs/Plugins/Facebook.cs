// Stand-in for the Facebook SDK (Facebook.Unity): the player is never logged in, so Graph API calls
// answer with that error and there is no dialog to show.
using System;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result);

    public enum HttpMethod
    {
        GET,
        POST
    }

    public interface IGraphResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
        Texture2D Texture { get; }
    }

    internal class GraphResult : IGraphResult
    {
        public string Error { get; set; }
        public bool Cancelled { get; set; }
        public string RawResult { get; set; }
        public Texture2D Texture { get; set; }
    }

    public static class FB
    {
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData)
        {
            if (callback != null)
            {
                callback(new GraphResult { Error = "The user is not logged in", RawResult = string.Empty });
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
