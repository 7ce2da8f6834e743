// Stand-in for the Unity engine (UnityEngine): a plain replacement with only the members this project calls.
//
// The scripted user: plays mouse, keyboard and display from an input script, one command a line ('#' starts a comment):
//   click TEXT        the control whose text (or image name) equals TEXT, else whose tooltip begins with TEXT, else whose
//                     style name equals TEXT (searched in that order over the last screen) is clicked in the next frame's
//                     input pass; the pointer moves onto it first. `click #N` clicks control N, `click #N:K` item K of it.
//                     Tried for up to 10 frames, then prints "no control matches TEXT" and the screen.
//   field N TEXT      text field N (numbered by `screen`) takes keyboard focus and returns TEXT from the next frame on,
//                     for as long as it keeps the focus (e.g. until the code drops it on Return) and is drawn in
//                     every frame; once a frame does not draw it (its dialog closed), a field opened later there
//                     shows the program's own text.
//   slide N VALUE     slider/scrollbar N returns VALUE: pressed there in one frame, released in the next.
//   key K[+K...]      keys down in one frame, up in the next.   hold K / let K: key down / up (one frame).
//   mouse X Y         move the pointer (pixels, origin top left), one frame.
//   press [B] / release [B]   mouse button B (0 left, 1 right, 2 middle) at the pointer, one frame.
//   dblclick X Y      move there, then press, release, press, release on four frames (0.08 s in all).
//   drag X Y [N]      move there over N frames (default 10) with the buttons as they are.
//   wheel D           the scroll wheel ("Mouse ScrollWheel" = D for one frame; 0.1 is one notch up).
//   frames N          run N frames.   screen / scene: print the last screen / the scene.   quit: Application.Quit.
// The end of the input quits (Application.Quit, then stops). Running stops as soon as PlayerLoop.quitRequested is set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public class InputScript
    {
        readonly TextReader m_Reader;
        public bool stopped { get; private set; }
        public int lineNumber { get; private set; }

        public InputScript(TextReader reader) { m_Reader = reader; }

        // Runs every line, then quits at the end of the input.
        public void Run()
        {
            string line;
            while (!stopped && (line = m_Reader.ReadLine()) != null)
            {
                lineNumber++;
                Execute(line);
            }
            if (!stopped)
            {
                Application.Quit();
                stopped = true;
            }
        }

        // Runs one command line; returns false once the program has stopped (quit requested).
        public bool Execute(string line)
        {
            if (stopped) return false;
            string l = line.Trim();
            if (l.StartsWith("#")) l = "";
            // A comment starts at a '#' after white space (a '#N' right after "click" is a control number).
            int from = l.StartsWith("click #") ? 7 : 0;
            int hash = l.IndexOf(" #", from), tab = l.IndexOf("\t#", from);
            if (tab >= 0 && (hash < 0 || tab < hash)) hash = tab;
            if (hash >= 0) l = l.Substring(0, hash);
            string cmd = FirstWord(l.Trim(), out string rest);
            try { Dispatch(cmd, rest, line); }
            catch (FormatException) { Out("bad command: " + line.Trim()); }
            if (PlayerLoop.quitRequested) stopped = true;
            return !stopped;
        }

        static string FirstWord(string s, out string rest)
        {
            int sp = s.IndexOfAny(new[] { ' ', '\t' });
            if (sp < 0) { rest = ""; return s; }
            rest = s.Substring(sp + 1).Trim();
            return s.Substring(0, sp);
        }

        static float Num(string s) => float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        static int Int(string s) => int.Parse(s, NumberStyles.Integer, CultureInfo.InvariantCulture);
        static string Unquote(string s) => s.Length >= 2 && s[0] == '"' && s[s.Length - 1] == '"' ? s.Substring(1, s.Length - 2) : s;
        static void Out(string s) => Console.Out.Write(s.EndsWith("\n") ? s : s + "\n");

        void Dispatch(string cmd, string rest, string line)
        {
            string[] a = rest.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            switch (cmd)
            {
                case "": return;
                case "click": Click(Unquote(rest.Trim())); return;
                case "field":
                    {
                        string n = FirstWord(rest, out string text);
                        Field(Int(n), Unquote(text));
                        return;
                    }
                case "slide": Slide(Int(a[0]), Num(a[1])); return;
                case "key":
                    {
                        List<KeyCode> keys = Keys(a.Length > 0 ? a[0] : "");
                        if (keys == null) return;
                        Input.s_NextDown.AddRange(keys); Frame();
                        foreach (KeyCode k in keys) if (!m_Held.Contains(k)) Input.s_NextUp.Add(k);
                        Frame();
                        return;
                    }
                case "hold":
                case "let":
                    {
                        List<KeyCode> keys = Keys(a.Length > 0 ? a[0] : "");
                        if (keys == null) return;
                        foreach (KeyCode k in keys) { if (cmd == "hold") m_Held.Add(k); else m_Held.Remove(k); }
                        (cmd == "hold" ? Input.s_NextDown : Input.s_NextUp).AddRange(keys);
                        Frame();
                        return;
                    }
                case "mouse": Input.s_NextPointer = new Vector2(Num(a[0]), Num(a[1])); Frame(); return;
                case "press": Input.s_NextPress = a.Length > 0 ? Int(a[0]) : 0; Frame(); return;
                case "release": Input.s_NextRelease = a.Length > 0 ? Int(a[0]) : 0; Frame(); return;
                case "dblclick":
                    Input.s_NextPointer = new Vector2(Num(a[0]), Num(a[1])); Frame();
                    for (int i = 0; i < 2; i++) { Input.s_NextPress = 0; Frame(); Input.s_NextRelease = 0; Frame(); }
                    return;
                case "drag":
                    {
                        float x = Num(a[0]), y = Num(a[1]);
                        int n = a.Length > 2 ? Math.Max(1, Int(a[2])) : 10;
                        Vector2 from = Input.s_Pointer;
                        for (int i = 1; i <= n && !stopped; i++)
                        {
                            Input.s_NextPointer = new Vector2(from.x + (x - from.x) * i / n, from.y + (y - from.y) * i / n);
                            Frame();
                        }
                        return;
                    }
                case "wheel": Input.s_NextWheel = Num(a[0]); Frame(); return;
                case "frames":
                    {
                        int n = a.Length > 0 ? Int(a[0]) : 1;
                        for (int i = 0; i < n && !stopped; i++) Frame();
                        return;
                    }
                case "screen": Out(ScenePrinter.Screen()); return;
                case "scene": Out(ScenePrinter.Scene()); return;
                case "quit":
                    Application.Quit();
                    if (!PlayerLoop.quitRequested) Frame();
                    return;
                default: Out("unknown command: " + line.Trim()); return;
            }
        }

        readonly HashSet<KeyCode> m_Held = new HashSet<KeyCode>();

        static List<KeyCode> Keys(string spec)
        {
            List<KeyCode> keys = new List<KeyCode>();
            foreach (string part in spec.Split('+', StringSplitOptions.RemoveEmptyEntries))
            {
                string p = part.Trim();
                if (p.Length == 1 && char.IsDigit(p[0])) p = "Alpha" + p;
                else if (p.Equals("Ctrl", StringComparison.OrdinalIgnoreCase) || p.Equals("Control", StringComparison.OrdinalIgnoreCase)) p = "LeftControl";
                else if (p.Equals("Shift", StringComparison.OrdinalIgnoreCase)) p = "LeftShift";
                else if (p.Equals("Alt", StringComparison.OrdinalIgnoreCase)) p = "LeftAlt";
                else if (p.Equals("Enter", StringComparison.OrdinalIgnoreCase)) p = "Return";
                if (!Enum.TryParse(p, true, out KeyCode k) || int.TryParse(p, out _)) { Out("unknown key " + part); return null; }
                keys.Add(k);
            }
            if (keys.Count == 0) { Out("no key given"); return null; }
            return keys;
        }

        void Frame()
        {
            if (stopped) return;
            PlayerLoop.Frame();
            if (PlayerLoop.quitRequested) stopped = true;
        }

        static Vector2 Center(Rect r) => new Vector2(r.x + r.width / 2, r.y + r.height / 2);

        static GUIRecord Numbered(int n, out string error)
        {
            List<GUIRecord> all = GUI.LastControls();
            error = null;
            if (n < 1 || n > all.Count) { error = "no control " + n + " on the screen"; return null; }
            return all[n - 1];
        }

        // Best match on the last screen: text or image name, then tooltip prefix, then style name; clickable controls only.
        static GUIRecord Resolve(string spec, out int item)
        {
            item = -1;
            List<GUIRecord> all = GUI.LastControls();
            for (int pass = 0; pass < 3; pass++)
                foreach (GUIRecord c in all)
                {
                    if (!c.clickable) continue;
                    if (c.items != null)
                    {
                        if (pass == 2) continue;
                        for (int i = 0; i < c.items.Count; i++)
                        {
                            GUIRecord it = c.items[i];
                            if (pass == 0 ? (it.text == spec || it.image == spec) : (it.tooltip.Length > 0 && it.tooltip.StartsWith(spec)))
                            { item = i; return c; }
                        }
                    }
                    else if (pass == 0 ? (c.text == spec || c.image == spec) : pass == 1 ? (c.tooltip.Length > 0 && c.tooltip.StartsWith(spec)) : c.style == spec)
                        return c;
                }
            return null;
        }

        void Click(string spec)
        {
            if (spec.Length == 0) { Out("click needs a text"); return; }
            if (GUI.s_LastScreen.Count == 0) Frame();
            for (int attempt = 0; attempt < 10 && !stopped; attempt++)
            {
                ScriptedClick c = new ScriptedClick { spec = spec };
                GUIRecord target = null; int item = -1;
                if (spec.StartsWith("#") && spec.Length > 1)
                {
                    string[] p = spec.Substring(1).Split(':');
                    if (!int.TryParse(p[0], out int n)) { Out("bad control number " + spec); return; }
                    target = Numbered(n, out string err);
                    if (target == null) { Out(err); Out(ScenePrinter.Screen()); return; }
                    if (target.items != null) { item = p.Length > 1 && int.TryParse(p[1], out int k) ? k : 0; }
                    c.spec = null; c.item = item;
                }
                else target = Resolve(spec, out item);
                if (target != null)
                {
                    c.container = target.container; c.ordinal = target.ordinal; c.item = item;
                    Rect r = item >= 0 && target.items != null && item < target.items.Count ? target.items[item].screen : target.screen;
                    Input.s_NextPointer = Center(r);
                    if (target.items != null && c.spec != null && item >= 0) c.spec = null; // deliver that very item
                }
                GUI.s_Click = c;
                Input.s_NextClick = true;
                Frame();
                GUI.s_Click = null;
                if (c.delivered) return;
            }
            if (!stopped) { Out("no control matches " + spec); Out(ScenePrinter.Screen()); }
        }

        void Field(int n, string text)
        {
            GUIRecord t = Numbered(n, out string err);
            if (t == null || !t.isText) { Out(err ?? "control " + n + " is not a text field"); Out(ScenePrinter.Screen()); return; }
            GUI.s_Field = new ScriptedValue { container = t.container, ordinal = t.ordinal, fieldOrdinal = t.fieldOrdinal, controlId = t.controlId, text = text };
            GUIUtility.keyboardControl = t.controlId;
            Input.s_NextPointer = Center(t.screen);
            Frame();
        }

        void Slide(int n, float value)
        {
            GUIRecord t = Numbered(n, out string err);
            if (t == null || !t.isSlider) { Out(err ?? "control " + n + " is not a slider"); Out(ScenePrinter.Screen()); return; }
            GUI.s_Slide = new ScriptedValue { container = t.container, ordinal = t.ordinal, value = value };
            Input.s_NextPointer = Center(t.screen);
            Frame();
            Input.s_NextPress = 0; Frame();
            Input.s_NextRelease = 0; Frame();
            GUI.s_Slide = null;
        }
    }
}
