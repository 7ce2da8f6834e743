// Stand-in for the Unity engine (UnityEngine): a plain replacement with only the members this project calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed partial class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        Vector2[] m_UV = new Vector2[0];
        List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        Bounds m_Bounds;

        public Mesh() { }

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set
            {
                var v = value == null ? new Vector3[0] : (Vector3[])value.Clone();
                if (v.Length != m_Vertices.Length)
                {
                    // The vertex buffer is resized: the other channels follow.
                    if (m_Normals.Length > 0) Array.Resize(ref m_Normals, v.Length);
                    if (m_Tangents.Length > 0) Array.Resize(ref m_Tangents, v.Length);
                    if (m_UV.Length > 0) Array.Resize(ref m_UV, v.Length);
                }
                m_Vertices = v;
            }
        }

        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => Channel(ref m_Normals, value, "normals"); }
        public Vector4[] tangents { get => (Vector4[])m_Tangents.Clone(); set => Channel(ref m_Tangents, value, "tangents"); }
        public Vector2[] uv { get => (Vector2[])m_UV.Clone(); set => Channel(ref m_UV, value, "uv"); }

        void Channel<T>(ref T[] field, T[] value, string what)
        {
            if (value != null && value.Length != 0 && value.Length != m_Vertices.Length)
            {
                // The stub reports this through Debug.Log, whereas Unity logs this out-of-bounds
                // message as an error.
                Debug.Log("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return;
            }
            field = value == null ? new T[0] : (T[])value.Clone();
        }

        public int subMeshCount
        {
            get => m_SubMeshes.Count;
            set
            {
                value = Math.Max(0, value);
                while (m_SubMeshes.Count > value) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1);
                while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]);
            }
        }

        // All submeshes one after another; setting makes a single submesh.
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (var s in m_SubMeshes) all.AddRange(s);
                return all.ToArray();
            }
            set
            {
                if (!CheckTriangles(value)) return;
                m_SubMeshes.Clear();
                m_SubMeshes.Add(value == null ? new int[0] : (int[])value.Clone());
                RecalculateBounds();
            }
        }

        public int[] GetTriangles(int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count)
            {
                Debug.Log("Failed getting triangles. Submesh index is out of bounds.");
                return new int[0];
            }
            return (int[])m_SubMeshes[submesh].Clone();
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count)
            {
                Debug.Log("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            if (!CheckTriangles(triangles)) return;
            m_SubMeshes[submesh] = triangles == null ? new int[0] : (int[])triangles.Clone();
            RecalculateBounds();
        }

        bool CheckTriangles(int[] t)
        {
            if (t == null) return true;
            if (t.Length % 3 != 0)
            {
                Debug.Log("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return false;
            }
            foreach (int i in t)
                if (i < 0 || i >= m_Vertices.Length)
                {
                    Debug.Log("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return false;
                }
            return true;
        }

        /// <summary>
        /// The property is read-only in this stub, while Unity's Mesh.bounds can also be set.
        /// </summary>
        public Bounds bounds => m_Bounds;

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector4[0];
            m_UV = new Vector2[0];
            m_SubMeshes = new List<int[]> { new int[0] };
            m_Bounds = default;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = default; return; }
            Vector3 lo = m_Vertices[0], hi = m_Vertices[0];
            foreach (var v in m_Vertices) { lo = Vector3.Min(lo, v); hi = Vector3.Max(hi, v); }
            m_Bounds = new Bounds((lo + hi) * 0.5f, hi - lo);
        }

        // Used by the primitives: sets every channel at once.
        internal void Set(string name, Vector3[] v, Vector3[] n, Vector2[] uv, Vector4[] t, int[] tris)
        {
            this.name = name;
            m_Vertices = v; m_Normals = n; m_UV = uv; m_Tangents = t;
            m_SubMeshes = new List<int[]> { tris };
            RecalculateBounds();
        }
    }
}
