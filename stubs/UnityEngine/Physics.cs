// Stand-in for UnityEngine's colliders, Rigidbody and Physics queries (Unity itself can't be had here).
// No physics is simulated: a Rigidbody only moves its transform by its velocity each frame (no gravity,
// no contacts); triggers are delivered by the player as messages (OnTriggerEnter(Collider),
// OnTriggerExit(Collider)). Ray queries test rays against the world-space boxes (bounds) of active colliders.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 LocalSize => Vector3.zero;

        public Bounds bounds
        {
            get
            {
                var b = new Bounds(transform.TransformPoint(LocalCenter), Vector3.zero);
                var e = LocalSize * 0.5f;
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(LocalCenter + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return b;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalSize => size;
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        internal override Vector3 LocalSize => Vector3.one * (2 * radius);
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Vector3 LocalCenter => center;
        // Upright (Y axis), 2 units high.
        internal override Vector3 LocalSize => new Vector3(2 * radius, Mathf.Max(2f, 2 * radius), 2 * radius);
    }

    public class Rigidbody : Component
    {
        static Rigidbody()
        {
            Engine.Update += () =>
            {
                foreach (var rb in Object.FindObjectsOfType<Rigidbody>())
                    if (rb.velocity != Vector3.zero) rb.transform.position += rb.velocity * Time.deltaTime;
            };
        }
        public Vector3 velocity { get; set; }
    }

    public struct RaycastHit
    {
        public Vector3 normal { get; set; }
        public float distance { get; set; }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && Hit(ray, c.bounds, maxDistance, out var hit))
                    hits.Add(hit);
            return hits.OrderBy(h => h.distance).ToArray();
        }

        // Slab test; a ray starting inside a box does not hit it, as in Unity.
        static bool Hit(Ray ray, Bounds b, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            float tMin = 0, tMax = maxDistance;
            int axis = -1;
            Vector3 lo = b.min, hi = b.max;
            for (int i = 0; i < 3; i++)
            {
                float o = At(ray.origin, i), d = At(ray.direction, i), l = At(lo, i), h = At(hi, i);
                if (Mathf.Abs(d) < 1e-8f)
                {
                    if (o < l || o > h) return false;
                    continue;
                }
                float t1 = (l - o) / d, t2 = (h - o) / d;
                if (t1 > t2) { var t = t1; t1 = t2; t2 = t; }
                if (t1 >= tMin) { tMin = t1; axis = i; }
                tMax = Mathf.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            if (axis < 0) return false;
            float s = At(ray.direction, axis) > 0 ? -1 : 1;
            hit.normal = new Vector3(axis == 0 ? s : 0, axis == 1 ? s : 0, axis == 2 ? s : 0);
            hit.distance = tMin;
            return true;
        }

        static float At(Vector3 v, int i) => i == 0 ? v.x : i == 1 ? v.y : v.z;
    }
}
