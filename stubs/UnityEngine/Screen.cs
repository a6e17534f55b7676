// Stand-in for the Unity engine API (UnityEngine.Screen, UnityEngine.Resolution): a phone screen of 1080x1920 at
// 60 Hz whose size the host or the game changes with SetResolution.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class Screen
    {
        static int s_Width = 1080;
        static int s_Height = 1920;

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }

        public static Resolution currentResolution
        {
            get
            {
                Resolution r = new Resolution();
                r.width = s_Width;
                r.height = s_Height;
                r.refreshRate = 60;
                return r;
            }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Width = width;
            s_Height = height;
        }

        internal static void Reset()
        {
            s_Width = 1080;
            s_Height = 1920;
        }
    }
}
