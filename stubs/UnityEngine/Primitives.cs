// Stand-in for the Unity engine (UnityEngine): a plain replacement with only the members this project calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // Primitives share one mesh per type, as the built-in meshes are; triangles wind so that
    // Cross(b - a, c - a) points outward.
    public partial class GameObject
    {
        static readonly Dictionary<PrimitiveType, Mesh> s_PrimitiveMeshes = new Dictionary<PrimitiveType, Mesh>();
        static Material s_DefaultMaterial;

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            if (!s_PrimitiveMeshes.TryGetValue(type, out var mesh) || mesh == null) s_PrimitiveMeshes[type] = mesh = Prim.Build(type);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>().radius = 0.5f; break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                    var cc = go.AddComponent<CapsuleCollider>(); cc.radius = 0.5f; cc.height = 2f; break;
                case PrimitiveType.Cube:
                    var bc = go.AddComponent<BoxCollider>(); bc.center = Vector3.zero; bc.size = Vector3.one; break;
                default: go.AddComponent<MeshCollider>().sharedMesh = mesh; break;
            }
            if (s_DefaultMaterial == null) s_DefaultMaterial = new Material(Shader.Find("Diffuse")) { name = "Default-Diffuse" };
            go.AddComponent<MeshRenderer>().sharedMaterial = s_DefaultMaterial;
            return go;
        }
    }

    static class Prim
    {
        static readonly List<Vector3> V = new List<Vector3>(), N = new List<Vector3>();
        static readonly List<Vector2> U = new List<Vector2>();
        static readonly List<Vector4> T = new List<Vector4>();
        static readonly List<int> I = new List<int>();

        static int Add(Vector3 v, Vector3 n, Vector2 uv, Vector3 t)
        {
            V.Add(v); N.Add(n); U.Add(uv); T.Add(new Vector4(t.x, t.y, t.z, -1f));
            return V.Count - 1;
        }

        internal static Mesh Build(PrimitiveType type)
        {
            V.Clear(); N.Clear(); U.Clear(); T.Clear(); I.Clear();
            var rings = new List<(double th, float y)>();
            switch (type)
            {
                case PrimitiveType.Sphere:
                    for (int i = 0; i <= 16; i++) rings.Add((Math.PI * i / 16, 0f));
                    Revolve(rings, 24, -0.5f, 0.5f);
                    break;
                case PrimitiveType.Capsule:
                    for (int i = 0; i <= 8; i++) rings.Add((Math.PI / 2 * i / 8, 0.5f));
                    for (int i = 0; i <= 8; i++) rings.Add((Math.PI / 2 * (1 + i / 8.0), -0.5f));
                    Revolve(rings, 24, -1f, 1f);
                    break;
                case PrimitiveType.Cylinder: Cylinder(20); break;
                case PrimitiveType.Cube: Cube(); break;
                // Any type other than the four handled above gets the 10x10 plane mesh. Unity
                // builds a separate 1x1 quad for PrimitiveType.Quad.
                default: Plane(); break;
            }
            var m = new Mesh();
            m.Set(type.ToString(), V.ToArray(), N.ToArray(), U.ToArray(), T.ToArray(), I.ToArray());
            return m;
        }

        static void Quad(int a, int b, int c, int d) { I.Add(a); I.Add(b); I.Add(c); I.Add(b); I.Add(d); I.Add(c); }

        // Rings from top (theta 0) to bottom (theta pi), radius 0.5, each lifted by its y offset.
        static void Revolve(List<(double th, float y)> rings, int seg, float ymin, float ymax)
        {
            int first = V.Count;
            foreach (var (th, yo) in rings)
                for (int j = 0; j <= seg; j++)
                {
                    double ph = 2 * Math.PI * j / seg;
                    var n = new Vector3((float)(Math.Sin(th) * Math.Cos(ph)), (float)Math.Cos(th), (float)(Math.Sin(th) * Math.Sin(ph)));
                    var p = n * 0.5f + new Vector3(0f, yo, 0f);
                    Add(p, n, new Vector2((float)j / seg, (p.y - ymin) / (ymax - ymin)), new Vector3(-(float)Math.Sin(ph), 0f, (float)Math.Cos(ph)));
                }
            for (int i = 0; i + 1 < rings.Count; i++)
            {
                bool top = Math.Sin(rings[i].th) < 1e-6, bottom = Math.Sin(rings[i + 1].th) < 1e-6;
                for (int j = 0; j < seg; j++)
                {
                    int a = first + i * (seg + 1) + j, b = a + 1, c = a + seg + 1, d = c + 1;
                    if (!top) { I.Add(a); I.Add(b); I.Add(c); }
                    if (!bottom) { I.Add(b); I.Add(d); I.Add(c); }
                }
            }
        }

        // Height 2 (y -1..1), radius 0.5: a side band and two capped ends.
        static void Cylinder(int seg)
        {
            for (int j = 0; j <= seg; j++)
            {
                double ph = 2 * Math.PI * j / seg;
                float cx = (float)Math.Cos(ph), sz = (float)Math.Sin(ph);
                var n = new Vector3(cx, 0f, sz); var t = new Vector3(-sz, 0f, cx);
                Add(new Vector3(cx * 0.5f, 1f, sz * 0.5f), n, new Vector2((float)j / seg, 1f), t);
                Add(new Vector3(cx * 0.5f, -1f, sz * 0.5f), n, new Vector2((float)j / seg, 0f), t);
                if (j < seg) Quad(2 * j, 2 * j + 2, 2 * j + 1, 2 * j + 3);
            }
            foreach (float y in new[] { 1f, -1f })
            {
                var n = new Vector3(0f, y, 0f);
                int c = Add(n, n, new Vector2(0.5f, 0.5f), Vector3.right), r = V.Count;
                for (int j = 0; j < seg; j++)
                {
                    double ph = 2 * Math.PI * j / seg;
                    float cx = (float)Math.Cos(ph), sz = (float)Math.Sin(ph);
                    Add(new Vector3(cx * 0.5f, y, sz * 0.5f), n, new Vector2(0.5f + cx * 0.5f, 0.5f + sz * 0.5f), Vector3.right);
                }
                for (int j = 0; j < seg; j++)
                {
                    int p = r + j, q = r + (j + 1) % seg;
                    I.Add(c); I.Add(y > 0 ? q : p); I.Add(y > 0 ? p : q);
                }
            }
        }

        // 1x1x1, 4 vertices per face (24), 2 triangles per face (12).
        static void Cube()
        {
            Vector3 X = Vector3.right, Y = Vector3.up, Z = Vector3.forward;
            var faces = new[] { (X, Y, Z), (-X, Z, Y), (Y, Z, X), (-Y, X, Z), (Z, X, Y), (-Z, Y, X) };
            foreach (var (n, u, v) in faces)
            {
                int b = V.Count;
                for (int k = 0; k < 4; k++)
                {
                    float s = k == 1 || k == 2 ? 1f : -1f, t = k >= 2 ? 1f : -1f;
                    Add(n * 0.5f + u * (s * 0.5f) + v * (t * 0.5f), n, new Vector2((s + 1f) / 2f, (t + 1f) / 2f), u);
                }
                I.Add(b); I.Add(b + 1); I.Add(b + 2); I.Add(b); I.Add(b + 2); I.Add(b + 3);
            }
        }

        // 10x10 on XZ, facing up, 11x11 vertices.
        static void Plane()
        {
            for (int j = 0; j <= 10; j++)
                for (int i = 0; i <= 10; i++)
                    Add(new Vector3(i - 5f, 0f, j - 5f), Vector3.up, new Vector2(i / 10f, j / 10f), Vector3.right);
            for (int j = 0; j < 10; j++)
                for (int i = 0; i < 10; i++)
                {
                    int a = j * 11 + i;
                    Quad(a, a + 11, a + 1, a + 12);
                }
        }
    }
}
