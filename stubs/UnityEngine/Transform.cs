// Stand-in for the engine's UnityEngine.Transform: the hierarchy with local and world position, rotation and scale.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        private Vector3 _localPosition;
        private Quaternion _localRotation = Quaternion.identity;
        private Vector3 _localScale = Vector3.one;

        internal Transform()
        {
        }

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get { return _parent == null ? this : _parent.root; }
        }

        public int childCount
        {
            get { return _children.Count; }
        }

        public Vector3 localPosition
        {
            get { return GetLocalPosition(); }
            set { SetLocalPosition(value); }
        }

        internal virtual Vector3 GetLocalPosition()
        {
            return _localPosition;
        }

        internal virtual void SetLocalPosition(Vector3 value)
        {
            _localPosition = value;
        }

        public Quaternion localRotation
        {
            get { return _localRotation; }
            set { _localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        public Vector3 localEulerAngles
        {
            get { return _localRotation.eulerAngles; }
            set { _localRotation = Quaternion.Euler(value); }
        }

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
            set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
            set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale
        {
            // This stub multiplies the scales axis by axis and ignores the parent's rotation,
            // while Unity accounts for rotation, so the results differ under a rotated, unevenly
            // scaled parent.
            get { return _parent == null ? _localScale : Mul(_parent.lossyScale, _localScale); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                var o = InverseTransformPoint(Vector3.zero);
                return new Matrix4x4(InverseTransformPoint(Vector3.right) - o, InverseTransformPoint(Vector3.up) - o, InverseTransformPoint(Vector3.forward) - o, o);
            }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            var p = localPosition + _localRotation * Mul(_localScale, point);
            return _parent == null ? p : _parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var p = _parent == null ? point : _parent.InverseTransformPoint(point);
            var q = Quaternion.Inverse(_localRotation) * (p - localPosition);
            return new Vector3(Div(q.x, _localScale.x), Div(q.y, _localScale.y), Div(q.z, _localScale.z));
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return rotation * direction;
        }

        public void Rotate(Vector3 axis, float angle)
        {
            _localRotation = _localRotation * Quaternion.AngleAxis(angle, axis);
        }

        public void LookAt(Transform target)
        {
            LookAt(target.position);
        }

        public void LookAt(Transform target, Vector3 worldUp)
        {
            LookAt(target.position, worldUp);
        }

        public void LookAt(Vector3 worldPosition)
        {
            LookAt(worldPosition, Vector3.up);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var direction = worldPosition - position;
            if (direction.sqrMagnitude > 0f)
                rotation = Quaternion.LookRotation(direction, worldUp);
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == _parent)
                return;
            var worldPosition = position;
            var worldRotation = rotation;
            var worldScale = lossyScale;
            if (_parent != null)
                _parent._children.Remove(this);
            _parent = parent;
            if (parent != null)
                parent._children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                if (parent != null)
                {
                    var s = parent.lossyScale;
                    _localScale = new Vector3(Div(worldScale.x, s.x), Div(worldScale.y, s.y), Div(worldScale.z, s.z));
                }
                else
                    _localScale = worldScale;
            }
            EngineHost.Refresh(gameObject);
        }

        public Transform GetChild(int index)
        {
            return _children[index];
        }

        public Transform Find(string name)
        {
            var t = this;
            foreach (var part in name.Split('/'))
            {
                t = t._children.Find(c => c.name == part);
                if (t == null)
                    return null;
            }
            return t;
        }

        public Transform FindChild(string name)
        {
            return Find(name);
        }

        public void SetAsFirstSibling()
        {
            if (_parent == null)
                return;
            _parent._children.Remove(this);
            _parent._children.Insert(0, this);
        }

        public void SetAsLastSibling()
        {
            if (_parent == null)
                return;
            _parent._children.Remove(this);
            _parent._children.Add(this);
        }

        /// <summary>
        /// This stub walks a copy of the child list, so children added or removed during the loop
        /// do not change the walk, while Unity's enumerator reads the live children by index.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _children.ToArray().GetEnumerator();
        }

        // hands the hierarchy over to the transform that replaces this one (a GameObject turned into a UI object)
        internal void MoveTo(Transform other)
        {
            other._parent = _parent;
            if (_parent != null)
                _parent._children[_parent._children.IndexOf(this)] = other;
            other._children.AddRange(_children);
            foreach (var child in _children)
                child._parent = other;
            _children.Clear();
            other.localPosition = _localPosition;
            other._localRotation = _localRotation;
            other._localScale = _localScale;
            _destroyed = true;
        }

        private static Vector3 Mul(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        }

        private static float Div(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }
    }
}
