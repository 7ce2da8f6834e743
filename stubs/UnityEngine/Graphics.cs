// Stand-in for the Unity engine (UnityEngine): a plain replacement with only the members this project calls.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // Immediate-mode drawing: nothing is drawn.
    public static partial class GL
    {
        public const int LINES = 1;
        public const int TRIANGLES = 4;
        public const int QUADS = 7;
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Color(Color c) { }
        public static void Vertex3(float x, float y, float z) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadPixelMatrix() { }
    }

    public partial class MaterialPropertyBlock { }

    public static partial class Graphics
    {
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties) { }
    }

    public static partial class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
    }

    public enum QualityLevel { Fastest = 0, Fast = 1, Simple = 2, Good = 3, Beautiful = 4, Fantastic = 5 }

    // The player keeps the chosen level in its preferences file for the next start.
    public static partial class QualitySettings
    {
        public static QualityLevel currentLevel
        {
            get => (QualityLevel)PlayerPrefs.GetInt("QualityLevel", (int)QualityLevel.Good);
            set => PlayerPrefs.SetInt("QualityLevel", (int)value);
        }
    }

    public partial class AnimationClip : Object { }

    public partial class AnimationState
    {
        public string name { get; set; }
        internal AnimationClip clip;
    }

    public partial class Animation : Behaviour, IEnumerable
    {
        List<AnimationState> m_States = new List<AnimationState>();

        // A clip added under a name that is already there replaces it.
        public void AddClip(AnimationClip clip, string newName)
        {
            m_States.RemoveAll(s => s.name == newName);
            m_States.Add(new AnimationState { name = newName, clip = clip });
        }

        public IEnumerator GetEnumerator() => m_States.ToArray().GetEnumerator();
    }
}
