// Stand-in for the Unity engine (UnityEngine): a plain replacement with only the members this project calls.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        // Copies this renderer made through materials; they are not copied again.
        List<Material> m_Instances = new List<Material>();

        public bool enabled { get; set; } = true;
        public bool castShadows { get; set; } = true;

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set => m_Materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        public Material[] materials
        {
            get { for (int i = 0; i < m_Materials.Length; i++) Own(i); return (Material[])m_Materials.Clone(); }
            set => sharedMaterials = value;
        }

        // A per-renderer copy named "<name> (Instance)", made the first time a slot is reached this way.
        Material Own(int i)
        {
            var m = m_Materials[i];
            if (m == null || m_Instances.Contains(m)) return m;
            var c = new Material(m) { name = m.name + " (Instance)" };
            m_Instances.Add(c);
            return m_Materials[i] = c;
        }

        // World-space box around the mesh of this object's MeshFilter.
        public Bounds bounds
        {
            get
            {
                var t = transform;
                var mf = GetComponent<MeshFilter>();
                Mesh mesh = mf != null ? mf.sharedMesh : null;
                if (mesh == null) return new Bounds(t.position, Vector3.zero);
                Bounds mb = mesh.bounds, r = default;
                Vector3 lo = mb.min, hi = mb.max;
                for (int k = 0; k < 8; k++)
                {
                    var p = t.TransformPoint(new Vector3((k & 1) == 0 ? lo.x : hi.x, (k & 2) == 0 ? lo.y : hi.y, (k & 4) == 0 ? lo.z : hi.z));
                    if (k == 0) r = new Bounds(p, Vector3.zero); else r.Encapsulate(p);
                }
                return r;
            }
        }

        internal override void OnCloned() => m_Instances = new List<Material>();
    }

    public partial class MeshRenderer : Renderer { }

    public partial class MeshFilter : Component
    {
        Mesh m_Mesh;
        Mesh m_Instance;   // the copy made by the mesh getter

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }

        // The first read copies the shared mesh ("<name> Instance"), or makes an empty one, and keeps using it;
        // a mesh assigned here is taken as that copy.
        public Mesh mesh
        {
            get
            {
                if (m_Mesh != null && ReferenceEquals(m_Mesh, m_Instance)) return m_Mesh;
                Mesh c;
                if (m_Mesh != null) { c = (Mesh)Instantiate(m_Mesh); c.name = m_Mesh.name + " Instance"; }
                else c = new Mesh();
                return m_Mesh = m_Instance = c;
            }
            set => m_Mesh = m_Instance = value;
        }

        internal override void OnCloned() => m_Instance = null;
    }
}
