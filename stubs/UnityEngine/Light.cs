// Stand-in for the Unity engine (UnityEngine): a plain replacement with only the members this project calls.
namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }

    public partial class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; } = LightShadows.None;
        public int cullingMask { get; set; } = -1;
        public Texture cookie { get; set; }
    }
}
