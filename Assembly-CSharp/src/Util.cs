using System.Collections.Generic;
using System.IO;
using System.Linq;
using Facebook.Unity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Facebook Graph API helpers: friend lists, profile photos, and reading their JSON answers into
/// plain dictionaries and lists.
/// </summary>
public static class Util
{
    private const string FRIEND_FIELDS = "?fields=id,first_name,last_name,picture";

    /// <summary>
    /// All friends of the player, whether they play or not.
    /// </summary>
    public static void GetAllFacebookFriends(FacebookDelegate<IGraphResult> callback)
    {
        FB.API("me/taggable_friends" + FRIEND_FIELDS, HttpMethod.GET, callback, null);
    }

    /// <summary>
    /// Friends who do not play yet; their ids are invite tokens, not user ids.
    /// </summary>
    public static void GetInvitableFacebookFriends(FacebookDelegate<IGraphResult> callback)
    {
        FB.API("me/invitable_friends" + FRIEND_FIELDS, HttpMethod.GET, callback, null);
    }

    /// <summary>
    /// Friends who play this game.
    /// </summary>
    public static void GetCurrentGameFacebookFriends(FacebookDelegate<IGraphResult> callback)
    {
        FB.API("me/friends" + FRIEND_FIELDS, HttpMethod.GET, callback, null);
    }

    /// <summary>
    /// The answer's Texture holds the user's square profile picture.
    /// </summary>
    public static void GetFBUserPhotoById(long? facebookId, FacebookDelegate<IGraphResult> callback)
    {
        FB.API("/" + facebookId + "/picture?type=square&height=128&width=128", HttpMethod.GET, callback, null);
    }

    /// <summary>
    /// The "data" array of a Graph API answer, each entry a Dictionary&lt;string, object&gt;; empty
    /// when the answer holds none.
    /// </summary>
    public static List<object> DeserializeJSONFriends(string response)
    {
        var answer = DeserializeJSONObject(response);
        object data;
        if (answer != null && answer.TryGetValue("data", out data) && data is List<object>)
        {
            return (List<object>)data;
        }
        return new List<object>();
    }

    /// <summary>
    /// Reads the url out of a friend's "picture" field ({"data": {"url": ...}}); null when absent.
    /// </summary>
    public static string DeserializePictureURLFromObject(object picture)
    {
        var pictureFields = picture as Dictionary<string, object>;
        object data;
        if (pictureFields == null || !pictureFields.TryGetValue("data", out data))
        {
            return null;
        }

        var dataFields = data as Dictionary<string, object>;
        object url;
        return dataFields != null && dataFields.TryGetValue("url", out url) ? url as string : null;
    }

    /// <summary>
    /// A JSON object as a dictionary of plain values; null when the text is not a JSON object.
    /// </summary>
    public static Dictionary<string, object> DeserializeJSONObject(string json)
    {
        if (string.IsNullOrEmpty(json))
        {
            return null;
        }

        try
        {
            // Strings stay strings: ids and times are not turned into dates.
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                return ToPlain(JToken.ReadFrom(reader)) as Dictionary<string, object>;
            }
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static object ToPlain(JToken token)
    {
        switch (token.Type)
        {
            case JTokenType.Object:
                return ((JObject)token).Properties().ToDictionary(p => p.Name, p => ToPlain(p.Value));
            case JTokenType.Array:
                return token.Select(ToPlain).ToList();
            case JTokenType.Null:
            case JTokenType.Undefined:
                return null;
            default:
                return ((JValue)token).Value;
        }
    }
}
