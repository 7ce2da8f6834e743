// Stand-in for the Unity engine (UnityEngine): a plain replacement with only the members this project calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly string[] s_Known =
        {
            "Diffuse", "Specular", "Bumped Diffuse", "Bumped Specular", "VertexLit", "Flatshade",
            "Transparent/Diffuse", "Transparent/Specular", "Transparent/Bumped Diffuse", "Transparent/Bumped Specular",
            "Transparent Specular DoubleSided",
            "Transparent/Cutout/Diffuse", "Transparent/Cutout/Specular", "Transparent/Cutout/Bumped Diffuse", "Transparent/Cutout/Bumped Specular",
            "Self-Illumin/Diffuse", "Self-Illumin/Specular", "Self-Illumin/Bumped Diffuse", "Self-Illumin/Bumped Specular",
            "Reflective/Diffuse", "Reflective/Specular", "Reflective/Bumped Diffuse", "Reflective/Bumped Specular",
        };

        // The material properties the shader declares.
        internal readonly HashSet<string> m_Properties = new HashSet<string>();

        /// <summary>
        /// Properties come from fixed rules on the shader name, whereas Unity reads them from the
        /// shader itself; "Transparent/Cutout/Bumped Specular", for example, gets _Color, _MainTex,
        /// _SpecColor, _Shininess, _BumpMap and _Cutoff here.
        /// </summary>
        Shader(string name)
        {
            this.name = name;
            m_Properties.Add("_Color");
            m_Properties.Add("_MainTex");
            if (name == "Flatshade") { m_Properties.Remove("_MainTex"); return; }
            if (name == "VertexLit") { m_Properties.UnionWith(new[] { "_SpecColor", "_Emission", "_Shininess" }); return; }
            if (name.Contains("Specular")) { m_Properties.Add("_SpecColor"); m_Properties.Add("_Shininess"); }
            if (name.Contains("Bumped")) m_Properties.Add("_BumpMap");
            if (name.Contains("Cutout")) m_Properties.Add("_Cutoff");
            if (name.StartsWith("Self-Illumin/")) m_Properties.Add("_Illum");
            if (name.StartsWith("Reflective/")) { m_Properties.Add("_Cube"); m_Properties.Add("_ReflectColor"); }
        }

        // A shared shader for the names the project uses; null for any other name.
        public static Shader Find(string name)
        {
            if (name == null || Array.IndexOf(s_Known, name) < 0) return null;
            if (!s_Shaders.TryGetValue(name, out var s) || s == null) s_Shaders[name] = s = new Shader(name);
            return s;
        }
    }

    public partial class Material : Object
    {
        Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
        Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

        public bool HasProperty(string propertyName) => shader != null && propertyName != null && shader.m_Properties.Contains(propertyName);

        public Color GetColor(string propertyName)
        {
            if (m_Colors.TryGetValue(propertyName, out var c)) return c;
            switch (propertyName)
            {
                case "_Color": return Color.white;
                case "_SpecColor": return new Color(0.5f, 0.5f, 0.5f, 1f);
                case "_ReflectColor": return new Color(1f, 1f, 1f, 0.5f);
                default: return new Color(0f, 0f, 0f, 0f);
            }
        }
        public void SetColor(string propertyName, Color color) => m_Colors[propertyName] = color;

        public float GetFloat(string propertyName)
        {
            if (m_Floats.TryGetValue(propertyName, out var f)) return f;
            return propertyName == "_Shininess" ? 0.078125f : propertyName == "_Cutoff" ? 0.5f : 0f;
        }
        public void SetFloat(string propertyName, float value) => m_Floats[propertyName] = value;

        public Texture GetTexture(string propertyName) => m_Textures.TryGetValue(propertyName, out var t) ? t : null;
        public void SetTexture(string propertyName, Texture texture) => m_Textures[propertyName] = texture;

        public Vector2 GetTextureOffset(string propertyName) => m_Offsets.TryGetValue(propertyName, out var v) ? v : new Vector2(0f, 0f);
        public void SetTextureOffset(string propertyName, Vector2 offset) => m_Offsets[propertyName] = offset;
        public Vector2 GetTextureScale(string propertyName) => m_Scales.TryGetValue(propertyName, out var v) ? v : new Vector2(1f, 1f);
        public void SetTextureScale(string propertyName, Vector2 scale) => m_Scales[propertyName] = scale;

        // Copies every property value; the shader and name stay.
        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_Colors = new Dictionary<string, Color>(mat.m_Colors);
            m_Floats = new Dictionary<string, float>(mat.m_Floats);
            m_Textures = new Dictionary<string, Texture>(mat.m_Textures);
            m_Offsets = new Dictionary<string, Vector2>(mat.m_Offsets);
            m_Scales = new Dictionary<string, Vector2>(mat.m_Scales);
        }

        /// <summary>
        /// Always returns true and activates nothing. In Unity, SetPass sets up the given pass for
        /// rendering and can return false when nothing should be drawn.
        /// </summary>
        public bool SetPass(int pass) => true;
    }
}
