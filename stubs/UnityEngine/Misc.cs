// Stand-in for the engine's web requests, JSON, immediate GUI, on-screen keyboard and Android bridge, on a desktop with no device.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private static readonly HttpClient _client = new HttpClient();
        private readonly Task<byte[]> _download;
        private Texture2D _texture;

        public WWW(string url)
        {
            this.url = url;
            _download = _client.GetByteArrayAsync(url);
        }

        public WWW(string url, byte[] postData)
        {
            this.url = url;
            _download = Post(url, postData);
        }

        private static async Task<byte[]> Post(string url, byte[] postData)
        {
            var response = await _client.PostAsync(url, new ByteArrayContent(postData));
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsByteArrayAsync();
        }

        public string url { get; }

        public bool isDone
        {
            get { return _download.IsCompleted; }
        }

        public float progress
        {
            // Jumps from 0 to 1 on completion, unlike Unity's WWW, which reports the fraction
            // downloaded so far.
            get { return isDone ? 1f : 0f; }
        }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        public string error
        {
            get
            {
                if (!isDone || !_download.IsFaulted)
                    return null;
                var e = _download.Exception.GetBaseException();
                return e.Message;
            }
        }

        public byte[] bytes
        {
            get { return isDone && error == null ? _download.Result : new byte[0]; }
        }

        public string text
        {
            get { return System.Text.Encoding.UTF8.GetString(bytes); }
        }

        // images are not decoded: the downloaded picture is a blank texture
        public Texture2D texture
        {
            get { return _texture ?? (_texture = new Texture2D(8, 8, TextureFormat.RGB24, false) { name = url }); }
        }

        public void Dispose()
        {
        }
    }

    public class WWWForm
    {
        private readonly List<KeyValuePair<string, object>> _fields = new List<KeyValuePair<string, object>>();

        public void AddField(string fieldName, string value)
        {
            _fields.Add(new KeyValuePair<string, object>(fieldName, value));
        }

        public void AddBinaryData(string fieldName, byte[] contents, string fileName)
        {
            // The file name is dropped, whereas Unity's WWWForm sends it with the field in the
            // multipart form data.
            _fields.Add(new KeyValuePair<string, object>(fieldName, contents));
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            // Newtonsoft also fills public properties and accepts a top-level array, whereas
            // Unity's JsonUtility fills only serializable fields and needs a class or struct at
            // the top.
            return JsonConvert.DeserializeObject<T>(json);
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam == null ? new Vector2(worldPoint.x, worldPoint.y) : (Vector2)cam.WorldToScreenPoint(worldPoint);
        }
    }

    // immediate-mode GUI: nothing is drawn and no GUI event arrives, so controls return what they were given
    public static class GUI
    {
        public static void Label(Rect position, string text)
        {
        }

        public static void Box(Rect position, string text)
        {
        }

        public static string TextField(Rect position, string text)
        {
            return text;
        }

        public static bool Toggle(Rect position, bool value, string text)
        {
            return value;
        }
    }

    public class Event
    {
        /// <summary>
        /// Always the same non-null instance, whereas Unity's Event.current is null outside OnGUI.
        /// </summary>
        public static Event current { get; } = new Event();

        public Vector2 mousePosition
        {
            get { return Input.mousePosition; }
        }
    }

    public enum TouchScreenKeyboardType
    {
        Default = 0
    }

    // no on-screen keyboard: it closes at once with the text it was opened with
    public class TouchScreenKeyboard
    {
        private TouchScreenKeyboard(string text)
        {
            this.text = text;
        }

        public string text { get; }

        public bool done
        {
            get { return true; }
        }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert)
        {
            return new TouchScreenKeyboard(text);
        }
    }

    // the Java bridge exists only on Android devices
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args)
        {
            throw new Exception("AndroidJavaObject " + className + ": Java classes are only available on Android");
        }

        public T Call<T>(string methodName, params object[] args)
        {
            throw new Exception("AndroidJavaObject." + methodName + ": Java classes are only available on Android");
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            throw new Exception("AndroidJavaObject." + methodName + ": Java classes are only available on Android");
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className)
            : base(className)
        {
        }
    }
}
