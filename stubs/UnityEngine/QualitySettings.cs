// Stand-in for the Unity engine (UnityEngine): QualitySettings and RenderSettings, values kept.
namespace UnityEngine
{
    public static class QualitySettings
    {
        static int s_Level = 2;

        public static string[] names { get; } = new string[] { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };

        public static int GetQualityLevel() { return s_Level; }
        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            // Only the index changes here; no settings of the level are applied and
            // applyExpensiveChanges is ignored, unlike Unity.
            if (index < 0 || index >= names.Length) return;
            s_Level = index;
        }
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; } = 0f;
        public static float fogEndDistance { get; set; } = 300f;
    }
}
