// Stand-in for the Unity engine (UnityEngine): a plain replacement with only the members this project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        static int s_NextID;
        internal static readonly List<Object> s_Live = new List<Object>();
        internal static readonly List<Object> s_ToDestroy = new List<Object>();
        int m_InstanceID;
        internal string m_Name = "";
        internal bool m_Destroyed;

        public Object() { Register(); }

        void Register() { m_InstanceID = ++s_NextID; m_Destroyed = false; s_Live.Add(this); }

        public string name
        {
            get => this is Component c && c.m_GameObject is not null ? c.m_GameObject.m_Name : m_Name;
            set { if (this is Component c && c.m_GameObject is not null) c.m_GameObject.m_Name = value; else m_Name = value; }
        }

        public int GetInstanceID() => m_InstanceID;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        static bool IsNull(Object o) => o is null || o.m_Destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        internal virtual void OnDestroyNow() { }
        // Called on every fresh copy made by Instantiate (components, and cloned assets).
        internal virtual void OnCloned() { }

        public static void Destroy(Object obj)
        {
            // There is no overload that takes a delay. Unity's Destroy(obj, t) can wait t seconds,
            // but here a queued object always goes at the next FlushDestroyed.
            if (!IsNull(obj) && !s_ToDestroy.Contains(obj)) s_ToDestroy.Add(obj);
        }

        // End of frame: really destroys what Destroy() collected.
        internal static void FlushDestroyed()
        {
            for (int guard = 0; s_ToDestroy.Count > 0 && guard < 100; guard++)
            {
                var list = s_ToDestroy.ToArray();
                s_ToDestroy.Clear();
                foreach (var o in list) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object o)
        {
            if (IsNull(o)) return;
            if (o is GameObject go) { go.DestroyTree(true); return; }
            // The stub only writes this to the console, whereas Unity reports it as an error in
            // its log.
            if (o is Transform) { Console.WriteLine("log: Can't destroy Transform component of '" + o.name + "'."); return; }
            if (o is Component c)
            {
                if (c is Behaviour b) { b.m_Enabled = false; b.UpdateState(); }
                c.m_GameObject?.m_Components.Remove(c);
            }
            Kill(o);
        }

        internal static void Kill(Object o)
        {
            o.m_Destroyed = true;
            s_Live.Remove(o);
            if (o is MonoBehaviour mb) MonoBehaviour.s_All.Remove(mb);
            o.OnDestroyNow();
        }

        public static Object Instantiate(Object original) => Clone(original, false, default, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, true, position, rotation);

        static Object Clone(Object o, bool place, Vector3 pos, Quaternion rot)
        {
            if (IsNull(o)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (o is GameObject || o is Component)
            {
                GameObject src = o as GameObject ?? ((Component)o).gameObject, root;
                GameObject.s_HoldAwake++;
                try
                {
                    root = GameObject.CloneTree(src, null, map);
                    foreach (var kv in new List<KeyValuePair<object, object>>(map))
                        if (kv.Key is Component sc && sc is not Transform) CopyComponent(sc, (Component)kv.Value, map);
                    root.name = src.name + "(Clone)";
                    root.transform.localPosition = place ? pos : src.transform.position;
                    root.transform.localRotation = place ? rot : src.transform.rotation;
                    foreach (var v in new List<object>(map.Values)) if (v is Component nc) nc.OnCloned();
                }
                finally { GameObject.s_HoldAwake--; }
                root.RefreshTree();
                return o is GameObject ? root : (Object)map[o];
            }
            var copy = (Object)o.MemberwiseClone();
            copy.Register();
            map[o] = copy;
            CopyFields(o, copy, o.GetType(), typeof(Object), map);
            copy.m_Name = o.m_Name + "(Clone)";
            copy.OnCloned();
            return copy;
        }

        static void CopyComponent(Component src, Component dst, Dictionary<object, object> map)
        {
            if (src is Behaviour sb) ((Behaviour)dst).m_Enabled = sb.m_Enabled;
            Type stop = src is MonoBehaviour ? typeof(MonoBehaviour) : src is Behaviour ? typeof(Behaviour) : typeof(Component);
            CopyFields(src, dst, src.GetType(), stop, map);
        }

        const BindingFlags Inst = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // Copies every instance field declared between `t` (inclusive) and `stop` (exclusive).
        static void CopyFields(object src, object dst, Type t, Type stop, Dictionary<object, object> map)
        {
            for (; t != null && t != stop && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Inst))
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        // Engine objects inside the cloned hierarchy are remapped, others kept; arrays, lists,
        // dictionaries and the project's plain classes are copied.
        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (v is Object uo) return map.TryGetValue(uo, out var r) ? r : uo;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Type || v is Delegate || v is MemberInfo) return v;
            string ns = t.Namespace ?? "";
            if (t.IsValueType)
            {
                if (ns.StartsWith("System") || ns == "UnityEngine") return v;
                object box = v;  // already a boxed copy
                CopyFields(v, box, t, typeof(ValueType), map);
                return box;
            }
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                var ca = (Array)a.Clone();
                map[v] = ca;
                Type et = t.GetElementType();
                if (a.Rank == 1 && !et.IsPrimitive && !et.IsEnum && et != typeof(string))
                    for (int i = 0; i < a.Length; i++) ca.SetValue(CopyValue(a.GetValue(i), map), i);
                return ca;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var cl = (IList)Activator.CreateInstance(t);
                map[v] = cl;
                foreach (var e in (IList)v) cl.Add(CopyValue(e, map));
                return cl;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var cd = (IDictionary)Activator.CreateInstance(t);
                map[v] = cd;
                foreach (DictionaryEntry e in (IDictionary)v) cd[CopyValue(e.Key, map)] = CopyValue(e.Value, map);
                return cd;
            }
            if (ns.StartsWith("System") || ns.StartsWith("Microsoft") || ns == "UnityEngine" || t.IsCOMObject) return v;
            var c = s_MemberwiseClone.Invoke(v, null);
            map[v] = c;
            CopyFields(v, c, t, typeof(object), map);
            return c;
        }

        static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
    }
}
