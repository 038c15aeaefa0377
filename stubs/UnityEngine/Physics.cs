// Stand-in for the engine's colliders and physics queries: rays are tested against the bounds of the colliders present.
using System;
using System.Linq;

namespace UnityEngine
{
    public struct Bounds
    {
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        public Vector3 center { get; set; }
        public Vector3 size { get; set; }

        public Vector3 extents
        {
            get { return size * 0.5f; }
        }

        public Vector3 min
        {
            get { return center - extents; }
        }

        public Vector3 max
        {
            get { return center + extents; }
        }

        public bool Contains(Vector3 point)
        {
            return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y && point.z >= min.z && point.z <= max.z;
        }

        // distance along the ray to the box, or false when it misses
        internal bool IntersectRay(Ray ray, out float distance)
        {
            var near = 0f;
            var far = float.PositiveInfinity;
            for (var axis = 0; axis < 3; axis++)
            {
                var o = Axis(ray.origin, axis);
                var d = Axis(ray.direction, axis);
                var lo = Axis(min, axis);
                var hi = Axis(max, axis);
                if (Math.Abs(d) < 1e-8f)
                {
                    if (o < lo || o > hi)
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                var t1 = (lo - o) / d;
                var t2 = (hi - o) / d;
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            distance = near;
            return near <= far;
        }

        private static float Axis(Vector3 v, int axis)
        {
            return axis == 0 ? v.x : axis == 1 ? v.y : v.z;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        public override Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                // Rotation is ignored, so the box stays axis-aligned at its scaled size, whereas
                // Unity's bounds is the world-space box that encloses the rotated collider and
                // grows as it turns.
                return new Bounds(transform.TransformPoint(center), new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), Math.Abs(size.z * s.z)));
            }
        }
    }

    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float height { get; set; } = 2f;
        public float radius { get; set; } = 0.5f;
        public float slopeLimit { get; set; } = 45f;
        public float stepOffset { get; set; } = 0.3f;

        // no collision is solved but the ground's: a fall stops on the top of the highest collider under the object
        public CollisionFlags Move(Vector3 motion)
        {
            var position = transform.position + new Vector3(motion.x, 0f, motion.z);
            var floor = float.NegativeInfinity;
            foreach (var other in EngineHost.FindObjects(typeof(Collider)).Cast<Collider>())
            {
                var b = other.bounds;
                if (other != this && other.enabled && b.max.y <= position.y && position.x >= b.min.x && position.x <= b.max.x && position.z >= b.min.z && position.z <= b.max.z)
                    floor = Math.Max(floor, b.max.y);
            }
            position.y = Math.Max(position.y + motion.y, floor);
            transform.position = position;
            // Always None, even on landing, whereas Unity's CharacterController.Move reports
            // Below, Sides or Above contacts.
            return CollisionFlags.None;
        }

        public override Bounds bounds
        {
            get { return new Bounds(transform.TransformPoint(center), new Vector3(radius * 2f, Math.Max(height, radius * 2f), radius * 2f)); }
        }
    }

    [Flags]
    public enum CollisionFlags
    {
        None = 0
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            return Cast(ray, float.PositiveInfinity, DefaultRaycastLayers, out hitInfo);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            return Cast(new Ray(origin, direction), float.PositiveInfinity, DefaultRaycastLayers, out hitInfo);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(new Ray(origin, direction), maxDistance, layerMask, out hitInfo);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return Cast(new Ray(origin, direction), maxDistance, layerMask, out _);
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask)
        {
            return Cast(new Ray(start, end - start), (end - start).magnitude, layerMask, out _);
        }

        private static bool Cast(Ray ray, float maxDistance, int layerMask, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            var best = float.PositiveInfinity;
            foreach (var collider in EngineHost.FindObjects(typeof(Collider)).Cast<Collider>())
            {
                if (!collider.enabled || (layerMask & (1 << collider.gameObject.layer)) == 0)
                    continue;
                // A ray that starts inside a collider's box hits it at distance 0, because
                // IntersectRay starts its near distance at 0, whereas Unity's raycasts do not
                // detect colliders that contain the origin.
                if (collider.bounds.IntersectRay(ray, out var distance) && distance <= maxDistance && distance < best)
                {
                    best = distance;
                    hitInfo = new RaycastHit { collider = collider, point = ray.GetPoint(distance), distance = distance };
                }
            }
            return hitInfo.collider != null;
        }
    }
}
