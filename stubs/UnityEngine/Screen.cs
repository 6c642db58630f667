// Stand-in for the Unity engine (UnityEngine): Screen (size, dpi, orientation, sleep timeout) and its enums.
namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        Landscape = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        /// <summary>
        /// The size starts at 1280 by 720 and changes only through SetResolution. Unity reports the
        /// device's real screen size.
        /// </summary>
        private static int s_Width = 1280;
        private static int s_Height = 720;

        internal static void ResetAll()
        {
            s_Width = 1280;
            s_Height = 720;
            dpi = 320f;
            orientation = ScreenOrientation.LandscapeLeft;
            sleepTimeout = SleepTimeout.SystemSetting;
            fullScreen = true;
            autorotateToPortrait = false;
            autorotateToPortraitUpsideDown = false;
            autorotateToLandscapeLeft = true;
            autorotateToLandscapeRight = true;
        }

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
        public static float dpi { get; private set; } = 320f;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        public static bool fullScreen { get; set; } = true;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; } = true;
        public static bool autorotateToLandscapeRight { get; set; } = true;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            if (width > 0) s_Width = width;
            if (height > 0) s_Height = height;
            fullScreen = fullscreen;
        }

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            // The refresh rate is ignored here.
            SetResolution(width, height, fullscreen);
        }
    }
}
