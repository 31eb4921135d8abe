// Stand-in for Unity's physics: box colliders as world boxes, rigidbodies, ray/sphere casts, overlaps and trigger events.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2 }

    public class PhysicMaterial : Object { }

    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
        public PhysicMaterial sharedMaterial;
        internal virtual Vector3 LocalCenter => Vector3.zero;
        internal virtual Vector3 LocalHalfSize => Vector3.zero;
        // World AABB of the (possibly rotated and scaled) local box.
        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                Vector3 e = Vector3.Scale(LocalHalfSize, t.lossyScale);
                Quaternion r = t.rotation;
                Vector3 a = r * new Vector3(e.x, 0, 0), b = r * new Vector3(0, e.y, 0), c = r * new Vector3(0, 0, e.z);
                return new Bounds(t.TransformPoint(LocalCenter), 2f * new Vector3(
                    Math.Abs(a.x) + Math.Abs(b.x) + Math.Abs(c.x), Math.Abs(a.y) + Math.Abs(b.y) + Math.Abs(c.y), Math.Abs(a.z) + Math.Abs(b.z) + Math.Abs(c.z)));
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
        internal override Vector3 LocalCenter => center;
        internal override Vector3 LocalHalfSize => size * 0.5f;
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity, angularVelocity;
        public bool isKinematic, useGravity = true;
        public float mass = 1, drag, angularDrag = 0.05f;

        Vector3 Change(Vector3 f, ForceMode mode) => isKinematic ? Vector3.zero : mode switch
        {
            ForceMode.Force => f * (Time.fixedDeltaTime / mass),
            ForceMode.Impulse => f / mass,
            _ => f
        };
        public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force) => velocity += Change(f, mode);
        public void AddTorque(Vector3 t, ForceMode mode = ForceMode.Force) => angularVelocity += Change(t, mode);
        // Linear fall-off to zero at radius (0 = no fall-off); upwardsModifier lowers the blast point for the direction.
        public void AddExplosionForce(float force, Vector3 pos, float radius, float upwardsModifier = 0, ForceMode mode = ForceMode.Force)
        {
            Vector3 p = transform.position, d = p - pos;
            float dist = d.magnitude;
            if (radius > 0 && dist > radius) return;
            Vector3 dir = p - (pos - Vector3.up * upwardsModifier);
            dir = dir.sqrMagnitude > 0 ? dir.normalized : Vector3.up;
            AddForce(dir * (force * (radius > 0 ? 1 - dist / radius : 1)), mode);
        }

        /// <summary>
        /// The body only moves by its velocity. Colliders never stop or push it and no collision
        /// messages are sent, unlike Unity's Rigidbody.
        /// </summary>
        internal override void EngineFixedUpdate()
        {
            if (isKinematic) return;
            float dt = Time.fixedDeltaTime;
            if (useGravity) velocity += Physics.gravity * dt;
            velocity *= Mathf.Clamp01(1 - drag * dt);
            angularVelocity *= Mathf.Clamp01(1 - angularDrag * dt);
            Transform t = transform;
            t.position += velocity * dt;
            float w = angularVelocity.magnitude;
            if (w > 0) t.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, angularVelocity) * t.rotation;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public struct ContactPoint
    {
        public Vector3 point;
    }

    public class Collision
    {
        public ContactPoint[] contacts = new ContactPoint[0];
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5, AllLayers = -1;
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);
        static readonly int[] _ignore = new int[32];
        static HashSet<(Collider, Collider)> _pairs = new HashSet<(Collider, Collider)>();

        public static void IgnoreLayerCollision(int a, int b, bool ignore = true)
        {
            if (ignore) { _ignore[a] |= 1 << b; _ignore[b] |= 1 << a; }
            else { _ignore[a] &= ~(1 << b); _ignore[b] &= ~(1 << a); }
        }
        public static bool GetIgnoreLayerCollision(int a, int b) => (_ignore[a] & (1 << b)) != 0;

        static List<Collider> Live(int mask)
        {
            List<Collider> l = EngineHost.Live<Collider>();
            l.RemoveAll(c => !c.enabled || (mask & (1 << c.gameObject.layer)) == 0);
            return l;
        }

        // Slab test of the ray against the collider's box grown by radius; enter < 0 means the ray starts inside.
        static bool Slab(Collider c, Vector3 o, Vector3 d, float radius, out float enter, out Vector3 normal)
        {
            // The test runs against the world AABB from bounds, so a rotated box is hit as its
            // larger axis-aligned box. A sphere cast sweeps that box grown by radius on every
            // axis, which gives square corners. Unity tests the oriented box and a rounded sweep.
            Bounds b = c.bounds;
            Vector3 mn = b.min - Vector3.one * radius, mx = b.max + Vector3.one * radius;
            enter = float.NegativeInfinity; float exit = float.PositiveInfinity; normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < mn[i] || o[i] > mx[i]) return false;
                    continue;
                }
                float t1 = (mn[i] - o[i]) / d[i], t2 = (mx[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > enter) { enter = t1; normal = Vector3.zero; normal[i] = -Math.Sign(d[i]); }
                exit = Math.Min(exit, t2);
            }
            return enter <= exit && exit >= 0;
        }

        static List<RaycastHit> Cast(Vector3 o, Vector3 dir, float radius, float max, int mask, bool inside)
        {
            var hits = new List<RaycastHit>();
            Vector3 d = dir.normalized;
            foreach (Collider c in Live(mask))
            {
                if (!Slab(c, o, d, radius, out float t, out Vector3 n) || t > max || (t < 0 && !inside)) continue;
                // A collider the sphere already overlaps at the start gets the origin as its point
                // here. Unity also gives distance zero and a normal against the sweep, but returns
                // the zero vector as the point.
                hits.Add(t < 0 ? new RaycastHit { point = o, normal = -d, collider = c }
                    : new RaycastHit { point = o + d * t - n * radius, normal = n, distance = t, collider = c });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        static bool First(List<RaycastHit> l, out RaycastHit hit) { hit = l.Count > 0 ? l[0] : default; return l.Count > 0; }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => First(Cast(origin, direction, 0, maxDistance, layerMask, false), out hit);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => Raycast(ray.origin, ray.direction, out hit, maxDistance, layerMask);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => First(Cast(origin, direction, radius, maxDistance, layerMask, false), out hit);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) => Cast(origin, direction, radius, maxDistance, layerMask, true).ToArray();
        /// <summary>
        /// This uses the same world AABB, so a rotated box is found from farther away than Unity
        /// would find it.
        /// </summary>
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) =>
            Live(layerMask).FindAll(c => (c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius).ToArray();

        // Trigger enter/exit for pairs of colliders on different objects where one is a trigger.
        internal static void EngineStep()
        {
            List<Collider> l = Live(-1);
            var now = new HashSet<(Collider, Collider)>();
            var enters = new List<(Collider, Collider)>();
            var boxes = l.ConvertAll(c => c.bounds);
            for (int i = 0; i < l.Count; i++)
                for (int j = i + 1; j < l.Count; j++)
                {
                    Collider a = l[i], b = l[j];
                    if (!(a.isTrigger || b.isTrigger) || a.gameObject == b.gameObject || GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer) || !boxes[i].Intersects(boxes[j])) continue;
                    now.Add((a, b));
                    if (!_pairs.Contains((a, b)) && !_pairs.Contains((b, a))) enters.Add((a, b));
                }
            var live = new HashSet<Collider>(l);
            var exits = new List<(Collider, Collider)>();
            foreach (var p in _pairs)
                if (live.Contains(p.Item1) && live.Contains(p.Item2) && !now.Contains(p) && !now.Contains((p.Item2, p.Item1))) exits.Add(p);
            _pairs = now;
            foreach (var (a, b) in enters) Send("OnTriggerEnter", a, b);
            foreach (var (a, b) in exits) Send("OnTriggerExit", a, b);
        }

        static void Send(string msg, Collider a, Collider b)
        {
            if (a) a.gameObject.SendMessage(msg, b, SendMessageOptions.DontRequireReceiver);
            if (b) b.gameObject.SendMessage(msg, a, SendMessageOptions.DontRequireReceiver);
        }
    }
}
