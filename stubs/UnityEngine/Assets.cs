// Stand-in for the engine's asset types (textures, sprites, materials, text, audio clips, meshes, curves); no art is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Keeps asset state in memory without a renderer: textures hold RGB bytes that read back black
    /// and encode to PNG, materials keep colours by property name, and curves ease between their
    /// keys.
    /// </summary>
    public enum TextureFormat
    {
        RGB24 = 3
    }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        private byte[] _pixels;

        internal Texture2D()
            : this(0, 0, TextureFormat.RGB24, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new byte[width * height * 3];
        }

        // there is no rendered frame to read: the screen reads back black
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (var y = 0; y < (int)source.height; y++)
            {
                var row = destY + y;
                if (row < 0 || row >= height)
                    continue;
                for (var x = Math.Max(0, destX); x < Math.Min(width, destX + (int)source.width); x++)
                    Array.Clear(_pixels, (row * width + x) * 3, 3);
            }
        }

        public void Apply()
        {
        }

        public byte[] EncodeToPNG()
        {
            var raw = new MemoryStream();
            for (var y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                raw.Write(_pixels, y * width * 3, width * 3);
            }
            var data = raw.ToArray();
            var zlib = new MemoryStream();
            zlib.WriteByte(0x78);
            zlib.WriteByte(0x9C);
            using (var deflate = new DeflateStream(zlib, CompressionMode.Compress, true))
                deflate.Write(data, 0, data.Length);
            uint s1 = 1, s2 = 0;
            foreach (var b in data)
            {
                s1 = (s1 + b) % 65521;
                s2 = (s2 + s1) % 65521;
            }
            WriteBig(zlib, (s2 << 16) | s1);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            var header = new MemoryStream();
            WriteBig(header, (uint)width);
            WriteBig(header, (uint)height);
            header.Write(new byte[] { 8, 2, 0, 0, 0 }, 0, 5);
            WriteChunk(png, "IHDR", header.ToArray());
            WriteChunk(png, "IDAT", zlib.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            WriteBig(png, (uint)data.Length);
            var typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            png.Write(typed, 0, typed.Length);
            var crc = 0xFFFFFFFFu;
            foreach (var b in typed)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            WriteBig(png, crc ^ 0xFFFFFFFFu);
        }

        private static void WriteBig(Stream s, uint value)
        {
            s.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
        }
    }

    public class Sprite : Object
    {
        public Rect rect { get; internal set; }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

        /// <summary>
        /// Any name gives a shader, made once and then cached, unlike Unity, where a name it cannot
        /// find gives null.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!_shaders.TryGetValue(name, out var shader))
                _shaders[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();

        internal Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader == null ? "" : shader.name;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _colors = new Dictionary<string, Color>(source._colors);
            mainTexture = source.mainTexture;
        }

        public Shader shader { get; set; }

        public Texture mainTexture { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Color GetColor(string propertyName)
        {
            return _colors.TryGetValue(propertyName, out var c) ? c : Color.white;
        }

        public void SetColor(string propertyName, Color color)
        {
            _colors[propertyName] = color;
        }
    }

    public class TextAsset : Object
    {
        internal TextAsset()
            : this("")
        {
        }

        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; private set; }
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)Activator.CreateInstance(typeof(T), true);
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int subMeshCount
        {
            get { return 1; }
        }

        /// <summary>
        /// Always empty here whatever vertices are set, and subMeshCount is fixed at 1; Unity
        /// returns the triangle indices of the submesh.
        /// </summary>
        public int[] GetTriangles(int submesh)
        {
            return new int[0];
        }
    }

    public struct Keyframe
    {
        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }

        public float time { get; set; }
        public float value { get; set; }
    }

    public class AnimationCurve
    {
        private readonly Keyframe[] _keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            _keys = keys.OrderBy(k => k.time).ToArray();
        }

        public Keyframe[] keys
        {
            get { return _keys.ToArray(); }
        }

        // keys made from time and value have flat tangents: an ease in and out between neighbours
        public float Evaluate(float time)
        {
            if (_keys.Length == 0)
                return 0f;
            if (time <= _keys[0].time)
                return _keys[0].value;
            for (var i = 1; i < _keys.Length; i++)
            {
                if (time <= _keys[i].time)
                {
                    var a = _keys[i - 1];
                    var b = _keys[i];
                    var s = (time - a.time) / (b.time - a.time);
                    return a.value + (b.value - a.value) * s * s * (3f - 2f * s);
                }
            }
            return _keys[_keys.Length - 1].value;
        }
    }
}
