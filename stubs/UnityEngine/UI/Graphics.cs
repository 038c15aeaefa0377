// Stand-in for the engine's UnityEngine.UI graphics and controls: plain state holders, nothing is drawn or clicked.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public virtual Material material { get; set; }
        public bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        // no fade runs over time: with nothing drawn the colour takes the target alpha at once
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            var c = color;
            c.a = alpha;
            color = c;
        }
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;

        // the sprite's own size in pixels
        public void SetNativeSize()
        {
            if (sprite != null && rectTransform != null)
                rectTransform.sizeDelta = sprite.rect.size;
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;

        // no font is loaded: the size is measured as if every glyph were half a font size wide and a line a font size high
        public float preferredWidth
        {
            get
            {
                var widest = 0;
                foreach (var line in text.Split('\n'))
                    widest = Math.Max(widest, line.Length);
                return widest * fontSize * 0.5f;
            }
        }

        public float preferredHeight
        {
            get { return text.Split('\n').Length * fontSize; }
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        public float scaleFactor { get; set; } = 1f;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        public virtual void Select()
        {
            var eventSystem = EventSystem.current;
            if (eventSystem != null)
                eventSystem.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable
    {
    }

    public class Slider : Selectable
    {
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;
        private float _value;

        public float value
        {
            get { return _value; }
            // Unlike Unity's Slider, this stub fires no onValueChanged, has no whole-number
            // rounding, and does not clamp the stored value again when minValue or maxValue change
            // later.
            set { _value = Mathf.Clamp(value, minValue, maxValue); }
        }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SubmitEvent : UnityEvent<string>
        {
        }

        public string text { get; set; } = "";
        /// <summary>
        /// Never set here, so it always reads false; Unity's InputField sets it when editing is
        /// cancelled.
        /// </summary>
        public bool wasCanceled { get; private set; }
        public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();
        public SubmitEvent onEndEdit { get; } = new SubmitEvent();
    }

    public class ScrollRect : UIBehaviour
    {
        public enum MovementType
        {
            Elastic = 1,
            Clamped = 2
        }

        public RectTransform content { get; set; }
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public Vector2 normalizedPosition { get; set; }
    }

    public class LayoutElement : UIBehaviour
    {
        public float minHeight { get; set; } = -1f;
        public float preferredHeight { get; set; } = -1f;
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
    }

    public class VertexHelper : IDisposable
    {
        private readonly List<UIVertex> _vertices = new List<UIVertex>();

        public VertexHelper()
        {
        }

        /// <summary>
        /// Unity's VertexHelper also copies the mesh's colours, UVs, normals and triangles; this
        /// stub keeps only positions, all white, and streams them as stored rather than expanded
        /// per triangle.
        /// </summary>
        public VertexHelper(Mesh m)
        {
            foreach (var v in m.vertices)
                _vertices.Add(new UIVertex { position = v, color = Color.white });
        }

        public void GetUIVertexStream(List<UIVertex> stream)
        {
            stream.Clear();
            stream.AddRange(_vertices);
        }

        public void AddUIVertexTriangleStream(List<UIVertex> verts)
        {
            _vertices.AddRange(verts);
        }

        public void FillMesh(Mesh mesh)
        {
            mesh.vertices = _vertices.ConvertAll(v => v.position).ToArray();
        }

        public void Dispose()
        {
            _vertices.Clear();
        }
    }

    public abstract class BaseMeshEffect : UIBehaviour
    {
        public abstract void ModifyMesh(VertexHelper vh);

        public virtual void ModifyMesh(Mesh mesh)
        {
            using (var vh = new VertexHelper(mesh))
            {
                ModifyMesh(vh);
                vh.FillMesh(mesh);
            }
        }
    }
}
