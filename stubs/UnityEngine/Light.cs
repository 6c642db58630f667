// Stand-in for the Unity engine (UnityEngine): Light and Projector, keep their settings, light nothing.
namespace UnityEngine
{
    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2,
        Area = 3
    }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = new Color(1f, 0.957f, 0.839f, 1f);
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public int cullingMask { get; set; } = -1;
    }

    public sealed class Projector : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float aspectRatio { get; set; } = 1f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 10f;
        public float nearClipPlane { get; set; } = 0.1f;
        public float farClipPlane { get; set; } = 100f;
        public Material material { get; set; }
    }
}
