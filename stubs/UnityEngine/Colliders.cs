// Stand-in for the Unity engine (UnityEngine): a plain replacement with only the members this project calls.
using System;
using System.Reflection;

namespace UnityEngine
{
    public partial class Collider : Component
    {
        /// <summary>
        /// Unity's Collider.enabled is a public property. Here it is an internal field.
        /// </summary>
        internal bool enabled = true;

        /// <summary>
        /// This is public in Unity and internal here. Like Unity's, it searches this object and
        /// then its parents for a Rigidbody.
        /// </summary>
        internal Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                    foreach (var c in t.gameObject.m_Components)
                        if (c is Rigidbody rb && !rb.m_Destroyed) return rb;
                return null;
            }
        }

        internal Matrix4x4 World => Physics.LocalToWorld(transform);
        internal virtual bool HasShape => true;
        /// <summary>
        /// Unity's Collider.bounds is public. Here it is internal, and this base version is an
        /// empty box at the transform's position.
        /// </summary>
        internal virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        // First contact of a sphere of radius r (0: a ray) moving from o along unit d, within maxDist.
        // Shapes the sphere already touches at o are not reported.
        internal virtual bool Sweep(Vector3 o, Vector3 d, float r, float maxDist, out RaycastHit hit) { hit = default; return false; }

        // Nearest point of the collider to p: inside the volume (p itself when p is inside), or on the surface.
        internal virtual Vector3 ClosestPoint(Vector3 p, bool surface) => bounds.ClosestPoint(p);
        /// <summary>
        /// Unity's Collider.ClosestPoint is public. Here it is internal.
        /// </summary>
        internal Vector3 ClosestPoint(Vector3 p) => ClosestPoint(p, false);

        // The mesh of this object's MeshFilter, read without making an instance copy.
        internal Mesh FilterMesh()
        {
            var go = gameObject;
            if (go is null) return null;
            const BindingFlags bf = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            foreach (var c in go.m_Components)
                if (c is MeshFilter mf)
                {
                    var p = typeof(MeshFilter).GetProperty("sharedMesh", bf);
                    if (p != null && p.PropertyType == typeof(Mesh)) return p.GetValue(mf) as Mesh;
                    Mesh any = null;
                    foreach (var f in typeof(MeshFilter).GetFields(bf))
                        if (f.FieldType == typeof(Mesh) && f.GetValue(mf) is Mesh m && m != null)
                        {
                            if (f.Name.IndexOf("shared", StringComparison.OrdinalIgnoreCase) >= 0) return m;
                            any ??= m;
                        }
                    return any;
                }
            return null;
        }

        internal static bool Overlap(Collider a, Collider b)
        {
            if (!a.HasShape || !b.HasShape || !a.bounds.Intersects(b.bounds)) return false;
            if (a is BoxCollider ba && b is BoxCollider bb) return BoxCollider.Sat(ba, bb);
            if (b is SphereCollider) (a, b) = (b, a);
            if (a is SphereCollider s)
            {
                s.Shape(out Vector3 c, out float R);
                return (b.ClosestPoint(c) - c).sqrMagnitude <= R * R * 1.0001f + 1e-8f;
            }
            // Shape pairs other than box with box, or sphere with anything, count as overlapping
            // as soon as their bounding boxes meet. Unity's physics tests the actual shapes.
            return true;
        }

        // Local box [min,max] under matrix m: clamps lp into it, or onto the nearest face when asked for the surface.
        internal static Vector3 ClampBox(Matrix4x4 m, Vector3 lp, Vector3 min, Vector3 max, bool surface)
        {
            bool inside = true;
            for (int k = 0; k < 3; k++)
            {
                if (lp[k] < min[k]) { lp[k] = min[k]; inside = false; }
                else if (lp[k] > max[k]) { lp[k] = max[k]; inside = false; }
            }
            if (inside && surface)
            {
                int best = 0; float bd = float.MaxValue; bool hi = false;
                for (int k = 0; k < 3; k++)
                {
                    Vector3 ax = Vector3.zero; ax[k] = 1f;
                    float s = m.MultiplyVector(ax).magnitude;
                    float dl = (lp[k] - min[k]) * s, dh = (max[k] - lp[k]) * s;
                    if (dl < bd) { bd = dl; best = k; hi = false; }
                    if (dh < bd) { bd = dh; best = k; hi = true; }
                }
                lp[best] = hi ? max[best] : min[best];
            }
            return m.MultiplyPoint3x4(lp);
        }

        internal static bool Slab(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float tn, out int axis)
        {
            tn = float.NegativeInfinity; axis = -1;
            float tf = float.PositiveInfinity;
            for (int k = 0; k < 3; k++)
            {
                if (Math.Abs(d[k]) < 1e-12f) { if (o[k] < min[k] || o[k] > max[k]) return false; continue; }
                float t1 = (min[k] - o[k]) / d[k], t2 = (max[k] - o[k]) / d[k];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tn) { tn = t1; axis = k; }
                if (t2 < tf) tf = t2;
                if (tn > tf) return false;
            }
            return tf >= 0f;
        }

        internal static bool Better(ref RaycastHit hit, float t, float maxDist, Vector3 p, Vector3 n, int tri = -1)
        {
            if (t < 0f || t > maxDist || t >= hit.m_Distance) return false;
            hit.m_Distance = t; hit.m_Point = p; hit.m_Normal = n; hit.m_Triangle = tri;
            return true;
        }

        internal static RaycastHit NoHit() => new RaycastHit { m_Distance = float.MaxValue, m_Triangle = -1 };
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        public BoxCollider()
        {
            var m = FilterMesh();
            if (m != null) { var b = m.bounds; center = b.center; size = b.size; }
        }

        void Box(out Matrix4x4 m, out Vector3 min, out Vector3 max)
        {
            m = World;
            Vector3 e = new Vector3(Math.Abs(size.x), Math.Abs(size.y), Math.Abs(size.z)) * 0.5f;
            min = center - e; max = center + e;
        }

        internal Vector3[] Corners()
        {
            Box(out var m, out var lo, out var hi);
            var c = new Vector3[8];
            for (int i = 0; i < 8; i++)
                c[i] = m.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z));
            return c;
        }

        internal override Bounds bounds
        {
            get
            {
                var c = Corners();
                var b = new Bounds(c[0], Vector3.zero);
                foreach (var p in c) b.Encapsulate(p);
                return b;
            }
        }

        internal override Vector3 ClosestPoint(Vector3 p, bool surface)
        {
            Box(out var m, out var lo, out var hi);
            return ClampBox(m, m.inverse.MultiplyPoint3x4(p), lo, hi, surface);
        }

        internal override bool Sweep(Vector3 o, Vector3 d, float r, float maxDist, out RaycastHit hit)
        {
            hit = NoHit();
            Box(out var m, out var lo, out var hi);
            var inv = m.inverse;
            Vector3 lo_o = inv.MultiplyPoint3x4(o), ld = inv.MultiplyVector(d);
            if ((ClampBox(m, lo_o, lo, hi, false) - o).sqrMagnitude <= r * r) return false;
            bool any = false;
            for (int k = 0; k < (r > 0f ? 3 : 1); k++)
            {
                Vector3 grow = Vector3.zero;
                if (r > 0f) { Vector3 ax = Vector3.zero; ax[k] = 1f; grow[k] = r / Math.Max(m.MultiplyVector(ax).magnitude, 1e-12f); }
                if (!Slab(lo_o, ld, lo - grow, hi + grow, out float t, out int axis) || t < 0f) continue;
                Vector3 nl = Vector3.zero;
                if (axis >= 0) nl[axis] = ld[axis] > 0f ? -1f : 1f;
                any |= Better(ref hit, t, maxDist, o + d * t, inv.transpose.MultiplyVector(nl).normalized);
            }
            if (r > 0f)
            {
                var c = Corners();
                for (int i = 0; i < 8; i++)
                    for (int bit = 1; bit < 8; bit <<= 1)
                        if ((i & bit) == 0 && Physics.RayCapsule(o, d, c[i], c[i | bit], r, out float t))
                            any |= Better(ref hit, t, maxDist, o + d * t, Vector3.zero);
                if (any)
                {
                    Vector3 s = o + d * hit.m_Distance;
                    hit.m_Point = ClosestPoint(s, true);
                    hit.m_Normal = (s - hit.m_Point).normalized;
                }
            }
            return any;
        }

        // Separating-axis test of two boxes (exact for any affine transforms).
        internal static bool Sat(BoxCollider a, BoxCollider b)
        {
            Vector3[] ca = a.Corners(), cb = b.Corners();
            Vector3[] ea = { ca[1] - ca[0], ca[2] - ca[0], ca[4] - ca[0] }, eb = { cb[1] - cb[0], cb[2] - cb[0], cb[4] - cb[0] };
            var axes = new System.Collections.Generic.List<Vector3>();
            for (int i = 0; i < 3; i++)
            {
                axes.Add(Vector3.Cross(ea[(i + 1) % 3], ea[(i + 2) % 3]));
                axes.Add(Vector3.Cross(eb[(i + 1) % 3], eb[(i + 2) % 3]));
                for (int j = 0; j < 3; j++) axes.Add(Vector3.Cross(ea[i], eb[j]));
            }
            foreach (var ax0 in axes)
            {
                if (ax0.sqrMagnitude < 1e-12f) continue;
                Vector3 ax = ax0.normalized;
                float amin = float.MaxValue, amax = float.MinValue, bmin = float.MaxValue, bmax = float.MinValue;
                foreach (var p in ca) { float v = Vector3.Dot(p, ax); amin = Math.Min(amin, v); amax = Math.Max(amax, v); }
                foreach (var p in cb) { float v = Vector3.Dot(p, ax); bmin = Math.Min(bmin, v); bmax = Math.Max(bmax, v); }
                if (amax < bmin - 1e-5f || bmax < amin - 1e-5f) return false;
            }
            return true;
        }
    }

    public partial class SphereCollider : Collider
    {
        /// <summary>
        /// In Unity's SphereCollider, center and radius are public and settable. Here they are
        /// internal.
        /// </summary>
        internal Vector3 center { get; set; } = Vector3.zero;
        internal float radius { get; set; } = 0.5f;

        internal void Shape(out Vector3 c, out float R)
        {
            c = World.MultiplyPoint3x4(center);
            Vector3 s = transform.lossyScale;
            R = Math.Abs(radius) * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
        }

        internal override Bounds bounds { get { Shape(out var c, out float R); return new Bounds(c, Vector3.one * (2f * R)); } }

        internal override Vector3 ClosestPoint(Vector3 p, bool surface)
        {
            Shape(out var c, out float R);
            Vector3 v = p - c;
            if (!surface && v.sqrMagnitude <= R * R) return p;
            return c + (v.sqrMagnitude > 1e-12f ? v.normalized : Vector3.up) * R;
        }

        internal override bool Sweep(Vector3 o, Vector3 d, float r, float maxDist, out RaycastHit hit)
        {
            hit = NoHit();
            Shape(out var c, out float R);
            if (!Physics.RaySphere(o, d, c, R + r, out float t)) return false;
            Vector3 n = (o + d * t - c).normalized;
            return Better(ref hit, t, maxDist, c + n * R, n);
        }
    }

    public partial class CapsuleCollider : Collider
    {
        /// <summary>
        /// In Unity's CapsuleCollider, center, radius, height and direction are public and
        /// settable. Here they are internal.
        /// </summary>
        internal Vector3 center { get; set; } = Vector3.zero;
        internal float radius { get; set; } = 0.5f;
        internal float height { get; set; } = 2f;
        internal int direction { get; set; } = 1;

        void Shape(out Vector3 a, out Vector3 b, out float R)
        {
            var m = World;
            Vector3 c = m.MultiplyPoint3x4(center), s = transform.lossyScale, ax = Vector3.zero;
            int k = Math.Clamp(direction, 0, 2);
            ax[k] = 1f;
            Vector3 wa = m.MultiplyVector(ax);
            float along = wa.magnitude, rs = 0f;
            for (int i = 0; i < 3; i++) if (i != k) rs = Math.Max(rs, Math.Abs(s[i]));
            R = Math.Abs(radius) * rs;
            float half = Math.Max(Math.Abs(height) * along * 0.5f - R, 0f);
            wa = along > 1e-12f ? wa / along : Vector3.up;
            a = c - wa * half; b = c + wa * half;
        }

        internal override Bounds bounds
        {
            get
            {
                Shape(out var a, out var b, out float R);
                var bd = new Bounds(a, Vector3.one * (2f * R));
                bd.Encapsulate(new Bounds(b, Vector3.one * (2f * R)));
                return bd;
            }
        }

        internal override Vector3 ClosestPoint(Vector3 p, bool surface)
        {
            Shape(out var a, out var b, out float R);
            Vector3 q = Physics.ClosestOnSegment(p, a, b), v = p - q;
            if (!surface && v.sqrMagnitude <= R * R) return p;
            return q + (v.sqrMagnitude > 1e-12f ? v.normalized : Vector3.up) * R;
        }

        internal override bool Sweep(Vector3 o, Vector3 d, float r, float maxDist, out RaycastHit hit)
        {
            hit = NoHit();
            Shape(out var a, out var b, out float R);
            if (!Physics.RayCapsule(o, d, a, b, R + r, out float t)) return false;
            Vector3 s = o + d * t, q = Physics.ClosestOnSegment(s, a, b), n = (s - q).normalized;
            return Better(ref hit, t, maxDist, q + n * R, n);
        }
    }

    public partial class MeshCollider : Collider
    {
        Mesh m_Mesh;
        Vector3[] m_Verts;
        int[] m_Tris;
        Vector3[] m_WorldVerts;
        Matrix4x4 m_WorldFor;

        public MeshCollider() { sharedMesh = FilterMesh(); }

        // The collider keeps the geometry the mesh had when it was assigned (assign again to update).
        public Mesh sharedMesh
        {
            get => m_Mesh;
            set { m_Mesh = value; m_Verts = null; m_Tris = null; m_WorldVerts = null; Bake(); }
        }

        void Bake()
        {
            if (m_Mesh == null || (m_Tris != null && m_Tris.Length > 0)) return;
            m_Verts = m_Mesh.vertices ?? new Vector3[0];
            m_Tris = m_Mesh.triangles ?? new int[0];
            m_WorldVerts = null;
        }

        Vector3[] WorldVerts()
        {
            Bake();
            if (m_Mesh == null || m_Tris == null || m_Tris.Length == 0) return null;
            var m = World;
            if (m_WorldVerts == null || !m_WorldFor.Equals(m))
            {
                m_WorldFor = m;
                m_WorldVerts = new Vector3[m_Verts.Length];
                for (int i = 0; i < m_Verts.Length; i++) m_WorldVerts[i] = m.MultiplyPoint3x4(m_Verts[i]);
            }
            return m_WorldVerts;
        }

        internal override bool HasShape => WorldVerts() != null;

        internal override Bounds bounds
        {
            get
            {
                var w = WorldVerts();
                if (w == null || w.Length == 0) return base.bounds;
                var b = new Bounds(w[0], Vector3.zero);
                foreach (int i in m_Tris) if (i >= 0 && i < w.Length) b.Encapsulate(w[i]);
                return b;
            }
        }

        internal override Vector3 ClosestPoint(Vector3 p, bool surface)
        {
            var b = bounds;
            return ClampBox(Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one), p, b.min, b.max, surface);
        }

        static bool Inside(Vector3 p, Vector3 a, Vector3 b, Vector3 c, Vector3 n, float area)
        {
            const float eps = -1e-5f;
            return Vector3.Dot(Vector3.Cross(b - a, p - a), n) >= eps * area && Vector3.Dot(Vector3.Cross(c - b, p - b), n) >= eps * area
                && Vector3.Dot(Vector3.Cross(a - c, p - c), n) >= eps * area;
        }

        internal override bool Sweep(Vector3 o, Vector3 d, float r, float maxDist, out RaycastHit hit)
        {
            hit = NoHit();
            var w = WorldVerts();
            if (w == null) return false;
            var bd = bounds;
            Vector3 g = Vector3.one * r;
            if (!Slab(o, d, bd.min - g, bd.max + g, out float tb, out _) || tb > maxDist) return false;
            bool any = false;
            int[] tris = m_Tris;
            for (int i = 0; i + 2 < tris.Length; i += 3)
            {
                int ia = tris[i], ib = tris[i + 1], ic = tris[i + 2];
                if (ia < 0 || ib < 0 || ic < 0 || ia >= w.Length || ib >= w.Length || ic >= w.Length) continue;
                Vector3 a = w[ia], b = w[ib], c = w[ic], n = Vector3.Cross(b - a, c - a);
                float area = n.magnitude;
                if (area < 1e-12f) continue;
                n /= area;
                float d0 = Vector3.Dot(o - a, n), dn = Vector3.Dot(d, n);
                if (r > 0f && Math.Abs(d0) < r)
                {
                    Vector3 q = o - n * d0;
                    float dist = Inside(q, a, b, c, n, area) ? Math.Abs(d0) : Math.Min((o - Physics.ClosestOnSegment(o, a, b)).magnitude,
                        Math.Min((o - Physics.ClosestOnSegment(o, b, c)).magnitude, (o - Physics.ClosestOnSegment(o, c, a)).magnitude));
                    if (dist < r) return false;
                }
                if (dn >= 0f || d0 < 0f) continue;
                if (d0 >= r)
                {
                    float t = (d0 - r) / -dn;
                    Vector3 p = o + d * t - n * r;
                    if (Inside(p, a, b, c, n, area)) { any |= Better(ref hit, t, maxDist, p, n, i / 3); continue; }
                }
                if (r <= 0f) continue;
                for (int e = 0; e < 3; e++)
                {
                    Vector3 e0 = e == 0 ? a : e == 1 ? b : c, e1 = e == 0 ? b : e == 1 ? c : a;
                    if (!Physics.RayCapsule(o, d, e0, e1, r, out float t)) continue;
                    Vector3 s = o + d * t, p = Physics.ClosestOnSegment(s, e0, e1);
                    any |= Better(ref hit, t, maxDist, p, n, i / 3);
                }
            }
            return any;
        }
    }

    public partial class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public bool freezeRotation { get; set; }
        public bool detectCollisions { get; set; } = true;
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
    }
}
