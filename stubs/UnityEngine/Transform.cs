// Stand-in for the Unity engine (UnityEngine): a plain replacement with only the members this project calls.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        Vector3 m_LocalPosition = Vector3.zero;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;

        internal void SetLocal(Vector3 p, Quaternion r, Vector3 s) { m_LocalPosition = p; m_LocalRotation = r; m_LocalScale = s; }

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value; }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }

        public Vector3 position
        {
            get => m_Parent != null ? m_Parent.TransformPoint(m_LocalPosition) : m_LocalPosition;
            set => m_LocalPosition = m_Parent != null ? m_Parent.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation;
            set => m_LocalRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value.x, value.y, value.z); }

        /// <summary>
        /// Multiplies the scales down the chain component by component and ignores rotation. Unity
        /// derives lossyScale from the world matrix, so the two differ when a rotated child sits
        /// under a parent with non-uniform scale.
        /// </summary>
        public Vector3 lossyScale => m_Parent != null ? Vector3.Scale(m_Parent.lossyScale, m_LocalScale) : m_LocalScale;

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        // Like the engine's `parent =`: the world position, rotation and scale are kept.
        public Transform parent
        {
            get => m_Parent;
            set
            {
                if (value == m_Parent) return;
                Vector3 p = position, s = lossyScale;
                Quaternion r = rotation;
                SetParentRaw(value);
                position = p;
                rotation = r;
                if (value != null)
                {
                    Vector3 ps = value.lossyScale;
                    m_LocalScale = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z));
                }
                else m_LocalScale = s;
                m_GameObject.RefreshTree();
            }
        }

        static float Div(float a, float b) => b == 0f ? a : a / b;

        internal void SetParentRaw(Transform p)
        {
            m_Parent?.m_Children.Remove(this);
            m_Parent = p;
            p?.m_Children.Add(this);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
            return m_Parent != null ? m_Parent.TransformPoint(v) : v;
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = m_Parent != null ? m_Parent.InverseTransformPoint(p) : p;
            v = Quaternion.Inverse(m_LocalRotation) * (v - m_LocalPosition);
            return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;

        public void Translate(Vector3 t) => Translate(t, Space.Self);
        public void Translate(Vector3 t, Space relativeTo) => position = position + (relativeTo == Space.World ? t : TransformDirection(t));

        public void LookAt(Transform target)
        {
            Vector3 d = target.position - position;
            if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, Vector3.up);
        }

        public int childCount => m_Children.Count;

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                Transform found = null;
                foreach (var c in t.m_Children) if (c.m_GameObject.m_Name == part) { found = c; break; }
                if (found == null) return null;
                t = found;
            }
            return t;
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.m_Parent) if (t == parent) return true;
            return false;
        }

        // Walks the children by index, as the engine does, so a child leaving mid-loop shifts the rest.
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < m_Children.Count; i++) yield return m_Children[i];
        }
    }
}
