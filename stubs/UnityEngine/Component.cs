// Stand-in for the Unity engine (UnityEngine): a plain replacement with only the members this project calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Component : Object
    {
        internal GameObject m_GameObject;

        public Component() { m_GameObject = GameObject.s_Pending; }

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_GameObject.GetComponent(type);
        public Component GetComponent(string type) => m_GameObject.GetComponent(type);

        public Renderer renderer => GetComponent<Renderer>();
        public Light light => GetComponent<Light>();
        public Camera camera => GetComponent<Camera>();
        public Rigidbody rigidbody => GetComponent<Rigidbody>();
        public Animation animation => GetComponent<Animation>();
    }

    public partial class Behaviour : Component
    {
        internal bool m_Enabled = true, m_Awoken, m_Running, m_Started;

        public bool enabled { get => m_Enabled; set { if (m_Enabled == value) return; m_Enabled = value; UpdateState(); } }

        // Fires Awake (first time active in hierarchy), then OnEnable/OnDisable on state changes. Scripts only.
        internal void UpdateState()
        {
            if (this is not MonoBehaviour || GameObject.s_HoldAwake > 0 || m_GameObject == null) return;
            bool act = !m_Destroyed && !m_GameObject.m_Destroyed && m_GameObject.activeInHierarchy;
            if (act && !m_Awoken) { m_Awoken = true; Messages.Call(this, "Awake"); act = !m_Destroyed && m_GameObject.activeInHierarchy; }
            bool run = act && m_Enabled;
            if (run && !m_Running) { m_Running = true; Messages.Call(this, "OnEnable"); }
            else if (!run && m_Running) { m_Running = false; Messages.Call(this, "OnDisable"); }
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal object m_Wait;
        internal int m_Frame;
        internal bool m_Done;

        // Runs the routine up to its next yield; false when it has finished.
        internal bool Step()
        {
            m_Frame = PlayerLoop.frameCount;
            bool more;
            try { more = m_Routine.MoveNext(); }
            catch (Exception e) { Messages.Report(e); more = false; }
            m_Wait = more ? m_Routine.Current : null;
            m_Done = !more;
            return more;
        }

        /// <summary>
        /// Any yielded value other than a WWW or a Coroutine resumes the routine on the next frame,
        /// so a wait object such as WaitForSeconds or WaitForFixedUpdate gives no timed delay here,
        /// unlike Unity, which keeps the routine suspended until that wait has run out.
        /// </summary>
        internal bool Ready => m_Frame < PlayerLoop.frameCount && m_Wait switch
        {
            WWW w => w.isDone,
            Coroutine c => c.m_Done,
            _ => true,
        };
    }

    public partial class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> s_All = new List<MonoBehaviour>();

        public MonoBehaviour() { s_All.Add(this); }

        public static void print(object message) => Debug.Log(message);

        public void Invoke(string methodName, float time)
        {
            PlayerLoop.s_Invokes.Add(new PlayerLoop.PendingInvoke { owner = this, method = methodName, due = Time.time + time, frame = PlayerLoop.frameCount });
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { m_Owner = this, m_Routine = routine };
            if (routine != null && c.Step()) PlayerLoop.s_Coroutines.Add(c);
            else c.m_Done = true;
            return c;
        }

        public Coroutine StartCoroutine(string methodName)
        {
            var m = Messages.Find(GetType(), methodName, 0);
            if (m == null) { Console.WriteLine("log: Coroutine '" + methodName + "' couldn't be started!"); return null; }
            Messages.Invoke(this, methodName, null, out var r);
            return StartCoroutine(r as IEnumerator);
        }
    }
}
