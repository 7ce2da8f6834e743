// Stand-in for the Unity engine (UnityEngine): a plain replacement with only the members this project calls.
//
// Asset bundle file format of this stand-in (what WWW.assetBundle reads): an XML text file holding one
// GameObject hierarchy, e.g.
//   <AssetBundle>
//     <GameObject name="Chair" tag="Untagged" layer="0" active="1">
//       <Transform p="0 0 0" r="0 0 0 1" s="1 1 1"/>                (local position, rotation x y z w, scale)
//       <Mesh name="ChairMesh" v="x y z x y z ..." n="x y z ..." uv="u v u v ..." tris0="0 1 2 ..." tris1="..."/>
//       <Material name="Wood" shader="Diffuse" color="r g b a" tex="textures/wood.png"/>
//       <Component type="BoxCollider"/>                              (any component class, by name)
//       <GameObject name="Leg">...children, same form...</GameObject>
//     </GameObject>
//   </AssetBundle>
// All numbers use '.' decimals, separated by spaces. A GameObject with a Mesh gets a MeshFilter; with one or more
// Materials, a MeshRenderer using them in order (one per submesh). A Mesh or Material whose name was defined
// earlier in the same file with no other attributes reuses that one. `tex` paths are relative to the bundle file.
// mainAsset is the root GameObject; it sits under a hidden inactive holder, like a prefab asset, so its scripts
// never run; Instantiate makes live copies. LoadAll() returns the GameObjects, meshes, materials and textures.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
    public enum Space { World = 0, Self = 1 }
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenuAttribute : Attribute
    {
        public AddComponentMenuAttribute(string menuName) { }
    }

    public static class Time
    {
        /// <summary>
        /// Unity measures deltaTime from the real frame time. This stub holds it at a fixed 0.02
        /// seconds times timeScale, and Advance adds that same step to time on every call.
        /// </summary>
        public static float deltaTime { get; private set; } = 0.02f;
        public static float time { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        internal static void Advance() { deltaTime = 0.02f * timeScale; time += deltaTime; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine("log: " + (message ?? "Null"));
    }

    public static class Application
    {
        /// <summary>
        /// Unity returns true when the game runs inside the editor. This stub always returns false.
        /// </summary>
        public static bool isEditor => false;
        /// <summary>
        /// Unity's persistentDataPath is read-only and chosen per platform. Here it has a setter
        /// and defaults to a folder under the user profile, and PlayerPrefs reads its file from
        /// whatever path is current at the time.
        /// </summary>
        public static string persistentDataPath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".stageplanner");
        public static void Quit() => PlayerLoop.Quit();
        public static void CancelQuit() => PlayerLoop.CancelQuit();
        /// <summary>
        /// Unity hands the URL to the system's default handler. This stub only prints it to the
        /// console.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
    }

    // Kept as "key<TAB>value" lines in <persistentDataPath>/PlayerPrefs.txt.
    public static class PlayerPrefs
    {
        static Dictionary<string, string> s_Values;
        static string s_File;

        static Dictionary<string, string> Values()
        {
            string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
            if (s_Values != null && s_File == file) return s_Values;
            s_File = file;
            s_Values = new Dictionary<string, string>();
            if (File.Exists(file))
                foreach (var line in File.ReadAllLines(file))
                {
                    int i = line.IndexOf('\t');
                    if (i > 0) s_Values[line.Substring(0, i)] = line.Substring(i + 1);
                }
            return s_Values;
        }

        /// <summary>
        /// Unity's PlayerPrefs.Save is public, but this one is internal. A failed write is only
        /// logged, and the values stay in memory.
        /// </summary>
        internal static void Save()
        {
            if (s_Values == null) return;
            var sb = new StringBuilder();
            foreach (var kv in s_Values) sb.Append(kv.Key).Append('\t').Append(kv.Value).Append('\n');
            try { Directory.CreateDirectory(Path.GetDirectoryName(s_File)); File.WriteAllText(s_File, sb.ToString()); }
            catch (Exception e) { Console.WriteLine("log: PlayerPrefs not saved: " + e.Message); }
        }

        /// <summary>
        /// Each set rewrites the whole file at once. Unity keeps changes in memory until Save is
        /// called or the application quits.
        /// </summary>
        static void Set(string key, string v) { Values()[key] = v; Save(); }

        public static float GetFloat(string key, float def) =>
            Values().TryGetValue(key, out var s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : def;
        public static int GetInt(string key, int def) =>
            Values().TryGetValue(key, out var s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) ? i : def;
        public static void SetFloat(string key, float v) => Set(key, v.ToString("R", CultureInfo.InvariantCulture));
        public static void SetInt(string key, int v) => Set(key, v.ToString(CultureInfo.InvariantCulture));
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

        public static Object Load(string path) => Load(path, typeof(Object));

        /// <summary>
        /// Unity loads any asset type from Resources folders packed into the build. This stub only
        /// looks in a Resources folder beside the program, tries .png, .jpg, .jpeg and .guiskin in
        /// that order, and caches each result by path.
        /// </summary>
        public static Object Load(string path, Type systemTypeInstance)
        {
            if (s_Loaded.TryGetValue(path, out var o) && o) return systemTypeInstance.IsInstanceOfType(o) ? o : null;
            string b = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            o = null;
            foreach (var ext in new[] { ".png", ".jpg", ".jpeg", ".guiskin" })
            {
                if (!File.Exists(b + ext)) continue;
                if (ext == ".guiskin") o = GUISkin.FromFile(b + ext);
                else { var t = new Texture2D(2, 2); t.LoadImage(File.ReadAllBytes(b + ext)); o = t; }
                if (o != null) o.name = Path.GetFileName(path);
                break;
            }
            if (o == null) return null;
            s_Loaded[path] = o;
            return systemTypeInstance.IsInstanceOfType(o) ? o : null;
        }

        public static Object[] FindObjectsOfTypeAll(Type type) => Object.s_Live.FindAll(o => !o.m_Destroyed && type.IsInstanceOfType(o)).ToArray();

        /// <summary>
        /// This does nothing here. Unity frees assets that are no longer referenced and returns an
        /// AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }

    // Local files only (file:// or a plain path), read at once; http(s) answers with an error.
    public class WWW
    {
        readonly string m_Path;
        byte[] m_Bytes;
        Texture2D m_Texture;
        AssetBundle m_Bundle;

        /// <summary>
        /// Unity's WWW downloads http and https URLs in the background. Here those URLs only set
        /// error, and a local file is read in full before the constructor returns, so isDone is
        /// always true.
        /// </summary>
        public WWW(string url)
        {
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            { error = "no network"; return; }
            m_Path = url.StartsWith("file://", StringComparison.OrdinalIgnoreCase) ? url.Substring(7) : url;
            try { m_Bytes = File.ReadAllBytes(m_Path); }
            catch (Exception) { error = "Couldn't open file " + m_Path; }
        }

        internal bool isDone => true;
        public string error { get; private set; }

        public string text
        {
            get
            {
                if (m_Bytes == null) return "";
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }

        public Texture2D texture
        {
            get
            {
                if (m_Texture == null)
                {
                    m_Texture = new Texture2D(2, 2);
                    if (m_Bytes != null) m_Texture.LoadImage(m_Bytes);
                }
                return m_Texture;
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (m_Bundle == null && m_Bytes != null)
                {
                    try { m_Bundle = AssetBundle.Read(text, Path.GetDirectoryName(Path.GetFullPath(m_Path)), Path.GetFileNameWithoutExtension(m_Path)); }
                    catch (Exception e) { Console.WriteLine("log: The asset bundle '" + m_Path + "' can't be loaded: " + e.Message); }
                }
                return m_Bundle;
            }
        }

        public static string EscapeURL(string s) => System.Net.WebUtility.UrlEncode(s);
    }

    public sealed class AssetBundle : Object
    {
        GameObject m_Holder;
        readonly List<Object> m_Objects = new List<Object>();

        public Object mainAsset { get; private set; }

        public Object[] LoadAll() => m_Objects.FindAll(o => o).ToArray();

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (var o in m_Objects) DestroyNow(o);
                DestroyNow(m_Holder);
            }
            m_Objects.Clear();
            DestroyNow(this);
        }

        static float[] Floats(string s) => Array.ConvertAll((s ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries), x => float.Parse(x, CultureInfo.InvariantCulture));
        static int[] Ints(string s) => Array.ConvertAll((s ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries), x => int.Parse(x, CultureInfo.InvariantCulture));
        static Vector3 V3(string s, Vector3 def) { var f = Floats(s); return f.Length == 3 ? new Vector3(f[0], f[1], f[2]) : def; }

        internal static AssetBundle Read(string xml, string dir, string name)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            var rootEl = doc.DocumentElement?["GameObject"] ?? throw new FormatException("no GameObject in the bundle");
            var ab = new AssetBundle { name = name };
            GameObject.s_AssetMode = true;
            try
            {
                ab.m_Holder = new GameObject("AssetBundle " + name) { active = false };
                var r = new Reader { bundle = ab, dir = dir };
                var go = r.ReadGameObject(rootEl, ab.m_Holder.transform);
                ab.mainAsset = go;
            }
            finally { GameObject.s_AssetMode = false; }
            return ab;
        }

        sealed class Reader
        {
            public AssetBundle bundle;
            public string dir;
            readonly Dictionary<string, Mesh> meshes = new Dictionary<string, Mesh>();
            readonly Dictionary<string, Material> materials = new Dictionary<string, Material>();
            readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();

            public GameObject ReadGameObject(XmlElement e, Transform parent)
            {
                var go = new GameObject(e.GetAttribute("name"));
                bundle.m_Objects.Add(go);
                if (e.HasAttribute("tag")) go.tag = e.GetAttribute("tag");
                if (e.HasAttribute("layer")) go.layer = int.Parse(e.GetAttribute("layer"), CultureInfo.InvariantCulture);
                if (e.GetAttribute("active") == "0") go.m_Active = false;
                go.transform.SetParentRaw(parent);
                var mats = new List<Material>();
                foreach (XmlNode n in e.ChildNodes)
                {
                    if (n is not XmlElement c) continue;
                    switch (c.Name)
                    {
                        case "Transform":
                            var q = Floats(c.GetAttribute("r"));
                            go.transform.SetLocal(V3(c.GetAttribute("p"), Vector3.zero),
                                q.Length == 4 ? new Quaternion { x = q[0], y = q[1], z = q[2], w = q[3] } : Quaternion.identity, V3(c.GetAttribute("s"), Vector3.one));
                            break;
                        case "Mesh": go.AddComponent<MeshFilter>().mesh = ReadMesh(c); break;
                        case "Material": mats.Add(ReadMaterial(c)); break;
                        case "Component": go.AddComponent(c.GetAttribute("type")); break;
                        case "GameObject": ReadGameObject(c, go.transform); break;
                    }
                }
                if (mats.Count > 0) (go.GetComponent<MeshRenderer>() ?? go.AddComponent<MeshRenderer>()).sharedMaterials = mats.ToArray();
                return go;
            }

            Mesh ReadMesh(XmlElement c)
            {
                string n = c.GetAttribute("name");
                if (meshes.TryGetValue(n, out var old) && c.Attributes.Count == 1) return old;
                var m = new Mesh { name = n };
                var v = Floats(c.GetAttribute("v"));
                var verts = new Vector3[v.Length / 3];
                for (int i = 0; i < verts.Length; i++) verts[i] = new Vector3(v[3 * i], v[3 * i + 1], v[3 * i + 2]);
                m.vertices = verts;
                var nf = Floats(c.GetAttribute("n"));
                if (nf.Length == v.Length && nf.Length > 0)
                {
                    var ns = new Vector3[verts.Length];
                    for (int i = 0; i < ns.Length; i++) ns[i] = new Vector3(nf[3 * i], nf[3 * i + 1], nf[3 * i + 2]);
                    m.normals = ns;
                }
                var uf = Floats(c.GetAttribute("uv"));
                if (uf.Length == verts.Length * 2 && uf.Length > 0)
                {
                    var uv = new Vector2[verts.Length];
                    for (int i = 0; i < uv.Length; i++) uv[i] = new Vector2(uf[2 * i], uf[2 * i + 1]);
                    m.uv = uv;
                }
                var subs = new List<int[]>();
                if (c.HasAttribute("tris")) subs.Add(Ints(c.GetAttribute("tris")));
                for (int i = 0; c.HasAttribute("tris" + i); i++) subs.Add(Ints(c.GetAttribute("tris" + i)));
                m.subMeshCount = Math.Max(1, subs.Count);
                for (int i = 0; i < subs.Count; i++) m.SetTriangles(subs[i], i);
                meshes[n] = m;
                bundle.m_Objects.Add(m);
                return m;
            }

            Material ReadMaterial(XmlElement c)
            {
                string n = c.GetAttribute("name");
                if (materials.TryGetValue(n, out var old) && c.Attributes.Count == 1) return old;
                var sh = Shader.Find(c.HasAttribute("shader") ? c.GetAttribute("shader") : "Diffuse") ?? Shader.Find("Diffuse");
                var mat = new Material(sh) { name = n };
                var col = Floats(c.GetAttribute("color"));
                if (col.Length >= 3) mat.color = new Color(col[0], col[1], col[2], col.Length > 3 ? col[3] : 1f);
                string tex = c.GetAttribute("tex");
                if (tex != "")
                {
                    if (!textures.TryGetValue(tex, out var t))
                    {
                        t = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(tex) };
                        string p = Path.Combine(dir, tex);
                        if (File.Exists(p)) t.LoadImage(File.ReadAllBytes(p));
                        textures[tex] = t;
                        bundle.m_Objects.Add(t);
                    }
                    mat.SetTexture("_MainTex", t);
                }
                materials[n] = mat;
                bundle.m_Objects.Add(mat);
                return mat;
            }
        }
    }
}
