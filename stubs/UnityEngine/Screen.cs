// Stand-in for the Unity engine (UnityEngine.Screen): a 1280 x 720 screen; SetResolution changes its size.
namespace UnityEngine
{
    public sealed class Screen
    {
        internal static int s_Width = 1280;
        internal static int s_Height = 720;
        static bool s_FullScreen = true;

        internal static void Reset()
        {
            s_Width = 1280; s_Height = 720; s_FullScreen = true;
            sleepTimeout = SleepTimeout.SystemSetting;
        }

        public static int width => s_Width;
        public static int height => s_Height;

        public static Resolution currentResolution => new Resolution { width = s_Width, height = s_Height, refreshRate = 60 };

        public static void SetResolution(int width, int height, bool fullscreen) => SetResolution(width, height, fullscreen, 0);

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            if (width > 0) s_Width = width;
            if (height > 0) s_Height = height;
            s_FullScreen = fullscreen;
        }

        public static bool fullScreen { get => s_FullScreen; set => s_FullScreen = value; }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public sealed class SleepTimeout
    {
        public const int SystemSetting = -2;
    }
}
