// Stand-in for the Unity engine (UnityEngine): a plain replacement with only the members this project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        public static int frameCount;
        public static bool quitRequested;

        internal struct PendingInvoke { public MonoBehaviour owner; public string method; public float due; public int frame; }
        internal static readonly List<PendingInvoke> s_Invokes = new List<PendingInvoke>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();

        static bool Running(MonoBehaviour b) => b.m_Running && !b.m_Destroyed;

        public static void Frame()
        {
            frameCount++;
            Time.Advance();
            Input.BeginFrame();

            var all = MonoBehaviour.s_All.ToArray();
            foreach (var b in all)
                if (!b.m_Started && Running(b))
                {
                    b.m_Started = true;
                    if (Messages.Invoke(b, "Start", null, out var r) && r is IEnumerator e) b.StartCoroutine(e);
                }
            foreach (var b in all)
                if (b.m_Started && Running(b)) Messages.Call(b, "Update");

            foreach (var inv in s_Invokes.ToArray())
            {
                if (inv.frame >= frameCount || Time.time < inv.due) continue;
                s_Invokes.Remove(inv);
                if (inv.owner.m_Destroyed) continue;
                if (!Messages.Call(inv.owner, inv.method))
                    Console.WriteLine("log: Trying to Invoke method: " + inv.owner.GetType().Name + "." + inv.method + " couldn't be called.");
            }
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.m_Owner.m_Destroyed || !c.m_Owner.m_GameObject.activeInHierarchy) { s_Coroutines.Remove(c); c.m_Done = true; continue; }
                if (c.Ready && !c.Step()) s_Coroutines.Remove(c);
            }

            // In this stub, collision messages come after Update and coroutines, and FixedUpdate
            // is never called. In Unity, the physics step and its collision messages run before
            // Update.
            Physics.Step();

            all = MonoBehaviour.s_All.ToArray();
            foreach (var b in all)
                if (b.m_Started && Running(b)) Messages.Call(b, "LateUpdate");

            foreach (var cam in Camera.s_All.ToArray())
            {
                if (cam.m_Destroyed || !cam.enabled || !cam.gameObject.activeInHierarchy) continue;
                foreach (var c in cam.gameObject.m_Components.ToArray())
                    if (c is MonoBehaviour b && Running(b)) Messages.Call(b, "OnPostRender");
            }

            var gui = new List<MonoBehaviour>();
            foreach (var b in MonoBehaviour.s_All)
                if (b.m_Started && Running(b) && Messages.Has(b.GetType(), "OnGUI")) gui.Add(b);
            GUIPasses.Run(gui);

            Input.EndFrame();
            Object.FlushDestroyed();
        }

        // Application.Quit: OnApplicationQuit on every script, unless a handler calls CancelQuit.
        static bool s_Quitting, s_Cancel;
        internal static void Quit()
        {
            if (s_Quitting) return;
            s_Quitting = true;
            s_Cancel = false;
            try
            {
                foreach (var b in MonoBehaviour.s_All.ToArray())
                    if (!b.m_Destroyed && b.m_Awoken && b.m_GameObject.activeInHierarchy) Messages.Call(b, "OnApplicationQuit");
            }
            finally { s_Quitting = false; }
            if (!s_Cancel) { quitRequested = true; PlayerPrefs.Save(); }
        }
        internal static void CancelQuit() { if (s_Quitting) s_Cancel = true; }
    }

    // Finds the engine messages (and SendMessage/Invoke targets) by name, any accessibility, on the class or a base.
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo[]> s_Cache = new Dictionary<(Type, string), MethodInfo[]>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static MethodInfo[] All(Type t, string name)
        {
            if (s_Cache.TryGetValue((t, name), out var r)) return r;
            var list = new List<MethodInfo>();
            for (var x = t; x != null && x != typeof(MonoBehaviour) && x != typeof(object); x = x.BaseType)
                foreach (var m in x.GetMethods(Flags))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition) list.Add(m);
            return s_Cache[(t, name)] = list.ToArray();
        }

        internal static MethodInfo Find(Type t, string name, int argc)
        {
            foreach (var m in All(t, name)) if (m.GetParameters().Length == argc) return m;
            return null;
        }

        internal static bool Has(Type t, string method) => All(t, method).Length > 0;

        internal static bool Call(object target, string method, object arg = null) => Invoke(target, method, arg, out _);

        // With an argument the 1-parameter form is preferred; otherwise the 0-parameter one.
        internal static bool Invoke(object target, string method, object arg, out object result)
        {
            result = null;
            var t = target.GetType();
            MethodInfo m = arg != null ? Find(t, method, 1) ?? Find(t, method, 0) : Find(t, method, 0) ?? Find(t, method, 1);
            if (m == null) return false;
            var ps = m.GetParameters();
            object[] args = ps.Length == 0 ? null : new[] { arg != null && ps[0].ParameterType.IsInstanceOfType(arg) ? arg : Default(ps[0].ParameterType, arg) };
            try { result = m.Invoke(target, args); }
            catch (TargetInvocationException e) { Report(e.InnerException ?? e); }
            return true;
        }

        static object Default(Type t, object arg)
        {
            if (arg != null) try { return Convert.ChangeType(arg, t); } catch { }
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }

        // A script's exception is printed and the frame goes on, as in the engine.
        internal static void Report(Exception e)
        {
            Console.WriteLine("log: " + e.GetType().Name + ": " + e.Message);
            Console.Error.WriteLine(e);
        }
    }
}
