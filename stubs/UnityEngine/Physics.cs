// Stand-in for the Unity engine (UnityEngine): a plain replacement with only the members this project calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// ContinuousSpeculative is missing here, though Unity's enum has it as a fourth value.
    /// </summary>
    public enum CollisionDetectionMode { Discrete = 0, Continuous = 1, ContinuousDynamic = 2 }

    public struct RaycastHit
    {
        internal Vector3 m_Point, m_Normal;
        internal float m_Distance;
        internal int m_Triangle;
        internal Collider m_Collider;

        public Vector3 point => m_Point;
        /// <summary>
        /// Internal in this stub, whereas Unity's RaycastHit.normal is public.
        /// </summary>
        internal Vector3 normal => m_Normal;
        public float distance => m_Distance;
        public int triangleIndex => m_Triangle;
        public Collider collider => m_Collider;
        /// <summary>
        /// The stub always returns the collider's own transform. Unity returns the attached
        /// Rigidbody's transform when there is one.
        /// </summary>
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
    }

    public struct ContactPoint
    {
        internal Vector3 m_Point, m_Normal;
        public Vector3 point => m_Point;
        public Vector3 normal => m_Normal;
    }

    /// <summary>
    /// Carries only the collider and contacts. Unity's Collision also exposes gameObject,
    /// rigidbody, collider, relativeVelocity and impulse.
    /// </summary>
    public class Collision
    {
        internal Collider m_Collider;
        internal ContactPoint[] m_Contacts;
        public ContactPoint[] contacts => m_Contacts;
        public Transform transform => m_Collider == null ? null : m_Collider.attachedRigidbody != null ? m_Collider.attachedRigidbody.transform : m_Collider.transform;
    }

    public static partial class Physics
    {
        internal const int DefaultRaycastLayers = ~(1 << 2);

        /// <summary>
        /// Hits come back sorted by distance here. Unity's RaycastAll does not guarantee any order.
        /// </summary>
        public static RaycastHit[] RaycastAll(Ray ray, float distance) => Cast(ray.origin, ray.direction, 0f, distance, DefaultRaycastLayers, false).ToArray();

        public static bool Raycast(Ray ray, out RaycastHit hit, float distance, int layerMask) => Nearest(Cast(ray.origin, ray.direction, 0f, distance, layerMask, true), out hit);

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float distance, int layerMask) =>
            Cast(origin, direction, Math.Max(radius, 0f), distance, layerMask, false).ToArray();

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask) => Linecast(start, end, out _, layerMask);

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hit, int layerMask)
        {
            Vector3 d = end - start;
            float len = d.magnitude;
            hit = default;
            return len > 1e-6f && Nearest(Cast(start, d / len, 0f, len, layerMask, true), out hit);
        }

        static bool Nearest(List<RaycastHit> hits, out RaycastHit hit)
        {
            hit = default;
            if (hits.Count == 0) return false;
            hit = hits[0];
            return true;
        }

        // Every enabled collider on an object that is active in the hierarchy.
        internal static List<Collider> LiveColliders()
        {
            var list = new List<Collider>();
            foreach (var go in GameObject.s_All.ToArray())
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.m_Components)
                    if (c is Collider col && col.enabled && !col.m_Destroyed) list.Add(col);
            }
            return list;
        }

        // Sweeps a sphere of radius r (0: a ray) from o along dir; hits sorted by distance.
        static List<RaycastHit> Cast(Vector3 o, Vector3 dir, float r, float maxDist, int mask, bool nearestOnly)
        {
            var hits = new List<RaycastHit>();
            dir = dir.normalized;
            if (dir == Vector3.zero || maxDist < 0f) return hits;
            foreach (var c in LiveColliders())
            {
                if (((1 << c.gameObject.layer) & mask) == 0) continue;
                if (!c.Sweep(o, dir, r, maxDist, out var h)) continue;
                h.m_Collider = c;
                hits.Add(h);
            }
            hits.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
            if (nearestOnly && hits.Count > 1) hits.RemoveRange(1, hits.Count - 1);
            return hits;
        }

        internal static Matrix4x4 LocalToWorld(Transform t)
        {
            var m = Matrix4x4.TRS(t.localPosition, t.localRotation, t.localScale);
            return t.parent != null ? LocalToWorld(t.parent) * m : m;
        }

        // Entry distance of a ray into a sphere; false when it misses or starts inside.
        internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            t = 0f;
            Vector3 oc = o - c;
            float b = Vector3.Dot(oc, d), cc = Vector3.Dot(oc, oc) - r * r;
            if (cc <= 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = -b - (float)Math.Sqrt(disc);
            return t >= 0f;
        }

        internal static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float l2 = Vector3.Dot(ab, ab);
            if (l2 < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l2);
        }

        // Entry distance of a ray into a capsule (segment a-b, radius r); false when it misses or starts inside.
        internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t)
        {
            t = float.MaxValue;
            if ((o - ClosestOnSegment(o, a, b)).sqrMagnitude <= r * r) return false;
            bool any = false;
            Vector3 ab = b - a;
            float len = ab.magnitude;
            if (len > 1e-6f)
            {
                Vector3 m = ab / len, ao = o - a;
                Vector3 dp = d - m * Vector3.Dot(d, m), op = ao - m * Vector3.Dot(ao, m);
                float A = Vector3.Dot(dp, dp), B = 2f * Vector3.Dot(dp, op), C = Vector3.Dot(op, op) - r * r;
                float disc = B * B - 4f * A * C;
                if (A > 1e-12f && disc >= 0f)
                {
                    float tc = (-B - (float)Math.Sqrt(disc)) / (2f * A);
                    float s = Vector3.Dot(ao + d * tc, m);
                    if (tc >= 0f && s >= 0f && s <= len) { t = tc; any = true; }
                }
            }
            if (RaySphere(o, d, a, r, out float t1) && t1 < t) { t = t1; any = true; }
            if (RaySphere(o, d, b, r, out float t2) && t2 < t) { t = t2; any = true; }
            return any;
        }

        // ---- collision messages ----
        static HashSet<(Rigidbody, Collider)> s_Touching = new HashSet<(Rigidbody, Collider)>();

        /// <summary>
        /// Only OnCollisionEnter and OnCollisionExit are sent, each with a single contact computed
        /// from an overlap test. Unity also sends OnCollisionStay and takes its contacts from the
        /// physics solver.
        /// </summary>
        public static void Step()
        {
            var cols = LiveColliders();
            var now = new HashSet<(Rigidbody, Collider)>();
            var enters = new List<(Rigidbody, Collider, Collider)>();
            var rbs = cols.ConvertAll(c => c.attachedRigidbody);
            for (int i = 0; i < cols.Count; i++)
            {
                var rb = rbs[i];
                if (rb == null || rb.isKinematic || !rb.detectCollisions) continue;
                for (int j = 0; j < cols.Count; j++)
                {
                    var other = cols[j];
                    if (rbs[j] == rb || (rbs[j] != null && !rbs[j].detectCollisions) || now.Contains((rb, other))) continue;
                    if (!Collider.Overlap(cols[i], other)) continue;
                    now.Add((rb, other));
                    if (!s_Touching.Contains((rb, other))) enters.Add((rb, other, cols[i]));
                }
            }
            var exits = new List<(Rigidbody, Collider)>();
            foreach (var p in s_Touching) if (!now.Contains(p)) exits.Add(p);
            s_Touching = now;
            foreach (var (rb, other, mine) in enters)
            {
                Vector3 centre = mine.bounds.center, pt = other.ClosestPoint(centre), n = centre - pt;
                if (n.sqrMagnitude < 1e-10f) { pt = other.ClosestPoint(centre, true); n = pt - centre; }
                n = n.sqrMagnitude > 1e-10f ? n.normalized : Vector3.up;
                Send(rb.gameObject, "OnCollisionEnter", other, pt, n);
                var orb = other.attachedRigidbody;
                if (orb == null || orb.isKinematic) Send(other.gameObject, "OnCollisionEnter", mine, pt, -n);
            }
            foreach (var (rb, other) in exits)
            {
                if (rb == null) continue;
                Send(rb.gameObject, "OnCollisionExit", other, Vector3.zero, Vector3.zero);
                if (other.m_Destroyed) continue;
                var orb = other.attachedRigidbody;
                if (orb == null || orb.isKinematic) Send(other.gameObject, "OnCollisionExit", null, Vector3.zero, Vector3.zero);
            }
        }

        static void Send(GameObject go, string msg, Collider other, Vector3 p, Vector3 n)
        {
            if (go == null) return;
            var c = new Collision { m_Collider = other, m_Contacts = new[] { new ContactPoint { m_Point = p, m_Normal = n } } };
            if (other == null || other.m_Destroyed) c.m_Contacts = new ContactPoint[0];
            go.Send(msg, c, SendMessageOptions.DontRequireReceiver, false);
        }
    }
}
