// Stand-in for the Unity engine (UnityEngine): a plain replacement with only the members this project calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class GameObject : Object
    {
        internal static readonly List<GameObject> s_All = new List<GameObject>();
        internal static int s_HoldAwake;      // >0 while Instantiate builds a copy: no Awake/OnEnable yet
        internal static bool s_AssetMode;     // asset-bundle contents stay out of s_All (not scene objects)
        internal static GameObject s_Pending; // the owner of the component being constructed
        internal readonly List<Component> m_Components = new List<Component>();
        internal bool m_Active = true;
        Transform m_Transform;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            m_Name = name;
            if (!s_AssetMode) s_All.Add(this);
            m_Transform = (Transform)AddComponent(typeof(Transform));
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is stored here, and null becomes "Untagged"; Unity rejects a tag that is not
        /// defined in the Tag Manager with an error.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = value ?? "Untagged"; }
        /// <summary>
        /// Any int is kept here; Unity accepts only layers 0 to 31.
        /// </summary>
        public int layer { get; set; }

        public bool active { get => m_Active; set { if (m_Active == value) return; m_Active = value; RefreshTree(); } }
        internal bool activeInHierarchy
        {
            get { for (var t = m_Transform; t != null; t = t.m_Parent) if (!t.m_GameObject.m_Active) return false; return true; }
        }

        public void SetActiveRecursively(bool state)
        {
            SetActiveRaw(this, state);
            RefreshTree();
        }
        static void SetActiveRaw(GameObject g, bool state)
        {
            g.m_Active = state;
            foreach (var c in g.m_Transform.m_Children.ToArray()) SetActiveRaw(c.m_GameObject, state);
        }

        // Brings every script in this subtree in line with its active/enabled state (Awake, OnEnable, OnDisable).
        internal void RefreshTree()
        {
            if (m_Destroyed) return;
            foreach (var c in m_Components.ToArray()) if (c is Behaviour b) b.UpdateState();
            foreach (var t in m_Transform.m_Children.ToArray()) t.m_GameObject.RefreshTree();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(string className)
        {
            var t = FindType(className);
            if (t == null) { Console.WriteLine("log: AddComponent: no script class named " + className); return null; }
            return AddComponent(t);
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform) && m_Transform != null) return m_Transform;
            var prev = s_Pending;
            s_Pending = this;
            Component c;
            try { c = (Component)Activator.CreateInstance(componentType, true); }
            finally { s_Pending = prev; }
            c.m_GameObject = this;
            m_Components.Add(c);
            if (c is Behaviour b) b.UpdateState();
            return c;
        }

        static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();
        internal static Type FindType(string name)
        {
            if (s_Types.TryGetValue(name, out var t)) return t;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types; }
                foreach (var x in types)
                    if (x != null && x.Name == name && typeof(Component).IsAssignableFrom(x)) { t = x; break; }
                if (t != null) break;
            }
            if (t != null) s_Types[name] = t;
            return t;
        }

        public T GetComponent<T>()
        {
            foreach (var c in m_Components) if (c is T t && !c.m_Destroyed) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in m_Components) if (type.IsInstanceOfType(c) && !c.m_Destroyed) return c;
            return null;
        }
        internal Component GetComponent(string type)
        {
            foreach (var c in m_Components) if (c.GetType().Name == type && !c.m_Destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var r = new List<T>();
            foreach (var c in m_Components) if (c is T t && !c.m_Destroyed) r.Add(t);
            return r.ToArray();
        }
        public T[] GetComponentsInChildren<T>()
        {
            var r = new List<T>();
            CollectInChildren(this, r);
            return r.ToArray();
        }
        static void CollectInChildren<T>(GameObject g, List<T> r)
        {
            if (!g.activeInHierarchy) return;
            foreach (var c in g.m_Components) if (c is T t && !c.m_Destroyed) r.Add(t);
            foreach (var ch in g.m_Transform.m_Children) CollectInChildren(ch.m_GameObject, r);
        }

        public Renderer renderer => GetComponent<Renderer>();
        public Light light => GetComponent<Light>();
        public Camera camera => GetComponent<Camera>();

        public void SendMessage(string methodName) => Send(methodName, null, SendMessageOptions.RequireReceiver, false);
        public void SendMessage(string methodName, SendMessageOptions options) => Send(methodName, null, options, false);
        public void BroadcastMessage(string methodName, SendMessageOptions options) => Send(methodName, null, options, true);

        internal void Send(string methodName, object arg, SendMessageOptions options, bool broadcast)
        {
            bool found = Deliver(this, methodName, arg, broadcast);
            if (!found && options == SendMessageOptions.RequireReceiver)
                Console.WriteLine("log: SendMessage " + methodName + " has no receiver!");
        }
        static bool Deliver(GameObject g, string methodName, object arg, bool broadcast)
        {
            if (g.m_Destroyed || !g.activeInHierarchy) return false;
            bool found = false;
            foreach (var c in g.m_Components.ToArray())
                if (c is MonoBehaviour && !c.m_Destroyed && Messages.Call(c, methodName, arg)) found = true;
            if (broadcast)
                foreach (var t in g.m_Transform.m_Children.ToArray()) found |= Deliver(t.m_GameObject, methodName, arg, true);
            return found;
        }

        internal static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var g = new GameObject(src.m_Name) { m_Active = src.m_Active, m_Tag = src.m_Tag, layer = src.layer };
            map[src] = g;
            map[src.m_Transform] = g.m_Transform;
            var st = src.m_Transform;
            g.m_Transform.SetLocal(st.localPosition, st.localRotation, st.localScale);
            if (parent != null) g.m_Transform.SetParentRaw(parent);
            foreach (var c in src.m_Components)
                if (c is not Transform && !c.m_Destroyed) map[c] = g.AddComponent(c.GetType());
            foreach (var ch in src.m_Transform.m_Children) CloneTree(ch.m_GameObject, g.m_Transform, map);
            return g;
        }

        // Destroys this object, its components and its children now.
        internal void DestroyTree(bool detach)
        {
            if (m_Destroyed) return;
            if (detach) m_Transform.SetParentRaw(null);
            foreach (var t in m_Transform.m_Children.ToArray()) t.m_GameObject.DestroyTree(false);
            foreach (var c in m_Components.ToArray())
                if (c is Behaviour b && !c.m_Destroyed) { b.m_Enabled = false; b.UpdateState(); }
            foreach (var c in m_Components.ToArray()) if (!c.m_Destroyed) Kill(c);
            s_All.Remove(this);
            Kill(this);
        }
    }
}
