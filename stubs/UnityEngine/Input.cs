// Stand-in for the Unity engine API (UnityEngine.Input, KeyCode, DeviceOrientation): mouse buttons, keys and device
// orientation, fed by the host or a test. Hooks: SimulateTap (button down on the next frame at that point, up the
// frame after), SimulateDrag (the same with the pointer moved while held), SimulateKeyDown (GetKeyDown true for the next
// frame), settable mousePosition and deviceOrientation.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum DeviceOrientation
    {
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4
    }

    public enum KeyCode
    {
        Space = 32,
        Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52,
        D = 100, Q = 113, R = 114
    }

    public static class Input
    {
        struct Tap
        {
            internal Vector3 m_Position;
            internal int m_Button;
            internal Vector3 m_Step;
            internal int m_Frames;
        }

        static bool[] s_Down = new bool[3];
        static bool[] s_Up = new bool[3];
        static bool[] s_Held = new bool[3];
        static List<int> s_ReleaseNextFrame = new List<int>();
        static Queue<Tap> s_Taps = new Queue<Tap>();
        static Tap s_Drag; // the drag in progress: its pointer step and frames left
        static HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
        static List<KeyCode> s_KeysNextFrame = new List<KeyCode>();

        public static Vector3 mousePosition { get; set; }
        public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.Portrait;

        public static bool GetMouseButtonDown(int button) { return button >= 0 && button < 3 && s_Down[button]; }
        public static bool GetMouseButtonUp(int button) { return button >= 0 && button < 3 && s_Up[button]; }
        public static bool GetKeyDown(KeyCode key) { return s_KeysDown.Contains(key); }

        // Test/host hook: the button goes down on the next frame at screenPosition and up on the frame after.
        public static void SimulateTap(Vector3 screenPosition, int button = 0)
        {
            Tap tap = new Tap();
            tap.m_Position = screenPosition;
            tap.m_Button = button;
            s_Taps.Enqueue(tap);
        }

        // Test/host hook: like a finger: button 0 goes down on the next frame at screenPosition, the pointer moves by move
        // over the given frames with the button held, and the button goes up on the frame after.
        public static void SimulateDrag(Vector3 screenPosition, Vector3 move, int frames)
        {
            Tap drag = new Tap();
            drag.m_Position = screenPosition;
            drag.m_Step = move / frames;
            drag.m_Frames = frames;
            s_Taps.Enqueue(drag);
        }

        // Test/host hook: GetKeyDown(key) is true for the next frame.
        public static void SimulateKeyDown(KeyCode key)
        {
            s_KeysNextFrame.Add(key);
        }

        internal static void BeginFrame()
        {
            for (int i = 0; i < 3; i++)
            {
                s_Down[i] = false;
                s_Up[i] = false;
            }
            foreach (int b in s_ReleaseNextFrame)
            {
                s_Up[b] = true;
                s_Held[b] = false;
            }
            s_ReleaseNextFrame.Clear();
            if (s_Drag.m_Frames > 0)
            {
                mousePosition += s_Drag.m_Step;
                if (--s_Drag.m_Frames == 0)
                    s_ReleaseNextFrame.Add(0);
            }
            else if (s_Taps.Count > 0)
            {
                Tap tap = s_Taps.Peek();
                int b = tap.m_Button;
                if (b >= 0 && b < 3 && !s_Up[b])
                {
                    s_Taps.Dequeue();
                    mousePosition = tap.m_Position;
                    s_Down[b] = true;
                    s_Held[b] = true;
                    s_Drag = tap;
                    if (tap.m_Frames == 0)
                        s_ReleaseNextFrame.Add(b);
                }
                else if (b < 0 || b >= 3)
                {
                    s_Taps.Dequeue();
                }
            }
            s_KeysDown.Clear();
            foreach (KeyCode k in s_KeysNextFrame) s_KeysDown.Add(k);
            s_KeysNextFrame.Clear();
        }

        internal static void Reset()
        {
            for (int i = 0; i < 3; i++)
            {
                s_Down[i] = false;
                s_Up[i] = false;
                s_Held[i] = false;
            }
            s_ReleaseNextFrame.Clear();
            s_Taps.Clear();
            s_Drag = new Tap();
            s_KeysDown.Clear();
            s_KeysNextFrame.Clear();
            mousePosition = Vector3.zero;
            deviceOrientation = DeviceOrientation.Portrait;
        }
    }
}
