// Stand-in for the Unity engine API (UnityEngine.SystemInfo, OperatingSystemFamily, DeviceType): the fixed values
// of a plain Android phone.
namespace UnityEngine
{
    public enum OperatingSystemFamily
    {
        Other = 0
    }

    public enum DeviceType
    {
        Handheld = 1
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Each property returns a fixed value, whereas Unity reads these from the device the game
        /// runs on.
        /// </summary>
        public static string operatingSystem { get { return "Android OS 10 / API-29 (QKQ1.190910.002)"; } }
        public static OperatingSystemFamily operatingSystemFamily { get { return OperatingSystemFamily.Other; } }
        public static float batteryLevel { get { return 0.8f; } }
        public static string processorType { get { return "ARM64 FP ASIMD AES"; } }
        public static int processorCount { get { return 8; } }
        public static int systemMemorySize { get { return 3734; } }
        public static string deviceName { get { return "Phone"; } }
        public static string deviceModel { get { return "Generic Android Phone"; } }
        public static DeviceType deviceType { get { return DeviceType.Handheld; } }
        public static string graphicsDeviceName { get { return "Adreno (TM) 618"; } }
        public static string graphicsDeviceVersion { get { return "OpenGL ES 3.2"; } }
        public static int graphicsMemorySize { get { return 1024; } }
    }
}
