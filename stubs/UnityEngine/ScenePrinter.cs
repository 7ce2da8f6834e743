// Stand-in for the Unity engine (UnityEngine): a plain replacement with only the members this project calls.
// What the scripted user's `screen` and `scene` commands print.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Turns engine state into text. Screen walks the groups recorded in GUI.s_LastScreen and
    /// numbers their controls from 1 across all groups. For each control it prints the text, image,
    /// tooltip, style, value, focus and rect, with any list items below it. Scene prints the
    /// ambient light, then each root GameObject, then through its Transform each child two spaces
    /// deeper. Numbers use the invariant culture with up to three decimals, and values under 0.0005
    /// in size print as 0. Angles are rounded and then folded into 0..360, so -10 prints 350.
    /// Materials are read through sharedMaterials, and the mesh through a shared member found by
    /// reflection, to avoid the per-object copies made by the materials and mesh getters.
    /// </summary>
    public static class ScenePrinter
    {
        // The windows and controls of the last frame's Repaint pass. Controls are numbered 1.. across the whole
        // screen; `field N`, `slide N` and `click #N` use these numbers. Rects are in screen pixels (origin top left).
        public static string Screen()
        {
            StringBuilder sb = new StringBuilder();
            int n = 0;
            foreach (GUIGroupRecord g in GUI.s_LastScreen)
            {
                sb.Append(g.header).Append('\n');
                foreach (GUIRecord c in g.controls)
                {
                    n++;
                    sb.Append("  ").Append(n).Append(' ').Append(c.kind);
                    if (c.items == null && !c.isText && !c.isSlider && (c.text.Length > 0 || c.image == null)) sb.Append(' ').Append(GUI.Q(c.text));
                    if (c.image != null) sb.Append(" image ").Append(GUI.Q(c.image));
                    if (c.tooltip.Length > 0) sb.Append(" tooltip ").Append(GUI.Q(c.tooltip));
                    if (c.style.Length > 0) sb.Append(" style ").Append(c.style);
                    if (c.value != null) sb.Append(" value ").Append(c.isText ? GUI.Q(c.value) : c.value);
                    if (c.isText && GUIUtility.keyboardControl != 0 && GUIUtility.keyboardControl == c.controlId) sb.Append(" focused");
                    sb.Append(" at ").Append(GUI.R(c.screen)).Append(c.hidden ? " hidden" : "").Append('\n');
                    if (c.items != null)
                        foreach (GUIRecord it in c.items)
                        {
                            sb.Append("      item ").Append(it.item).Append(' ').Append(GUI.Q(it.text));
                            if (it.image != null) sb.Append(" image ").Append(GUI.Q(it.image));
                            if (it.tooltip.Length > 0) sb.Append(" tooltip ").Append(GUI.Q(it.tooltip));
                            sb.Append('\n');
                        }
                }
            }
            if (n == 0 && GUI.s_LastScreen.Count == 0) sb.Append("(no GUI)\n");
            return sb.ToString();
        }

        // The ambient light, then every GameObject under the roots, indented by depth.
        public static string Scene()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("ambient light ").Append(C(RenderSettings.ambientLight)).Append('\n');
            foreach (GameObject go in new List<GameObject>(GameObject.s_All))
                if (go != null && go.transform.parent == null) Print(sb, go, 0);
            return sb.ToString();
        }

        static string F(float f) => (Math.Abs(f) < 0.0005f ? 0 : f).ToString("0.###", CultureInfo.InvariantCulture);
        static float A(float f) { f = (float)Math.Round(f, 3) % 360; return f < 0 ? f + 360 : f; }
        static string V(Vector3 v) => "(" + F(v.x) + "," + F(v.y) + "," + F(v.z) + ")";
        static string C(Color c) => "(" + F(c.r) + "," + F(c.g) + "," + F(c.b) + "," + F(c.a) + ")";

        static void Print(StringBuilder sb, GameObject go, int depth)
        {
            string ind = new string(' ', depth * 2);
            Transform t = go.transform;
            sb.Append(ind).Append(GUI.Q(go.name)).Append(go.active ? " active" : " inactive")
              .Append(" tag ").Append(go.tag).Append(" layer ").Append(go.layer)
              .Append(" pos ").Append(V(t.position)).Append(" rot ").Append(V(new Vector3(A(t.eulerAngles.x), A(t.eulerAngles.y), A(t.eulerAngles.z)))).Append(" scale ").Append(V(t.localScale)).Append('\n');
            List<string> names = new List<string>();
            foreach (Component c in go.GetComponents<Component>())
                if (c != null && !(c is Transform)) names.Add(c.GetType().Name + (c is Behaviour b && !b.enabled ? " (disabled)" : ""));
            if (names.Count > 0) sb.Append(ind).Append("  components: ").Append(string.Join(", ", names)).Append('\n');
            MeshFilter mf = go.GetComponent<MeshFilter>();
            if (mf != null)
            {
                Mesh m = SharedMesh(mf);
                if (m == null) sb.Append(ind).Append("  mesh none\n");
                else
                {
                    List<string> tris = new List<string>();
                    for (int i = 0; i < m.subMeshCount; i++) { int[] tr = m.GetTriangles(i); tris.Add(((tr == null ? 0 : tr.Length) / 3).ToString()); }
                    Vector3[] vs = m.vertices;
                    sb.Append(ind).Append("  mesh ").Append(GUI.Q(m.name)).Append(" vertices ").Append(vs == null ? 0 : vs.Length)
                      .Append(" triangles [").Append(string.Join(",", tris)).Append("]\n");
                }
            }
            Renderer r = go.GetComponent<Renderer>();
            if (r != null)
            {
                Material[] mats = r.sharedMaterials;
                if (mats != null)
                    foreach (Material mat in mats)
                    {
                        if (mat == null) { sb.Append(ind).Append("  material none\n"); continue; }
                        sb.Append(ind).Append("  material ").Append(GUI.Q(mat.name)).Append(" shader ")
                          .Append(GUI.Q(mat.shader != null ? mat.shader.name : "")).Append(" color ").Append(C(mat.color)).Append('\n');
                    }
            }
            Light l = go.GetComponent<Light>();
            if (l != null)
                sb.Append(ind).Append("  light ").Append(l.type).Append(" intensity ").Append(F(l.intensity)).Append(" range ").Append(F(l.range))
                  .Append(" spotAngle ").Append(F(l.spotAngle)).Append(" color ").Append(C(l.color)).Append(l.enabled ? "" : " disabled")
                  .Append(l.shadows != LightShadows.None ? " shadows " + l.shadows : "").Append(Cookie(l.cookie as Texture2D)).Append('\n');
            Camera cam = go.GetComponent<Camera>();
            if (cam != null) sb.Append(ind).Append("  camera background ").Append(C(cam.backgroundColor)).Append(cam.enabled ? "" : " disabled").Append('\n');
            foreach (Transform child in t)
                Print(sb, child.gameObject, depth + 1);
        }

        // The light's cookie by name and mean alpha (what the light lets through).
        static string Cookie(Texture2D t)
        {
            if (t == null) return "";
            Color[] px = t.GetPixels();
            float sum = 0;
            foreach (Color p in px) sum += p.a;
            return " cookie " + GUI.Q(t.name) + " alpha " + F(px.Length > 0 ? sum / px.Length : 0);
        }

        // The mesh without making the per-filter instance that MeshFilter.mesh makes.
        static Mesh SharedMesh(MeshFilter mf)
        {
            const BindingFlags bf = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type ty = mf.GetType(); ty != null; ty = ty.BaseType)
            {
                PropertyInfo p = ty.GetProperty("sharedMesh", bf);
                if (p != null && p.PropertyType == typeof(Mesh)) return p.GetValue(mf) as Mesh;
                foreach (FieldInfo f in ty.GetFields(bf | BindingFlags.DeclaredOnly))
                    if (f.FieldType == typeof(Mesh) && f.Name.IndexOf("shared", StringComparison.OrdinalIgnoreCase) >= 0) return f.GetValue(mf) as Mesh;
            }
            return mf.mesh;
        }
    }
}
