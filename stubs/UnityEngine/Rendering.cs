// Stand-in for the engine's renderers, camera, particles and render settings: plain state holders, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material _material;

        public bool enabled { get; set; } = true;

        public Material sharedMaterial { get; set; }

        /// <summary>
        /// This stub keeps only one material: the setter stores the first element and drops the
        /// rest, and the getter returns at most one, while Unity keeps every material slot.
        /// </summary>
        public Material[] sharedMaterials
        {
            get { return sharedMaterial == null ? new Material[0] : new[] { sharedMaterial }; }
            set { sharedMaterial = value.FirstOrDefault(); }
        }

        // the engine hands out this renderer's own copy of the shared material
        public Material material
        {
            // The copy is made once and is not written back into sharedMaterial, so sharedMaterial
            // still returns the original afterwards, while Unity then returns the copy; a later
            // sharedMaterial assignment also leaves this copy in place.
            get
            {
                if (_material == null)
                    _material = sharedMaterial == null ? new Material((Shader)null) : new Material(sharedMaterial);
                return _material;
            }
            set
            {
                _material = value;
                sharedMaterial = value;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        private Mesh _mesh;

        public Mesh mesh
        {
            get { return _mesh ?? (_mesh = new Mesh()); }
            set { _mesh = value; }
        }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
    }

    public class Canvas : Behaviour
    {
    }

    public class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1f;
    }

    public class ParticleSystem : Component
    {
        private bool _playing;

        public struct TextureSheetAnimationModule
        {
            private readonly ParticleSystem _system;

            internal TextureSheetAnimationModule(ParticleSystem system)
            {
                _system = system;
            }

            public int rowIndex
            {
                get { return _system._rowIndex; }
                set { _system._rowIndex = value; }
            }
        }

        private int _rowIndex;

        /// <summary>
        /// This stub only stores playOnAwake, so nothing starts the system and isPlaying stays
        /// false until Play is called, while Unity starts such a system by itself.
        /// </summary>
        public bool playOnAwake { get; set; } = true;
        public Color startColor { get; set; } = Color.white;
        public float startSize { get; set; } = 1f;

        public TextureSheetAnimationModule textureSheetAnimation
        {
            get { return new TextureSheetAnimationModule(this); }
        }

        public bool isPlaying
        {
            get { return _playing; }
        }

        public void Play()
        {
            foreach (var system in GetComponentsInChildren<ParticleSystem>(true))
                system._playing = true;
        }

        public void Stop()
        {
            Stop(true);
        }

        public void Stop(bool withChildren)
        {
            foreach (var system in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this })
                system._playing = false;
        }

        public void Clear()
        {
            Clear(true);
        }

        // no particles are ever emitted, so there are none to remove
        public void Clear(bool withChildren)
        {
        }
    }

    public class Animation : Behaviour
    {
        private bool _playing;

        public bool isPlaying
        {
            get { return _playing; }
        }

        /// <summary>
        /// Nothing advances or ends the clip here, so isPlaying stays true until Stop is called,
        /// while Unity clears it when the clip finishes.
        /// </summary>
        public bool Play()
        {
            _playing = true;
            return true;
        }

        /// <summary>
        /// This stub ignores the clip name and always returns true, while Unity returns false when
        /// there is no clip it can play.
        /// </summary>
        public bool Play(string animation)
        {
            return Play();
        }

        public void Stop()
        {
            _playing = false;
        }
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; set; }
        /// <summary>
        /// Only the constructor normalizes the direction; setting direction here stores the vector
        /// as given, while Unity normalizes it on set as well.
        /// </summary>
        public Vector3 direction { get; set; }

        public Vector3 GetPoint(float distance)
        {
            return origin + direction * distance;
        }
    }

    // a perspective (or orthographic) camera over the whole screen; it projects points but draws nothing
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public static Camera main
        {
            get
            {
                return EngineHost.FindObjects(typeof(Camera)).Cast<Camera>()
                    .FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");
            }
        }

        public Rect pixelRect
        {
            get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
            set { rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
        }

        public int pixelWidth
        {
            get { return (int)pixelRect.width; }
        }

        public int pixelHeight
        {
            get { return (int)pixelRect.height; }
        }

        private float Aspect
        {
            get { return pixelHeight == 0 ? 1f : pixelWidth / (float)pixelHeight; }
        }

        // half extents of the view at distance 1 (perspective) or at any distance (orthographic)
        private Vector2 HalfView(float distance)
        {
            var h = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f) * distance;
            return new Vector2(h * Aspect, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var half = HalfView(local.z);
            if (half.x == 0f || half.y == 0f)
                return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(0.5f + local.x / half.x / 2f, 0.5f + local.y / half.y / 2f, local.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var v = ScreenToViewportPoint(position);
            var half = HalfView(v.z);
            var local = new Vector3((v.x - 0.5f) * 2f * half.x, (v.y - 0.5f) * 2f * half.y, v.z);
            return transform.position + transform.rotation * local;
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            var near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            var far = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
            return new Ray(near, far - near);
        }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
    }

    public static class QualitySettings
    {
        public static int antiAliasing { get; set; }
    }

    public struct LayerMask
    {
        public int value { get; set; }

        public static implicit operator int(LayerMask mask)
        {
            return mask.value;
        }

        private static readonly List<string> _names = new List<string>
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", ""
        };

        // the project's own layers are engine settings that are not written: each name gets the next free layer
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
                return -1;
            var i = _names.IndexOf(layerName);
            if (i >= 0)
                return i;
            if (_names.Count >= 32)
                return -1;
            _names.Add(layerName);
            return _names.Count - 1;
        }
    }
}
