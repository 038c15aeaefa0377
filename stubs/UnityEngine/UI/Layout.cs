// Stand-in for the engine's UnityEngine.UI layout groups: the engine lays out a dirty group's children at the end of a frame.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5
    }

    [Flags]
    public enum DrivenTransformProperties
    {
        AnchoredPositionX = 2,
        AnchoredPositionY = 4,
        AnchoredPosition = AnchoredPositionX | AnchoredPositionY,
        AnchorMinX = 256,
        AnchorMinY = 512,
        AnchorMaxX = 1024,
        AnchorMaxY = 2048,
        Anchors = AnchorMinX | AnchorMinY | AnchorMaxX | AnchorMaxY,
        SizeDeltaX = 4096,
        SizeDeltaY = 8192,
        SizeDelta = SizeDeltaX | SizeDeltaY
    }

    // records which rect properties a layout drives (the editor greys them out); the player keeps no more than the list
    public struct DrivenRectTransformTracker
    {
        private List<RectTransform> _driven;

        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties)
        {
            (_driven ?? (_driven = new List<RectTransform>())).Add(rectTransform);
        }

        public void Clear()
        {
            _driven?.Clear();
        }
    }

    [Serializable]
    public class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }

        public int horizontal
        {
            get { return left + right; }
        }

        public int vertical
        {
            get { return top + bottom; }
        }
    }
}

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;
        protected DrivenRectTransformTracker m_Tracker;
        private readonly List<RectTransform> _rectChildren = new List<RectTransform>();
        private readonly Vector2[] _totals = new Vector2[3];
        private bool _dirty = true;
        private int _childCount = -1;

        public RectOffset padding
        {
            get { return m_Padding; }
            set { SetProperty(ref m_Padding, value); }
        }

        public TextAnchor childAlignment
        {
            get { return m_ChildAlignment; }
            set { SetProperty(ref m_ChildAlignment, value); }
        }

        protected RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        protected List<RectTransform> rectChildren
        {
            get { return _rectChildren; }
        }

        /// <summary>
        /// Unity's layout group also leaves out children whose layout element ignores layout; this
        /// stub takes every active RectTransform child.
        /// </summary>
        public virtual void CalculateLayoutInputHorizontal()
        {
            _rectChildren.Clear();
            foreach (Transform child in transform)
            {
                if (child is RectTransform rect && child.gameObject.activeInHierarchy)
                    _rectChildren.Add(rect);
            }
            m_Tracker.Clear();
        }

        public abstract void CalculateLayoutInputVertical();

        public abstract void SetLayoutHorizontal();

        public abstract void SetLayoutVertical();

        protected void SetLayoutInputForAxis(float totalMin, float totalPreferred, float totalFlexible, int axis)
        {
            _totals[0][axis] = totalMin;
            _totals[1][axis] = totalPreferred;
            _totals[2][axis] = totalFlexible;
        }

        // where the children start along an axis: the padding plus the share of free space the alignment gives before them
        protected float GetStartOffset(int axis, float requiredSpaceWithoutPadding)
        {
            var required = requiredSpaceWithoutPadding + (axis == 0 ? padding.horizontal : padding.vertical);
            var available = rectTransform.rect.size[axis];
            var alignment = axis == 0 ? (int)childAlignment % 3 * 0.5f : (int)childAlignment / 3 * 0.5f;
            return (axis == 0 ? padding.left : padding.top) + (available - required) * alignment;
        }

        protected void SetProperty<T>(ref T currentValue, T newValue)
        {
            if (Equals(currentValue, newValue))
                return;
            currentValue = newValue;
            _dirty = true;
        }

        protected void SetDirty()
        {
            _dirty = true;
        }

        // run by the engine each frame: a group lays out again when a property or its number of children changed
        internal void Rebuild()
        {
            if (!_dirty && _childCount == transform.childCount)
                return;
            _dirty = false;
            _childCount = transform.childCount;
            CalculateLayoutInputHorizontal();
            SetLayoutHorizontal();
            CalculateLayoutInputVertical();
            SetLayoutVertical();
        }

        protected void PlaceChild(RectTransform rect, int axis, float pos, float size)
        {
            m_Tracker.Add(this, rect, DrivenTransformProperties.Anchors | DrivenTransformProperties.AnchoredPosition | DrivenTransformProperties.SizeDelta);
            rect.SetInsetAndSizeFromParentEdge(axis == 0 ? RectTransform.Edge.Left : RectTransform.Edge.Top, pos, size);
        }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing;

        public float spacing
        {
            get { return m_Spacing; }
            set { SetProperty(ref m_Spacing, value); }
        }

        // children keep their own size: along the axis they follow one another, across it each is aligned alone
        protected void Stack(int axis, bool along)
        {
            // Unity's groups by default size children from their layout elements and force-expand
            // them into free space; this stub never changes a child's size and ignores child
            // layout settings.
            if (!along)
            {
                foreach (var child in rectChildren)
                    PlaceChild(child, axis, GetStartOffset(axis, child.rect.size[axis]), child.rect.size[axis]);
                return;
            }
            var required = -spacing;
            foreach (var child in rectChildren)
                required += child.rect.size[axis] + spacing;
            var pos = GetStartOffset(axis, Math.Max(0f, required));
            foreach (var child in rectChildren)
            {
                var size = child.rect.size[axis];
                PlaceChild(child, axis, pos, size);
                pos += size + spacing;
            }
        }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        /// <summary>
        /// Unity's vertical and horizontal groups work out the group's own min, preferred and
        /// flexible sizes in the input passes; this stub records none of them.
        /// </summary>
        public override void CalculateLayoutInputVertical()
        {
        }

        public override void SetLayoutHorizontal()
        {
            Stack(0, false);
        }

        public override void SetLayoutVertical()
        {
            Stack(1, true);
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public override void CalculateLayoutInputVertical()
        {
        }

        public override void SetLayoutHorizontal()
        {
            Stack(0, true);
        }

        public override void SetLayoutVertical()
        {
            Stack(1, false);
        }
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        [SerializeField] protected Axis m_StartAxis = Axis.Horizontal;
        [SerializeField] protected Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] protected Vector2 m_Spacing = Vector2.zero;

        public Axis startAxis
        {
            get { return m_StartAxis; }
            set { SetProperty(ref m_StartAxis, value); }
        }

        public Vector2 cellSize
        {
            get { return m_CellSize; }
            set { SetProperty(ref m_CellSize, value); }
        }

        public Vector2 spacing
        {
            get { return m_Spacing; }
            set { SetProperty(ref m_Spacing, value); }
        }

        public override void CalculateLayoutInputVertical()
        {
        }

        public override void SetLayoutHorizontal()
        {
        }

        // cells fill the first row (or column) from the upper left, as many as fit, then the next
        public override void SetLayoutVertical()
        {
            var main = (int)startAxis;
            var room = rectTransform.rect.size[main] - (main == 0 ? padding.horizontal : padding.vertical);
            var perLine = Math.Max(1, (int)((room + spacing[main] + 0.001f) / (cellSize[main] + spacing[main])));
            for (var i = 0; i < rectChildren.Count; i++)
            {
                var along = i % perLine;
                var across = i / perLine;
                var x = main == 0 ? along : across;
                var y = main == 0 ? across : along;
                // Unity's grid shifts the block of cells by childAlignment and can start from any
                // corner; this stub ignores both and places cells from padding.left and
                // padding.top onward.
                PlaceChild(rectChildren[i], 0, padding.left + (cellSize.x + spacing.x) * x, cellSize.x);
                PlaceChild(rectChildren[i], 1, padding.top + (cellSize.y + spacing.y) * y, cellSize.y);
            }
        }
    }
}
