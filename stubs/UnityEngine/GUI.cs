// Stand-in for the Unity engine (UnityEngine): a plain replacement with only the members this project calls.
//
// IMGUI model. Each frame GUIPasses.Run calls every OnGUI with a Layout event, then with the frame's input event
// (if any), then with Repaint. GUI/GUILayout record what is drawn (windows and numbered controls, see ScenePrinter).
// GUI.Window calls its function at once, with the window's origin as the coordinate origin, so
// Event.current.mousePosition is window-relative; GUILayout.BeginArea and BeginScrollView shift it likewise.
// GUI.matrix is honoured for its scale and translation. Controls answer the real (scripted) mouse: a button is
// clicked by MouseDown then MouseUp over it; a window lying on top (z order of the last frame) hides controls under it.
// The scripted user's click/field/slide commands are delivered through GUI.s_Click / s_Field / s_Slide.
// GUILayout: two phases as in the engine: the Layout pass measures (text ~7 px a char, lines 20 px, spacing 4 px)
// and arranges each area (window client, BeginArea, whole screen); later passes of the frame replay those rects.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal class GUIRecord
    {
        public string kind, text = "", image, tooltip = "", style = "", value, container;
        public int ordinal, fieldOrdinal = -1, controlId, item = -1;
        public Rect screen;
        public List<GUIRecord> items;
        public bool hidden;
        public bool clickable => kind == "Button" || kind == "RepeatButton" || kind == "Toggle" || kind == "Toolbar"
            || kind == "SelectionGrid" || kind == "TextField" || kind == "TextArea" || kind == "PasswordField";
        public bool isText => kind == "TextField" || kind == "TextArea" || kind == "PasswordField";
        public bool isSlider => kind.EndsWith("Slider") || kind.EndsWith("Scrollbar");
    }

    internal class GUIGroupRecord
    {
        public string header, container;
        public int windowId = int.MinValue;
        public Rect screen;
        public readonly List<GUIRecord> controls = new List<GUIRecord>();
    }

    internal class ScriptedClick
    {
        public string spec; public string container; public int ordinal = -1, item = -1; public bool delivered;
    }

    internal class ScriptedValue
    {
        public string container; public int ordinal, fieldOrdinal, controlId; public string text; public float value;
    }

    public static partial class GUI
    {
        public delegate void WindowFunction(int id);

        static GUISkin s_DefaultSkin, s_Skin;
        public static GUISkin skin
        {
            get { if (s_Skin == null) s_Skin = DefaultSkin; return s_Skin; }
            set { s_Skin = value ?? DefaultSkin; }
        }
        internal static GUISkin DefaultSkin => s_DefaultSkin ?? (s_DefaultSkin = GUISkin.MakeDefault());

        static Matrix4x4 s_Matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);
        static float s_Sx = 1, s_Sy = 1, s_Tx, s_Ty;
        public static Matrix4x4 matrix
        {
            get => s_Matrix;
            set
            {
                s_Matrix = value;
                // A zero on the diagonal is read as a scale of 1. A matrix that scales the GUI to
                // nothing therefore still leaves controls full size and clickable, whereas in
                // Unity they would collapse.
                s_Sx = value[0, 0] == 0 ? 1 : value[0, 0]; s_Sy = value[1, 1] == 0 ? 1 : value[1, 1];
                s_Tx = value[0, 3]; s_Ty = value[1, 3];
                UpdateMouse();
            }
        }

        public static bool changed { get; set; }
        internal static string s_Tooltip = "";
        public static string tooltip => s_Tooltip;

        internal static readonly Dictionary<MonoBehaviour, int> s_Depth = new Dictionary<MonoBehaviour, int>();
        internal static MonoBehaviour s_Behaviour;
        public static int depth
        {
            get => s_Behaviour != null && s_Depth.TryGetValue(s_Behaviour, out int d) ? d : 0;
            set { if (s_Behaviour != null) s_Depth[s_Behaviour] = value; }
        }

        // ---- pass state ----
        internal static Event s_Event = new Event { type = EventType.Layout };
        internal static bool s_InputPass, s_Consumed;
        internal static List<GUIGroupRecord> s_Frame = new List<GUIGroupRecord>(), s_LastScreen = new List<GUIGroupRecord>();
        internal static string s_Container, s_WindowKey, s_TopWindow, s_Hot;
        static GUIGroupRecord s_Group;
        static readonly Dictionary<string, int> s_Ordinals = new Dictionary<string, int>(), s_FieldOrdinals = new Dictionary<string, int>();
        static readonly Dictionary<string, int> s_FieldIds = new Dictionary<string, int>();
        internal static readonly List<int> s_WindowOrder = new List<int>();   // front first
        static readonly Dictionary<int, Vector2> s_WindowDrag = new Dictionary<int, Vector2>();
        static Rect s_WindowRect;

        // scripted user
        internal static ScriptedClick s_Click;
        internal static ScriptedValue s_Field, s_Slide;

        struct Clip { public Vector2 offset; public Rect rect; }
        static readonly List<Clip> s_Clips = new List<Clip>();

        internal static Vector2 PointerGUI => new Vector2((Input.s_Pointer.x - s_Tx) / s_Sx, (Input.s_Pointer.y - s_Ty) / s_Sy);
        internal static Vector2 PrevPointerGUI => new Vector2((Input.s_PrevPointer.x - s_Tx) / s_Sx, (Input.s_PrevPointer.y - s_Ty) / s_Sy);
        internal static Vector2 Offset => s_Clips.Count > 0 ? s_Clips[s_Clips.Count - 1].offset : new Vector2(0, 0);

        internal static void UpdateMouse()
        {
            Vector2 p = PointerGUI, o = Offset;
            s_Event.mousePosition = new Vector2(p.x - o.x, p.y - o.y);
        }

        internal static void PushClip(Vector2 offset, Rect clipAbs)
        {
            if (s_Clips.Count > 0)
            {
                Rect c = s_Clips[s_Clips.Count - 1].rect;
                float x0 = Math.Max(c.x, clipAbs.x), y0 = Math.Max(c.y, clipAbs.y);
                float x1 = Math.Min(c.x + c.width, clipAbs.x + clipAbs.width), y1 = Math.Min(c.y + c.height, clipAbs.y + clipAbs.height);
                clipAbs = new Rect(x0, y0, Math.Max(0, x1 - x0), Math.Max(0, y1 - y0));
            }
            s_Clips.Add(new Clip { offset = offset, rect = clipAbs });
            UpdateMouse();
        }

        internal static void PopClip(int toCount = -1)
        {
            if (toCount < 0) toCount = s_Clips.Count - 1;
            while (s_Clips.Count > Math.Max(0, toCount)) s_Clips.RemoveAt(s_Clips.Count - 1);
            UpdateMouse();
        }

        internal static Rect ToScreen(Rect local)
        {
            Vector2 o = Offset;
            return new Rect((local.x + o.x) * s_Sx + s_Tx, (local.y + o.y) * s_Sy + s_Ty, local.width * s_Sx, local.height * s_Sy);
        }

        static bool Over(Rect local)
        {
            if (s_TopWindow != null && s_TopWindow != s_WindowKey) return false;
            Vector2 m = s_Event.mousePosition;
            if (!local.Contains(m)) return false;
            if (s_Clips.Count > 0) { Vector2 p = PointerGUI; if (!s_Clips[s_Clips.Count - 1].rect.Contains(p)) return false; }
            return true;
        }

        static bool Is(EventType t) => s_InputPass && s_Event.type == t;

        static GUIGroupRecord Group()
        {
            if (s_Group == null)
            {
                s_Group = new GUIGroupRecord { header = "gui " + (s_Behaviour != null ? s_Behaviour.GetType().Name : "?"), container = s_Container };
                s_Frame.Add(s_Group);
            }
            return s_Group;
        }

        static GUIRecord Control(string kind, Rect r, GUIContent c, GUIStyle st, string value = null)
        {
            s_Ordinals.TryGetValue(s_Container, out int ord);
            s_Ordinals[s_Container] = ord + 1;
            GUIRecord rec = new GUIRecord
            {
                kind = kind, text = c?.text ?? "", image = c?.image != null ? c.image.name : null, tooltip = c?.tooltip ?? "",
                style = st?.m_Name ?? "", value = value, container = s_Container, ordinal = ord, screen = ToScreen(r)
            };
            Vector2 o = Offset;
            if (s_Clips.Count > 0)
            {
                Rect k = s_Clips[s_Clips.Count - 1].rect;
                float x = r.x + o.x, y = r.y + o.y;
                rec.hidden = x >= k.x + k.width || y >= k.y + k.height || x + r.width <= k.x || y + r.height <= k.y;
            }
            Group().controls.Add(rec);
            if (rec.tooltip.Length > 0 && Over(r)) s_Tooltip = rec.tooltip;
            return rec;
        }

        static string Key(GUIRecord rec) => rec.container + "#" + rec.ordinal;

        internal static bool Matches(GUIRecord r, string spec) =>
            r.text == spec || r.image == spec || (r.tooltip.Length > 0 && spec.Length > 0 && r.tooltip.StartsWith(spec)) || r.style == spec;

        // The scripted click for this control, if it is the one; item = the chosen item of a toolbar/grid.
        static bool ScriptClick(GUIRecord rec, out int item)
        {
            item = -1;
            ScriptedClick c = s_Click;
            if (!s_InputPass || c == null || c.delivered) return false;
            if (c.container != null && (c.container != rec.container || c.ordinal != rec.ordinal)) return false;
            if (rec.items != null)
            {
                if (c.item >= 0 && c.spec == null) item = c.item < rec.items.Count ? c.item : -1;
                else for (int i = 0; i < rec.items.Count && item < 0; i++) if (c.spec != null && Matches(rec.items[i], c.spec)) item = i;
                if (item < 0) return false;
            }
            else if (c.spec != null && !Matches(rec, c.spec)) return false;
            c.delivered = true;
            s_Consumed = true;
            return true;
        }

        static int FieldId(GUIRecord rec)
        {
            string k = rec.container + "/" + rec.fieldOrdinal;
            if (!s_FieldIds.TryGetValue(k, out int id)) { id = s_FieldIds.Count + 1; s_FieldIds[k] = id; }
            return id;
        }

        // ---- controls ----
        static bool DoButton(Rect r, GUIContent c, GUIStyle st, bool repeat)
        {
            GUIRecord rec = Control(repeat ? "RepeatButton" : "Button", r, c, st);
            if (ScriptClick(rec, out _)) { changed = true; return true; }
            bool over = Over(r);
            string key = Key(rec);
            if (!s_Consumed && over && Is(EventType.MouseDown) && s_Event.button == 0) { s_Hot = key; s_Consumed = true; if (repeat) return true; }
            if (repeat) return s_Hot == key && over && Input.GetMouseButton(0) && s_Event.type != EventType.Layout;
            if (!s_Consumed && Is(EventType.MouseUp) && s_Hot == key) { s_Consumed = true; if (over) { changed = true; return true; } }
            return false;
        }

        public static bool Button(Rect position, GUIContent content, GUIStyle style) => DoButton(position, content, style, false);
        public static bool Button(Rect position, Texture image) => DoButton(position, new GUIContent(image), skin.button, false);
        public static bool Button(Rect position, string text) => DoButton(position, new GUIContent(text), skin.button, false);
        public static bool Button(Rect position, string text, GUIStyle style) => DoButton(position, new GUIContent(text), style, false);
        public static bool RepeatButton(Rect position, GUIContent content, GUIStyle style) => DoButton(position, content, style, true);

        public static bool Toggle(Rect position, bool value, GUIContent content, GUIStyle style)
        {
            GUIRecord rec = Control("Toggle", position, content, style, value ? "on" : "off");
            string key = Key(rec);
            bool hit = ScriptClick(rec, out _);
            if (!hit && !s_Consumed)
            {
                if (Over(position) && Is(EventType.MouseDown) && s_Event.button == 0) { s_Hot = key; s_Consumed = true; }
                else if (Is(EventType.MouseUp) && s_Hot == key) { s_Consumed = true; hit = Over(position); }
            }
            if (!hit) return value;
            changed = true;
            rec.value = !value ? "on" : "off";
            return !value;
        }

        static int DoItems(string kind, Rect r, int selected, GUIContent[] contents, int xCount, GUIStyle st)
        {
            GUIRecord rec = Control(kind, r, null, st, selected.ToString());
            int n = contents == null ? 0 : contents.Length;
            xCount = Math.Max(1, Math.Min(xCount, Math.Max(1, n)));
            int rows = Math.Max(1, (n + xCount - 1) / xCount);
            float cw = r.width / xCount, ch = r.height / rows;
            rec.items = new List<GUIRecord>();
            int hover = -1;
            for (int i = 0; i < n; i++)
            {
                Rect cell = new Rect(r.x + (i % xCount) * cw, r.y + (i / xCount) * ch, cw, ch);
                GUIContent c = contents[i];
                rec.items.Add(new GUIRecord { kind = "item", item = i, text = c?.text ?? "", image = c?.image != null ? c.image.name : null, tooltip = c?.tooltip ?? "", style = "", screen = ToScreen(cell) });
                if (Over(cell)) { hover = i; if (c != null && !string.IsNullOrEmpty(c.tooltip)) s_Tooltip = c.tooltip; }
            }
            int result = selected;
            if (ScriptClick(rec, out int item)) result = item;
            else if (!s_Consumed && hover >= 0 && Is(EventType.MouseDown) && s_Event.button == 0) { s_Hot = Key(rec) + ":" + hover; s_Consumed = true; }
            else if (!s_Consumed && Is(EventType.MouseUp) && hover >= 0 && s_Hot == Key(rec) + ":" + hover) { s_Consumed = true; result = hover; }
            if (result != selected) { changed = true; rec.value = result.ToString(); }
            return result;
        }

        public static int Toolbar(Rect position, int selected, GUIContent[] contents, GUIStyle style) =>
            DoItems("Toolbar", position, selected, contents, contents == null ? 1 : contents.Length, style);
        public static int SelectionGrid(Rect position, int selected, GUIContent[] content, int xCount) =>
            DoItems("SelectionGrid", position, selected, content, xCount, skin.button);
        public static int SelectionGrid(Rect position, int selected, GUIContent[] content, int xCount, GUIStyle style) =>
            DoItems("SelectionGrid", position, selected, content, xCount, style);

        static string DoText(string kind, Rect r, string text, int maxLength, GUIStyle st)
        {
            text = text ?? "";
            GUIRecord rec = Control(kind, r, new GUIContent(""), st, kind == "PasswordField" ? new string('*', text.Length) : text);
            s_FieldOrdinals.TryGetValue(s_Container, out int fo);
            s_FieldOrdinals[s_Container] = fo + 1;
            rec.fieldOrdinal = fo;
            int id = rec.controlId = FieldId(rec);
            if (ScriptClick(rec, out _)) GUIUtility.keyboardControl = id;
            else if (!s_Consumed && Over(r) && Is(EventType.MouseDown)) { s_Consumed = true; GUIUtility.keyboardControl = id; }
            string result = text;
            // Field text changes only through the scripted value while its field holds keyboard
            // focus. Key presses are never read, so typing does nothing here, unlike Unity, where
            // a focused field edits its string from keyboard events.
            ScriptedValue f = s_Field;
            if (f != null && f.container == rec.container && f.fieldOrdinal == fo)
            {
                if (GUIUtility.keyboardControl == f.controlId) result = f.text;
                else s_Field = null;
            }
            if (maxLength > 0 && result.Length > maxLength) result = result.Substring(0, maxLength);
            if (result != text) { changed = true; rec.value = kind == "PasswordField" ? new string('*', result.Length) : result; }
            return result;
        }

        public static string TextField(Rect position, string text) => DoText("TextField", position, text, -1, skin.textField);
        public static string TextField(Rect position, string text, int maxLength) => DoText("TextField", position, text, maxLength, skin.textField);
        public static string TextField(Rect position, string text, int maxLength, GUIStyle style) => DoText("TextField", position, text, maxLength, style);
        public static string TextArea(Rect position, string text, int maxLength, GUIStyle style) => DoText("TextArea", position, text, maxLength, style);
        /// <summary>
        /// maskChar is ignored: the recorded value is always masked with '*', whereas Unity masks
        /// with the character passed in.
        /// </summary>
        public static string PasswordField(Rect position, string password, char maskChar, int maxLength, GUIStyle style) =>
            DoText("PasswordField", position, password, maxLength, style);

        // from..to along x (horizontal) or y (vertical); size > 0 for scrollbars (value runs over from..to-size).
        static float DoSlider(string kind, Rect r, float value, float size, float from, float to, GUIStyle st, bool horizontal)
        {
            GUIRecord rec = Control(kind, r, null, st, Fmt(value) + " [" + Fmt(from) + ".." + Fmt(to) + "]");
            string key = Key(rec);
            float result = value;
            float lo = Math.Min(from, to - size), hi = Math.Max(from, to - size);
            bool drag = false;
            if (!s_Consumed && Over(r) && Is(EventType.MouseDown) && s_Event.button == 0) { s_Hot = key; s_Consumed = true; drag = true; }
            else if (Is(EventType.MouseDrag) && s_Hot == key) drag = true;
            if (drag)
            {
                Vector2 m = s_Event.mousePosition;
                float t = horizontal ? (r.width > 0 ? (m.x - r.x) / r.width : 0) : (r.height > 0 ? (m.y - r.y) / r.height : 0);
                t = Math.Max(0, Math.Min(1, t));
                result = from + t * (to - size - from);
            }
            ScriptedValue s = s_Slide;
            if (s != null && s.container == rec.container && s.ordinal == rec.ordinal) result = Math.Max(lo, Math.Min(hi, s.value));
            if (result != value) { changed = true; rec.value = Fmt(result) + " [" + Fmt(from) + ".." + Fmt(to) + "]"; }
            return result;
        }

        internal static string Fmt(float f) => f.ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// The thumb style is ignored here and in VerticalSlider, and nothing is drawn; only the
        /// record and the value handling remain. Unity draws the thumb with that style.
        /// </summary>
        public static float HorizontalSlider(Rect position, float value, float left, float right, GUIStyle slider, GUIStyle thumb) =>
            DoSlider("HorizontalSlider", position, value, 0, left, right, slider, true);
        public static float VerticalSlider(Rect position, float value, float top, float bottom, GUIStyle slider, GUIStyle thumb) =>
            DoSlider("VerticalSlider", position, value, 0, top, bottom, slider, false);
        public static float HorizontalScrollbar(Rect position, float value, float size, float left, float right, GUIStyle style) =>
            DoSlider("HorizontalScrollbar", position, value, size, left, right, style, true);
        public static float VerticalScrollbar(Rect position, float value, float size, float top, float bottom, GUIStyle style) =>
            DoSlider("VerticalScrollbar", position, value, size, top, bottom, style, false);

        public static void Label(Rect position, GUIContent content, GUIStyle style) => Control("Label", position, content, style);
        public static void Label(Rect position, string text) => Control("Label", position, new GUIContent(text), skin.label);
        public static void Label(Rect position, string text, GUIStyle style) => Control("Label", position, new GUIContent(text), style);
        public static void Box(Rect position, GUIContent content, GUIStyle style) => Control("Box", position, content, style);
        public static void Box(Rect position, Texture image) => Control("Box", position, new GUIContent(image), skin.box);
        public static void Box(Rect position, string text, GUIStyle style) => Control("Box", position, new GUIContent(text), style);
        /// <summary>
        /// Nothing is drawn: scaleMode, alphaBlend and imageAspect are ignored, and the texture is
        /// only recorded under its name as a control. Unity draws it scaled and blended as asked.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend, float imageAspect) =>
            Control("Texture", position, new GUIContent(image), null);

        // ---- windows ----
        public static Rect Window(int id, Rect clientRect, WindowFunction func, GUIContent content, GUIStyle style)
        {
            string key = "w" + id;
            if (!s_WindowOrder.Contains(id)) s_WindowOrder.Insert(0, id);
            GUIGroupRecord grp = new GUIGroupRecord { windowId = id, container = key, screen = ToScreenAbs(clientRect) };
            string title = content?.text ?? "";
            if (content?.image != null) title += (title.Length > 0 ? " " : "") + "image " + content.image.name;
            grp.header = "window " + id + " " + Q(title) + " rect " + R(grp.screen) + (style != null && style.m_Name.Length > 0 ? " style " + style.m_Name : "");
            s_Frame.Add(grp);

            string oc = s_Container, ow = s_WindowKey, otip = s_Tooltip; GUIGroupRecord og = s_Group; Rect orect = s_WindowRect;
            int clips = s_Clips.Count, roots = GUILayout.s_Roots.Count; Rect olast = GUILayoutUtility.s_LastRect;
            s_Container = key; s_WindowKey = key; s_Group = grp; s_Tooltip = ""; s_WindowRect = clientRect;
            s_Clips.Add(new Clip { offset = new Vector2(clientRect.x, clientRect.y), rect = clientRect });
            UpdateMouse();
            bool overWindow = Over(new Rect(0, 0, clientRect.width, clientRect.height));
            try
            {
                GUILayout.BeginRoot(new Rect(4, 4, Math.Max(0, clientRect.width - 8), Math.Max(0, clientRect.height - 8)));
                // Window functions run here while the enclosing OnGUI is still on the stack. Unity
                // runs them after the OnGUI call that declared them, so state set later in that
                // OnGUI is seen by the window in Unity but not here.
                func?.Invoke(id);
            }
            finally
            {
                GUILayout.EndRoots(roots);
                PopClip(clips);
                s_Container = oc; s_WindowKey = ow; s_Group = og; s_Tooltip = otip; s_WindowRect = orect;
                GUILayoutUtility.s_LastRect = olast;
            }
            if (overWindow && Is(EventType.MouseDown)) BringWindowToFront(id);
            if (s_WindowDrag.TryGetValue(id, out Vector2 d))
            {
                s_WindowDrag.Remove(id);
                clientRect = new Rect(clientRect.x + d.x, clientRect.y + d.y, clientRect.width, clientRect.height);
            }
            return clientRect;
        }

        static Rect ToScreenAbs(Rect r) => new Rect(r.x * s_Sx + s_Tx, r.y * s_Sy + s_Ty, r.width * s_Sx, r.height * s_Sy);

        public static void DragWindow()
        {
            if (s_WindowKey == null || !s_InputPass) return;
            string key = "drag:" + s_WindowKey;
            if (!s_Consumed && Is(EventType.MouseDown) && s_Event.button == 0 && Over(new Rect(0, 0, s_WindowRect.width, s_WindowRect.height)))
            { s_Hot = key; s_Consumed = true; }
            else if (Is(EventType.MouseDrag) && s_Hot == key)
            {
                int id = int.Parse(s_WindowKey.Substring(1));
                Vector2 p = PointerGUI, q = PrevPointerGUI;
                s_WindowDrag.TryGetValue(id, out Vector2 d);
                s_WindowDrag[id] = new Vector2(d.x + p.x - q.x, d.y + p.y - q.y);
            }
        }

        public static void BringWindowToFront(int id) { s_WindowOrder.Remove(id); s_WindowOrder.Insert(0, id); }
        public static void BringWindowToBack(int id) { s_WindowOrder.Remove(id); s_WindowOrder.Add(id); }
        public static void FocusWindow(int id) => BringWindowToFront(id);

        internal static string Q(string s) => "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n") + "\"";
        internal static string R(Rect r) => "(" + Fmt(r.x) + "," + Fmt(r.y) + "," + Fmt(r.width) + "," + Fmt(r.height) + ")";

        // ---- passes ----
        internal static void BeginPass(Event e, bool input)
        {
            s_Event = e; Event.current = e; s_InputPass = input; s_Consumed = false;
            s_Frame = new List<GUIGroupRecord>();
            s_Ordinals.Clear(); s_FieldOrdinals.Clear();
            GUILayout.s_RootCounts.Clear();
        }

        internal static void CallOnGUI(MonoBehaviour b)
        {
            s_Behaviour = b; s_Container = "b" + b.GetInstanceID(); s_WindowKey = null; s_Group = null;
            s_Skin = null; s_Tooltip = ""; changed = false;
            matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);
            s_Clips.Clear();
            s_Clips.Add(new Clip { offset = new Vector2(0, 0), rect = new Rect(-100000, -100000, 200000, 200000) });
            UpdateMouse();
            GUILayout.s_Roots.Clear();
            GUILayout.s_AreaDepth.Clear();
            GUILayoutUtility.s_LastRect = new Rect(0, 0, 1, 1);
            try { Messages.Call(b, "OnGUI"); }
            catch (Exception ex)
            {
                Exception inner = ex is System.Reflection.TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                Console.WriteLine("log: " + inner.GetType().Name + ": " + inner.Message + " (in " + b.GetType().Name + ".OnGUI)\n" + inner.StackTrace);
            }
            finally
            {
                try { GUILayout.EndRoots(0); } catch (Exception) { GUILayout.s_Roots.Clear(); }
                s_Clips.Clear();
                s_Behaviour = null;
            }
        }

        // The window on top under the pointer, from the last frame's windows and the z order.
        internal static void FindTopWindow()
        {
            s_TopWindow = null;
            foreach (int id in s_WindowOrder)
                foreach (GUIGroupRecord g in s_LastScreen)
                    if (g.windowId == id && g.screen.Contains(Input.s_Pointer)) { s_TopWindow = g.container; return; }
        }

        internal static List<GUIRecord> LastControls()
        {
            List<GUIRecord> all = new List<GUIRecord>();
            foreach (GUIGroupRecord g in s_LastScreen) all.AddRange(g.controls);
            return all;
        }
    }

    public static class GUIPasses
    {
        public static void Run(List<MonoBehaviour> withOnGUI)
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (MonoBehaviour b in withOnGUI) if (b != null) list.Add(b);
            // Higher depth is drawn first (further back); stable for equal depths.
            List<MonoBehaviour> ordered = new List<MonoBehaviour>(list);
            ordered.Sort((a, b) => { int c = GUI.s_Depth.GetValueOrDefault(b).CompareTo(GUI.s_Depth.GetValueOrDefault(a)); return c != 0 ? c : list.IndexOf(a).CompareTo(list.IndexOf(b)); });
            GUI.FindTopWindow();

            Pass(ordered, new Event { type = EventType.Layout }, false);
            Event fe = Input.s_FrameEvent;
            if (fe != null || (GUI.s_Click != null && !GUI.s_Click.delivered))
            {
                if (fe == null) fe = new Event { type = EventType.MouseUp, button = 0 };
                Pass(ordered, fe, true);
                if (fe.type == EventType.MouseUp) GUI.s_Hot = null;
                // A press that no control or window takes ends the keyboard focus, as in the engine.
                if (fe.type == EventType.MouseDown && !GUI.s_Consumed && GUI.s_TopWindow == null) GUIUtility.keyboardControl = 0;
            }
            Pass(ordered, new Event { type = EventType.Repaint }, false);
            // Typing ends with the frame that no longer draws the field: the program's own string holds the text.
            if (GUI.s_Field != null && !GUI.s_Frame.Exists(g => g.controls.Exists(c => c.controlId == GUI.s_Field.controlId))) GUI.s_Field = null;
            GUI.s_LastScreen = GUI.s_Frame;
            GUI.s_InputPass = false;
            // Event.current is left as a Layout event outside the GUI passes, whereas in Unity it
            // is null outside OnGUI.
            Event.current = new Event { type = EventType.Layout, mousePosition = GUI.PointerGUI };
        }

        static void Pass(List<MonoBehaviour> list, Event e, bool input)
        {
            GUI.BeginPass(e, input);
            if (input && e.type == EventType.ScrollWheel) GUILayout.s_Wheel = e.wheel;
            foreach (MonoBehaviour b in list)
                if (b != null && b.enabled && b.gameObject.activeInHierarchy) GUI.CallOnGUI(b);
            GUILayout.s_Wheel = 0;
        }
    }

    public static partial class GUIUtility
    {
        public static int keyboardControl { get; set; }
    }

    public static partial class GUILayoutUtility
    {
        internal static Rect s_LastRect = new Rect(0, 0, 1, 1);
        public static Rect GetLastRect() => s_LastRect;
        public static Rect GetRect(GUIContent content, GUIStyle style) => GUILayout.Leaf(content, style, 0, 0);
    }

    public static partial class GUILayout
    {
        const float Spacing = 4;

        internal class Entry
        {
            public char kind; // L leaf, S space, F flexible, H horizontal, V vertical, C scroll view
            public float minW, minH, px;
            public bool stretchW, stretchH, flexW, flexH;
            public List<Entry> children;
            public Rect rect, content;
            public Entry parent;
        }

        internal class Root
        {
            public Entry top;
            public readonly List<Entry> flat = new List<Entry>();
            public readonly Stack<Entry> open = new Stack<Entry>();
            public int cursor;
            public bool layout;
            public Rect rect;
        }

        internal static readonly List<Root> s_Roots = new List<Root>();
        internal static readonly Dictionary<string, int> s_RootCounts = new Dictionary<string, int>();
        static readonly Dictionary<string, Root> s_Layouts = new Dictionary<string, Root>();
        internal static float s_Wheel;

        static bool LayoutPass => GUI.s_Event.type == EventType.Layout;

        internal static void BeginRoot(Rect r)
        {
            s_RootCounts.TryGetValue(GUI.s_Container, out int n);
            s_RootCounts[GUI.s_Container] = n + 1;
            string key = GUI.s_Container + ":" + n;
            Root root;
            if (LayoutPass)
            {
                root = new Root { layout = true, rect = r };
                root.top = new Entry { kind = 'V', children = new List<Entry>() };
                s_Layouts[key] = root;
            }
            else
            {
                if (!s_Layouts.TryGetValue(key, out root)) root = new Root { top = new Entry { kind = 'V', children = new List<Entry>() } };
                root.layout = false;
                root.cursor = 0;
            }
            root.rect = r;
            root.open.Clear();
            root.open.Push(root.top);
            s_Roots.Add(root);
        }

        internal static void EndRoots(int downTo)
        {
            while (s_Roots.Count > downTo)
            {
                Root root = s_Roots[s_Roots.Count - 1];
                s_Roots.RemoveAt(s_Roots.Count - 1);
                if (root.layout) { Measure(root.top); Arrange(root.top, root.rect); }
            }
        }

        static Root Current()
        {
            if (s_Roots.Count == 0) BeginRoot(new Rect(0, 0, Screen.width / GUIScaleX, Screen.height / GUIScaleY));
            return s_Roots[s_Roots.Count - 1];
        }

        static float GUIScaleX => GUI.matrix[0, 0] == 0 ? 1 : GUI.matrix[0, 0];
        static float GUIScaleY => GUI.matrix[1, 1] == 0 ? 1 : GUI.matrix[1, 1];

        // Adds (layout pass) or replays (other passes) one entry; returns the replayed entry or null.
        static Entry Next(char kind, float minW, float minH, bool stretchW, bool stretchH)
        {
            Root root = Current();
            Entry parent = root.open.Peek();
            if (root.layout)
            {
                Entry e = new Entry { kind = kind, minW = minW, minH = minH, stretchW = stretchW, stretchH = stretchH, parent = parent };
                if (kind == 'H' || kind == 'V' || kind == 'C') e.children = new List<Entry>();
                if (kind == 'F') { if (parent.kind == 'H') e.flexW = true; else e.flexH = true; }
                if (kind == 'S') { e.px = minW; if (parent.kind == 'H') e.minH = 0; else { e.minH = minW; e.minW = 0; } }
                parent.children.Add(e);
                root.flat.Add(e);
                return e;
            }
            if (root.cursor < root.flat.Count && root.flat[root.cursor].kind == kind) return root.flat[root.cursor++];
            // When a later pass asks for an entry that differs from what the Layout pass recorded,
            // Unity raises an error about the mismatch. This stub instead places the entry below
            // the last rect. Because the cursor is pushed out of range, every later entry of the
            // same root is also placed this way.
            root.cursor = int.MaxValue / 2;
            // Layout and this pass disagree: place it under the last rect.
            Rect last = GUILayoutUtility.s_LastRect;
            Entry f = new Entry { kind = kind, children = new List<Entry>(), parent = parent };
            f.rect = new Rect(last.x, last.y + last.height + Spacing, Math.Max(minW, 1), Math.Max(minH, 1));
            f.content = new Rect(0, 0, f.rect.width, f.rect.height);
            return f;
        }

        internal static Rect Leaf(GUIContent c, GUIStyle st, float minW, float minH)
        {
            st = st ?? GUI.skin.label;
            Vector2 sz = st.CalcSize(c);
            bool fixW = st.fixedWidth > 0;
            Entry e = Next('L', Math.Max(sz.x, minW), Math.Max(sz.y, minH), st.stretchWidth && !fixW, st.stretchHeight && st.fixedHeight <= 0);
            Rect r = Current().layout ? new Rect(0, 0, 1, 1) : e.rect;
            GUILayoutUtility.s_LastRect = r;
            return r;
        }

        static void Begin(char kind)
        {
            Entry e = Next(kind, 0, 0, true, false);
            Current().open.Push(e);
        }

        static void End(char kind)
        {
            Root root = Current();
            if (root.open.Count > 1)
            {
                Entry e = root.open.Pop();
                GUILayoutUtility.s_LastRect = root.layout ? new Rect(0, 0, 1, 1) : e.rect;
            }
        }

        // ---- measuring and arranging ----
        static void Measure(Entry e)
        {
            if (e.children == null) return;
            float a = 0, b = 0; int n = 0;
            foreach (Entry c in e.children)
            {
                Measure(c);
                if (e.kind == 'H') { a += c.minW; b = Math.Max(b, c.minH); }
                else { a += c.minH; b = Math.Max(b, c.minW); }
                e.flexW |= c.flexW || (c.kind == 'C'); e.flexH |= c.flexH || (c.kind == 'C');
                n++;
            }
            float along = a + Spacing * Math.Max(0, n - 1);
            if (e.kind == 'H') { e.minW = along; e.minH = b; }
            else { e.minW = b; e.minH = along; }
            if (e.kind == 'C') { e.content = new Rect(0, 0, e.minW, e.minH); e.minW += 16; e.flexW = e.flexH = true; }
        }

        // How much an entry can give up in height (scroll views down to 20 px).
        static float ShrinkH(Entry e)
        {
            if (e.kind == 'C') return Math.Max(0, e.minH - 20);
            if (e.children == null || e.children.Count == 0) return 0;
            float s = 0, floor = 0;
            foreach (Entry c in e.children)
            {
                float k = ShrinkH(c);
                s += k; floor = Math.Max(floor, c.minH - k);
            }
            return e.kind == 'V' ? s : Math.Max(0, e.minH - floor);
        }

        static void Arrange(Entry e, Rect r)
        {
            e.rect = r;
            if (e.children == null) return;
            Rect inner = r;
            if (e.kind == 'C')
            {
                float h = Math.Max(e.content.height, r.height);
                e.content = new Rect(0, 0, Math.Max(1, r.width - (e.content.height > r.height ? 16 : 0)), h);
                inner = e.content;
            }
            bool hz = e.kind == 'H';
            int n = e.children.Count;
            if (n == 0) return;
            float avail = (hz ? inner.width : inner.height) - Spacing * (n - 1);
            float[] size = new float[n];
            float total = 0;
            for (int i = 0; i < n; i++) { size[i] = hz ? e.children[i].minW : e.children[i].minH; total += size[i]; }
            float extra = avail - total;
            if (extra > 0 && e.kind != 'C')
            {
                List<int> rec = new List<int>();
                for (int i = 0; i < n; i++) if (hz ? e.children[i].flexW : e.children[i].flexH) rec.Add(i);
                if (rec.Count == 0 && hz) for (int i = 0; i < n; i++) if (e.children[i].stretchW) rec.Add(i);
                foreach (int i in rec) size[i] += extra / rec.Count;
            }
            else if (extra < 0)
            {
                for (int i = 0; i < n && extra < 0 && !hz; i++)
                { float cut = Math.Min(-extra, ShrinkH(e.children[i])); size[i] -= cut; extra += cut; }
                if (extra < 0 && hz && total > 0) { float k = Math.Max(0, avail) / total; for (int i = 0; i < n; i++) size[i] *= k; }
            }
            float pos = hz ? inner.x : inner.y;
            for (int i = 0; i < n; i++)
            {
                Entry c = e.children[i];
                bool group = c.children != null;
                Rect cr;
                if (hz)
                {
                    float h = group || c.stretchH ? inner.height : Math.Min(c.minH, inner.height);
                    cr = new Rect(pos, inner.y, size[i], h);
                }
                else
                {
                    float w = group || c.stretchW ? inner.width : Math.Min(c.minW, inner.width);
                    cr = new Rect(inner.x, pos, w, size[i]);
                }
                Arrange(c, cr);
                pos += size[i] + Spacing;
            }
        }

        // ---- public API ----
        public static void BeginArea(Rect screenRect)
        {
            Vector2 o = GUIOffset();
            GUI.PushClip(new Vector2(o.x + screenRect.x, o.y + screenRect.y), new Rect(o.x + screenRect.x, o.y + screenRect.y, screenRect.width, screenRect.height));
            BeginRoot(new Rect(0, 0, screenRect.width, screenRect.height));
            s_AreaDepth.Push(s_Roots.Count - 1);
        }

        internal static readonly Stack<int> s_AreaDepth = new Stack<int>();

        public static void EndArea()
        {
            if (s_AreaDepth.Count == 0) return;
            EndRoots(s_AreaDepth.Pop());
            GUI.PopClip();
        }

        static Vector2 GUIOffset() => GUI.Offset;

        public static void BeginHorizontal() => Begin('H');
        public static void EndHorizontal() => End('H');
        public static void BeginVertical() => Begin('V');
        public static void EndVertical() => End('V');
        public static void FlexibleSpace() => Next('F', 0, 0, false, false);
        public static void Space(float pixels) => Next('S', pixels, pixels, false, false);

        public static Vector2 BeginScrollView(Vector2 scrollPosition)
        {
            Entry e = Next('C', 0, 0, true, true);
            Root root = Current();
            root.open.Push(e);
            Vector2 o = GUIOffset();
            Rect view = root.layout ? new Rect(0, 0, 1, 1) : e.rect;
            if (!root.layout)
            {
                float maxY = Math.Max(0, e.content.height - view.height), maxX = Math.Max(0, e.content.width - view.width);
                if (s_Wheel != 0 && view.Contains(GUI.s_Event.mousePosition))
                {
                    scrollPosition = new Vector2(scrollPosition.x, scrollPosition.y - s_Wheel * 200);
                    GUI.s_Consumed = true;
                }
                scrollPosition = new Vector2(Math.Max(0, Math.Min(maxX, scrollPosition.x)), Math.Max(0, Math.Min(maxY, scrollPosition.y)));
            }
            // No scrollbar controls are recorded or drawn, so the view moves only by the wheel or
            // by the position the caller passes. In Unity the scroll view shows draggable
            // scrollbars when its content overflows.
            GUI.PushClip(new Vector2(o.x + view.x - scrollPosition.x, o.y + view.y - scrollPosition.y), new Rect(o.x + view.x, o.y + view.y, view.width, view.height));
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            GUI.PopClip();
            End('C');
        }

        public static bool Button(GUIContent content, GUIStyle style) => GUI.Button(Leaf(content, style, 0, 0), content, style);
        public static bool Button(Texture image, GUIStyle style) { GUIContent c = new GUIContent(image); return GUI.Button(Leaf(c, style, 0, 0), c, style); }
        public static bool Button(string text) { GUIContent c = new GUIContent(text); return GUI.Button(Leaf(c, GUI.skin.button, 0, 0), c, GUI.skin.button); }
        public static bool Button(string text, GUIStyle style) { GUIContent c = new GUIContent(text); return GUI.Button(Leaf(c, style, 0, 0), c, style); }
        public static bool Toggle(bool value, string text)
        {
            GUIContent c = new GUIContent(text); GUIStyle st = GUI.skin.toggle;
            return GUI.Toggle(Leaf(c, st, (text ?? "").Length * 7 + 24, 0), value, c, st);
        }
        public static float HorizontalSlider(float value, float leftValue, float rightValue) =>
            GUI.HorizontalSlider(Leaf(null, GUI.skin.horizontalSlider, 60, 0), value, leftValue, rightValue, GUI.skin.horizontalSlider, GUI.skin.horizontalSliderThumb);
        public static float HorizontalSlider(float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb) =>
            GUI.HorizontalSlider(Leaf(null, slider, 60, 0), value, leftValue, rightValue, slider, thumb);
        public static float VerticalSlider(float value, float leftValue, float rightValue) =>
            GUI.VerticalSlider(Leaf(null, GUI.skin.verticalSlider, 0, 60), value, leftValue, rightValue, GUI.skin.verticalSlider, GUI.skin.verticalSliderThumb);
        public static string TextField(string text, int maxLength) => TextField(text, maxLength, GUI.skin.textField);
        public static string TextField(string text, int maxLength, GUIStyle style) =>
            GUI.TextField(Leaf(new GUIContent(text), style, 40, 0), text, maxLength, style);
        public static void Box(GUIContent content, GUIStyle style) => GUI.Box(Leaf(content, style, 0, 0), content, style);
        public static void Box(Texture image) { GUIContent c = new GUIContent(image); GUI.Box(Leaf(c, GUI.skin.box, 0, 0), c, GUI.skin.box); }
        public static void Box(Texture image, GUIStyle style) { GUIContent c = new GUIContent(image); GUI.Box(Leaf(c, style, 0, 0), c, style); }
        public static void Box(string text, GUIStyle style) { GUIContent c = new GUIContent(text); GUI.Box(Leaf(c, style, 0, 0), c, style); }
        public static void Label(string text) { GUIContent c = new GUIContent(text); GUI.Label(Leaf(c, GUI.skin.label, 0, 0), c, GUI.skin.label); }
        public static void Label(string text, GUIStyle style) { GUIContent c = new GUIContent(text); GUI.Label(Leaf(c, style, 0, 0), c, style); }
    }
}
