// Stand-in for the engine's UnityEngine.RectTransform: anchors, pivot and size inside the parent rectangle.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Edge
        {
            Left = 0,
            Right = 1,
            Top = 2,
            Bottom = 3
        }

        private Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 _anchoredPosition;
        private Vector2 _sizeDelta = new Vector2(100f, 100f);
        private Vector2 _pivot = new Vector2(0.5f, 0.5f);
        private float _z;

        public Vector2 anchorMin
        {
            get { return _anchorMin; }
            set { _anchorMin = value; }
        }

        public Vector2 anchorMax
        {
            get { return _anchorMax; }
            set { _anchorMax = value; }
        }

        public Vector2 anchoredPosition
        {
            get { return _anchoredPosition; }
            set { _anchoredPosition = value; }
        }

        public Vector2 sizeDelta
        {
            get { return _sizeDelta; }
            set { _sizeDelta = value; }
        }

        public Vector2 pivot
        {
            get { return _pivot; }
            set { _pivot = value; }
        }

        // a root rectangle spans the screen, as a canvas does
        private Rect ParentRect
        {
            get { return parent is RectTransform p ? p.rect : new Rect(0f, 0f, Screen.width, Screen.height); }
        }

        public Rect rect
        {
            get
            {
                var parentRect = ParentRect;
                var size = new Vector2(
                    parentRect.width * (_anchorMax.x - _anchorMin.x) + _sizeDelta.x,
                    parentRect.height * (_anchorMax.y - _anchorMin.y) + _sizeDelta.y);
                return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return _anchoredPosition - Vector2.Scale(_sizeDelta, _pivot); }
            set
            {
                var offset = value - offsetMin;
                _sizeDelta -= offset;
                _anchoredPosition += Vector2.Scale(offset, Vector2.one - _pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return _anchoredPosition + Vector2.Scale(_sizeDelta, Vector2.one - _pivot); }
            set
            {
                var offset = value - offsetMax;
                _sizeDelta += offset;
                _anchoredPosition += Vector2.Scale(offset, _pivot);
            }
        }

        // the local position is the anchor reference point in the parent plus the anchored position
        private Vector2 AnchorReference
        {
            get
            {
                if (!(parent is RectTransform))
                    return Vector2.zero;
                var p = ParentRect;
                return new Vector2(
                    p.xMin + p.width * (_anchorMin.x + (_anchorMax.x - _anchorMin.x) * _pivot.x),
                    p.yMin + p.height * (_anchorMin.y + (_anchorMax.y - _anchorMin.y) * _pivot.y));
            }
        }

        internal override Vector3 GetLocalPosition()
        {
            var p = AnchorReference + _anchoredPosition;
            return new Vector3(p.x, p.y, _z);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            _anchoredPosition = new Vector2(value.x, value.y) - AnchorReference;
            _z = value.z;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            var axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            var end = edge == Edge.Top || edge == Edge.Right;
            var anchor = end ? 1f : 0f;
            _anchorMin[axis] = anchor;
            _anchorMax[axis] = anchor;
            _sizeDelta[axis] = size;
            _anchoredPosition[axis] = end ? -inset - size * (1f - _pivot[axis]) : inset + size * _pivot[axis];
        }
    }
}
