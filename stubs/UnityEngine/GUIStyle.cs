// Stand-in for the Unity engine (UnityEngine): a plain replacement with only the members this project calls.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public partial class RectOffset
    {
        public int left, right, top, bottom;
    }

    public partial class GUIStyleState
    {
        public Texture2D background { get; set; }
    }

    public partial class GUIStyle
    {
        internal string m_Name = "";
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public GUIStyleState hover { get; set; } = new GUIStyleState();
        public RectOffset margin { get; set; } = new RectOffset();
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public bool stretchWidth { get; set; } = true;
        public bool stretchHeight { get; set; }

        public GUIStyle() { }
        internal GUIStyle(string name) { m_Name = name ?? ""; }

        // Text is measured at ~7 px a character, a line is 20 px; fixed sizes win.
        public Vector2 CalcSize(GUIContent content)
        {
            float w = 8, h = 20;
            if (content != null)
            {
                if (content.image != null) { w = Math.Max(w, content.image.width); h = Math.Max(h, content.image.height); }
                if (!string.IsNullOrEmpty(content.text))
                {
                    string[] lines = content.text.Split('\n');
                    int longest = 0;
                    foreach (string l in lines) longest = Math.Max(longest, l.Length);
                    w = Math.Max(w, longest * 7 + 8);
                    h = Math.Max(h, lines.Length * 16 + 4);
                }
            }
            if (fixedWidth > 0) w = fixedWidth;
            if (fixedHeight > 0) h = fixedHeight;
            return new Vector2(w, h);
        }

        public static implicit operator GUIStyle(string str) => GUI.skin.GetStyle(str);
    }

    public partial class GUIContent
    {
        internal string text = "";
        internal Texture image;
        public string tooltip { get; set; } = "";

        public GUIContent(string text) { this.text = text ?? ""; }
        public GUIContent(Texture image) { this.image = image; }
        public GUIContent(string text, Texture image) { this.text = text ?? ""; this.image = image; }
        public GUIContent(string text, string tooltip) { this.text = text ?? ""; this.tooltip = tooltip ?? ""; }
        public GUIContent(Texture image, string tooltip) { this.image = image; this.tooltip = tooltip ?? ""; }
        public GUIContent(string text, Texture image, string tooltip) { this.text = text ?? ""; this.image = image; this.tooltip = tooltip ?? ""; }
    }

    // A skin is a bag of named styles made on demand: GetStyle never returns null.
    // Skin file (Resources/<name>.guiskin): plain text, one style name a line predeclares it; an empty file is a valid skin;
    // '#' starts a comment line. Optional "Name fixedWidth=32 fixedHeight=20 stretchWidth=false" sets those fields.
    public partial class GUISkin : Object
    {
        readonly Dictionary<string, GUIStyle> m_Styles = new Dictionary<string, GUIStyle>(StringComparer.OrdinalIgnoreCase);

        public GUISkin() { }

        public GUIStyle GetStyle(string n)
        {
            n = n ?? "";
            // An unknown name here creates, stores and returns a new empty style, so later lookups
            // of that name get the same object; Unity instead logs a warning and returns its
            // shared error style.
            if (!m_Styles.TryGetValue(n, out GUIStyle s))
            {
                s = new GUIStyle(n);
                m_Styles[n] = s;
            }
            return s;
        }

        public GUIStyle box => GetStyle("box");
        public GUIStyle verticalSlider => GetStyle("verticalslider");
        internal GUIStyle button => GetStyle("button");
        internal GUIStyle label => GetStyle("label");
        internal GUIStyle textField => GetStyle("textfield");
        internal GUIStyle toggle => GetStyle("toggle");
        internal GUIStyle horizontalSlider => GetStyle("horizontalslider");
        internal GUIStyle horizontalSliderThumb => GetStyle("horizontalsliderthumb");
        internal GUIStyle verticalSliderThumb => GetStyle("verticalsliderthumb");

        internal static GUISkin MakeDefault()
        {
            GUISkin s = new GUISkin();
            s.name = "DefaultSkin";
            // These predeclared styles are all empty, with no background, font or spacing, unlike
            // the styles of Unity's built-in skin.
            foreach (string n in new[] { "box", "button", "label", "textfield", "textarea", "window", "toggle",
                "horizontalslider", "horizontalsliderthumb", "verticalslider", "verticalsliderthumb",
                "horizontalscrollbar", "verticalscrollbar", "scrollview" })
                s.GetStyle(n);
            return s;
        }

        internal static GUISkin FromFile(string path)
        {
            GUISkin skin = new GUISkin();
            skin.name = Path.GetFileNameWithoutExtension(path);
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                GUIStyle st = skin.GetStyle(parts[0]);
                for (int i = 1; i < parts.Length; i++)
                {
                    string[] kv = parts[i].Split('=');
                    if (kv.Length != 2) continue;
                    switch (kv[0])
                    {
                        case "fixedWidth": st.fixedWidth = float.Parse(kv[1], System.Globalization.CultureInfo.InvariantCulture); break;
                        case "fixedHeight": st.fixedHeight = float.Parse(kv[1], System.Globalization.CultureInfo.InvariantCulture); break;
                        case "stretchWidth": st.stretchWidth = bool.Parse(kv[1]); break;
                        case "stretchHeight": st.stretchHeight = bool.Parse(kv[1]); break;
                    }
                }
            }
            return skin;
        }
    }
}
