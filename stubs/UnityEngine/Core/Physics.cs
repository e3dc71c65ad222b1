// Stand-in for the Unity engine (UnityEngine): colliders and Physics queries against them (no simulation), trigger enter/exit, CharacterController moves that stop at colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider?.transform;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        internal bool Live => !m_destroyed && enabled && m_gameObject.activeInHierarchy;
        internal Vector3 WorldCenter(Vector3 center) => transform.TransformPoint(center);
        internal static float MaxAbs(Vector3 v) => Math.Max(Math.Abs(v.x), Math.Max(Math.Abs(v.y), Math.Abs(v.z)));
        internal virtual Bounds Box() => new Bounds(transform.position, new Vector3(0, 0, 0));
        internal virtual Vector3 Closest(Vector3 p) => p;
        internal virtual bool Sweep(Vector3 o, Vector3 d, float r, out float t, out Vector3 n) { t = 0; n = default; return false; }
        public Bounds bounds => Box();
        // The bounds as last worked out, kept while neither the shape's fields nor a transform up its chain changed (every query reads them).
        Bounds m_box; long m_boxAt = -1; Transform m_boxOf; (Vector3, Vector3) m_boxShape;
        internal virtual (Vector3, Vector3) Shape => default;
        internal Bounds Cached()
        {
            Transform t = transform;
            bool fresh = m_boxOf == t && m_boxShape == Shape;
            for (Transform p = t; fresh && p != null; p = p.m_parent) fresh = p.m_changed <= m_boxAt;
            if (!fresh) (m_box, m_boxAt, m_boxOf, m_boxShape) = (Box(), Transform.s_clock, t, Shape);
            return m_box;
        }
        public Vector3 ClosestPoint(Vector3 position) => Closest(position);

        // Sweep helpers: ray o + t*d (|d| = 1) against a sphere / vertical cylinder; t >= 0 only.
        internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), k = Vector3.Dot(m, m) - r * r;
            t = 0;
            if (k > 0 && b > 0) return false;
            float disc = b * b - k;
            if (disc < 0 || k <= 0) return false;
            t = -b - (float)Math.Sqrt(disc);
            return t >= 0;
        }
        // Ray o + t*d against the box lo..hi: the entry t >= 0 and the face's normal.
        internal static bool Slab(Vector3 o, Vector3 d, Vector3 lo, Vector3 hi, out float t, out Vector3 n)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            n = default; t = 0;
            for (int i = 0; i < 3; i++)
            {
                float oi = o[i], di = d[i];
                if (Math.Abs(di) < 1e-8f) { if (oi < lo[i] || oi > hi[i]) return false; continue; }
                float t1 = (lo[i] - oi) / di, t2 = (hi[i] - oi) / di;
                float sign = -1;
                if (t1 > t2) { (t1, t2) = (t2, t1); sign = 1; }
                if (t1 > tmin) { tmin = t1; n = default; n[i] = sign; }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            t = tmin;
            return tmin >= 0;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1, 1, 1);
        internal override (Vector3, Vector3) Shape => (center, size);
        Vector3 Half { get { Vector3 s = QMath.Scale(size, transform.lossyScale); return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)) * 0.5f; } }
        /// <summary>
        /// The box stays aligned to the world axes whatever the transform's rotation, so casts,
        /// ClosestPoint, overlaps and controller moves all see the unrotated box, where Unity's box
        /// collider turns with its transform.
        /// </summary>
        internal override Bounds Box() => new Bounds(WorldCenter(center), Half * 2f);
        internal override Vector3 Closest(Vector3 p) { Bounds b = Box(); return Vector3.Min(Vector3.Max(p, b.min), b.max); }
        internal override bool Sweep(Vector3 o, Vector3 d, float r, out float t, out Vector3 n)
        {
            Bounds b = Box();
            // A sphere cast grows the box by the radius on every side, so the sphere hits at the
            // box's corners and edges where Unity's rounded sweep would pass by.
            return Slab(o, d, b.min - new Vector3(r, r, r), b.max + new Vector3(r, r, r), out t, out n);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override (Vector3, Vector3) Shape => (center, new Vector3(radius, 0, 0));
        float R => radius * MaxAbs(transform.lossyScale);
        internal override Bounds Box() => new Bounds(WorldCenter(center), new Vector3(2, 2, 2) * R);
        internal override Vector3 Closest(Vector3 p) { Vector3 c = WorldCenter(center), v = p - c; return v.magnitude <= R ? p : c + v.normalized * R; }
        internal override bool Sweep(Vector3 o, Vector3 d, float r, out float t, out Vector3 n)
        {
            Vector3 c = WorldCenter(center);
            bool hit = RaySphere(o, d, c, R + r, out t);
            n = hit ? (o + d * t - c).normalized : default;
            return hit;
        }
    }

    // The controller's capsule stands upright along the world Y axis.
    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public float stepOffset = 0.3f, skinWidth = 0.08f;
        internal override (Vector3, Vector3) Shape => (center, new Vector3(radius, height, 0));
        // As Unity's controller moves: up by the step offset, along the motion's level part (sliding along a wall it meets), then down
        // by the step and the motion's fall, each part stopping skinWidth short of the colliders its layer collides with.
        public void Move(Vector3 motion)
        {
            // Move returns nothing here, where Unity's returns CollisionFlags telling which sides
            // were touched.
            Vector3 side = new Vector3(motion.x, 0, motion.z);
            float step = side.sqrMagnitude > 0 ? stepOffset : 0, rise = Math.Max(motion.y, 0);
            float lifted = Push(new Vector3(0, step + rise, 0), out _);
            float moved = Push(side, out Vector3 wall);
            if (moved < side.magnitude && wall != default)
                Push((side - side.normalized * moved) - Vector3.Dot(side - side.normalized * moved, wall) * wall, out _);
            Push(new Vector3(0, -Math.Min(lifted, step) - Math.Max(-motion.y, 0), 0), out _);
        }
        // Moves the controller's box along the motion until it is skinWidth short of the first collider in the way; returns the distance.
        float Push(Vector3 motion, out Vector3 normal)
        {
            float len = motion.magnitude, t = float.PositiveInfinity;
            normal = default;
            if (len < 1e-6f) return 0;
            // The controller is pushed as its axis-aligned bounding box, not as a capsule, so it
            // stops square against edges and corners that Unity's capsule would slide round.
            Bounds me = Box();
            Vector3 d = motion / len;
            Bounds path = me;
            path.Encapsulate(me.min + d * (len + skinWidth)); path.Encapsulate(me.max + d * (len + skinWidth));
            foreach (Collider c in Physics.Blockers(this, path))
            {
                Bounds b = c.Box();
                if (Slab(me.center, d, b.min - me.extents, b.max + me.extents, out float tc, out Vector3 n) && tc < t) { t = tc; normal = n; }
            }
            float go = Math.Max(0, Math.Min(len, t - skinWidth));
            transform.position = transform.position + d * go;
            return go;
        }
        void Segment(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = transform.lossyScale, c = WorldCenter(center);
            r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z));
            float half = Math.Max(height * Math.Abs(s.y) * 0.5f - r, 0);
            a = c - new Vector3(0, half, 0); b = c + new Vector3(0, half, 0);
        }
        Vector3 AxisPoint(Vector3 p) { Segment(out Vector3 a, out Vector3 b, out _); return new Vector3(a.x, Math.Min(Math.Max(p.y, a.y), b.y), a.z); }
        internal override Bounds Box() { Segment(out Vector3 a, out Vector3 b, out float r); var e = new Vector3(r, r, r); Bounds bb = default; bb.SetMinMax(a - e, b + e); return bb; }
        internal override Vector3 Closest(Vector3 p) { Segment(out _, out _, out float r); Vector3 q = AxisPoint(p), v = p - q; return v.magnitude <= r ? p : q + v.normalized * r; }
        internal override bool Sweep(Vector3 o, Vector3 d, float rr, out float t, out Vector3 n)
        {
            Segment(out Vector3 a, out Vector3 b, out float r);
            r += rr;
            t = float.PositiveInfinity;
            if (RaySphere(o, d, a, r, out float ta)) t = ta;
            if (RaySphere(o, d, b, r, out float tb) && tb < t) t = tb;
            float dx = o.x - a.x, dz = o.z - a.z, A = d.x * d.x + d.z * d.z, B = dx * d.x + dz * d.z, C = dx * dx + dz * dz - r * r;
            if (A > 1e-10f && C > 0 && B * B - A * C >= 0)
            {
                float tc = (-B - (float)Math.Sqrt(B * B - A * C)) / A, y = o.y + d.y * tc;
                if (tc >= 0 && y >= a.y && y <= b.y && tc < t) t = tc;
            }
            bool hit = !float.IsPositiveInfinity(t);
            Vector3 p = o + d * (hit ? t : 0);
            n = hit ? (p - AxisPoint(p)).normalized : default;
            if (!hit) t = 0;
            return hit;
        }
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// The transform is set at once, where Unity's MovePosition moves the body during the next
        /// physics step.
        /// </summary>
        public void MovePosition(Vector3 position) => transform.position = position;
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        internal static readonly List<Collider> s_colliders = new List<Collider>();
        static HashSet<(Collider, Collider)> s_touching = new HashSet<(Collider, Collider)>();
        static readonly HashSet<(int, int)> s_ignoredLayers = new HashSet<(int, int)>();

        // The layer collision matrix of the project's physics settings (only trigger pairs read it here).
        static (int, int) LayerPair(int layer1, int layer2) => (Math.Min(layer1, layer2), Math.Max(layer1, layer2));
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) s_ignoredLayers.Add(LayerPair(layer1, layer2)); else s_ignoredLayers.Remove(LayerPair(layer1, layer2));
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => s_ignoredLayers.Contains(LayerPair(layer1, layer2));

        // The live colliders in the mask (and, given a region, those whose bounds meet it).
        static IEnumerable<Collider> Candidates(int mask, QueryTriggerInteraction q, Bounds? region = null)
        {
            s_colliders.RemoveAll(c => c.m_destroyed);
            return s_colliders.Where(c => (mask & (1 << c.m_gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore) && c.Live
                && (region == null || Overlap(region.Value, c.Cached()))).ToArray();
        }

        // What a moving controller meets: the live solid colliders of other objects near its path whose layers collide with its own.
        internal static IEnumerable<Collider> Blockers(Collider mover, Bounds path)
        {
            int layer = mover.m_gameObject.layer;
            return Candidates(-1, QueryTriggerInteraction.Ignore, path).Where(c => c.m_gameObject != mover.m_gameObject && !GetIgnoreLayerCollision(layer, c.m_gameObject.layer));
        }

        static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int mask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            float len = direction.magnitude;
            if (len < 1e-8f) return hits;
            Vector3 d = direction / len;
            var region = new Bounds(origin, Vector3.one * 2 * radius);
            region.Encapsulate(region.min + d * Math.Min(maxDistance, 1e6f)); region.Encapsulate(region.max + d * Math.Min(maxDistance, 1e6f));
            foreach (Collider c in Candidates(mask, q, region))
                if (c.Sweep(origin, d, radius, out float t, out Vector3 n) && t <= maxDistance)
                    hits.Add(new RaycastHit { point = origin + d * t - n * radius, normal = n, distance = t, collider = c });
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, 0, direction, maxDistance, layerMask, queryTriggerInteraction).Count > 0;
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => First(Cast(origin, 0, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, 0, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = Cast(origin, 0, direction, maxDistance, layerMask, queryTriggerInteraction);
            int n = Math.Min(hits.Count, results.Length);
            hits.CopyTo(0, results, 0, n);
            return n;
        }
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => First(Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Cast(origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction).ToArray();
        static bool First(List<RaycastHit> hits, out RaycastHit hit) { hit = hits.Count > 0 ? hits[0] : default; return hits.Count > 0; }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Candidates(layerMask, queryTriggerInteraction, new Bounds(position, Vector3.one * 2 * radius)).Where(c => (c.Closest(position) - position).magnitude <= radius).ToArray();

        static bool Overlap(Bounds a, Bounds b) => a.min.x <= b.max.x && b.min.x <= a.max.x && a.min.y <= b.max.y && b.min.y <= a.max.y && a.min.z <= b.max.z && b.min.z <= a.max.z;
        /// <summary>
        /// Only a Rigidbody or CharacterController on the collider's own object counts as moving,
        /// where Unity also moves a collider on a child of a Rigidbody's object with that body.
        /// </summary>
        static bool Moves(GameObject go) => go.GetComponent<Rigidbody>() != null || go.GetComponent<CharacterController>() != null;

        // Trigger pairs: a trigger and another collider, one of them on a moving body, whose bounds overlap.
        internal static void UpdateTriggers()
        {
            Collider[] live = Candidates(-1, QueryTriggerInteraction.Collide).ToArray();
            var now = new HashSet<(Collider, Collider)>();
            var moving = new HashSet<GameObject>(live.Select(c => c.m_gameObject).Distinct().Where(Moves)); // one look per object (a chunk holds many boxes)
            foreach (Collider a in live)
            {
                if (!moving.Contains(a.m_gameObject)) continue;
                Bounds ba = a.Cached();
                foreach (Collider b in live)
                    if (b.m_gameObject != a.m_gameObject && (a.isTrigger || b.isTrigger) && !GetIgnoreLayerCollision(a.m_gameObject.layer, b.m_gameObject.layer) && Overlap(ba, b.Cached()))
                        now.Add(a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a));
            }
            foreach (var p in now) if (!s_touching.Contains(p)) Send(p, h => h.OnTriggerEnter);
            foreach (var p in s_touching) if (!now.Contains(p) && p.Item1.Live && p.Item2.Live) Send(p, h => h.OnTriggerExit);
            s_touching = now;
        }
        static void Send((Collider a, Collider b) p, Func<Lifecycle.Hooks, System.Reflection.MethodInfo> hook)
        {
            // Each collider's own object hears it, and the object of the rigidbody it is attached to.
            foreach (var (self, other) in new[] { (p.a, p.b), (p.b, p.a) })
                foreach (GameObject go in new[] { self.m_gameObject, self.m_gameObject.GetComponentInParent<Rigidbody>()?.gameObject }.Distinct())
                    if (go != null)
                        foreach (Component c in go.m_components.ToArray())
                            if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed && other.Live) Lifecycle.Call(mb, hook(mb.Hooks), other);
        }
        internal static void Clear() { s_colliders.Clear(); s_touching.Clear(); }
    }
}
