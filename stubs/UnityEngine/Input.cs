// Stand-in for the Unity engine (UnityEngine): Input (keys, mouse, touches, sensors) fed only by the host through EngineLoop; nothing pressed otherwise.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public enum TouchType
    {
        Direct = 0,
        Indirect = 1,
        Stylus = 2
    }

    public enum DeviceOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        FaceUp = 5,
        FaceDown = 6
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 rawPosition { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
        public float pressure { get; set; }
        public float maximumPossiblePressure { get; set; }
        public TouchType type { get; set; }
        public float altitudeAngle { get; set; }
        public float azimuthAngle { get; set; }
        public float radius { get; set; }
        public float radiusVariance { get; set; }
    }

    public class Gyroscope
    {
        internal Quaternion m_Attitude = Quaternion.identity;

        public bool enabled { get; set; }
        public Quaternion attitude { get { return m_Attitude; } }
        /// <summary>
        /// Rotation rates and user acceleration are always zero and gravity is a fixed
        /// straight-down vector in this stub, unlike Unity, which reads them from the device
        /// gyroscope.
        /// </summary>
        public Vector3 rotationRate { get { return Vector3.zero; } }
        public Vector3 rotationRateUnbiased { get { return Vector3.zero; } }
        public Vector3 gravity { get { return new Vector3(0f, -1f, 0f); } }
        public Vector3 userAcceleration { get { return Vector3.zero; } }
        public float updateInterval { get; set; } = 1f / 60f;
    }

    public class Compass
    {
        public bool enabled { get; set; }
        public float magneticHeading { get { return 0f; } }
        public float trueHeading { get { return 0f; } }
        public float headingAccuracy { get { return 0f; } }
        public Vector3 rawVector { get { return Vector3.zero; } }
        public double timestamp { get { return Time.realtimeSinceStartup; } }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        private static readonly List<KeyValuePair<KeyCode, bool>> s_PendingKeys = new List<KeyValuePair<KeyCode, bool>>();
        private static readonly bool[] s_MouseHeld = new bool[7];
        private static readonly bool[] s_MouseDown = new bool[7];
        private static readonly bool[] s_MouseUp = new bool[7];
        private static readonly List<KeyValuePair<int, bool>> s_PendingMouse = new List<KeyValuePair<int, bool>>();
        private static List<Touch> s_Touches = new List<Touch>();
        private static Touch[] s_PendingTouches;
        internal static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        internal static Vector3 s_MousePosition;
        internal static Vector3 s_Acceleration = new Vector3(0f, 0f, -1f);
        internal static DeviceOrientation s_DeviceOrientation = DeviceOrientation.LandscapeLeft;
        private static Gyroscope s_Gyro = new Gyroscope();
        private static Compass s_Compass = new Compass();

        internal static void ResetAll()
        {
            s_Held.Clear(); s_Down.Clear(); s_Up.Clear(); s_PendingKeys.Clear();
            Array.Clear(s_MouseHeld, 0, 7); Array.Clear(s_MouseDown, 0, 7); Array.Clear(s_MouseUp, 0, 7);
            s_PendingMouse.Clear();
            s_Touches = new List<Touch>();
            s_PendingTouches = null;
            s_Axes.Clear();
            s_MousePosition = Vector3.zero;
            s_Acceleration = new Vector3(0f, 0f, -1f);
            s_DeviceOrientation = DeviceOrientation.LandscapeLeft;
            s_Gyro = new Gyroscope();
            s_Compass = new Compass();
            multiTouchEnabled = true;
            simulateMouseWithTouches = true;
            compensateSensors = true;
        }

        internal static void QueueKey(KeyCode key, bool pressed) { s_PendingKeys.Add(new KeyValuePair<KeyCode, bool>(key, pressed)); }
        internal static void QueueMouseButton(int button, bool pressed) { s_PendingMouse.Add(new KeyValuePair<int, bool>(button, pressed)); }
        internal static void QueueTouches(Touch[] touches) { s_PendingTouches = touches ?? new Touch[0]; }

        /// <summary>Applies what the host set since the last frame.</summary>
        internal static void BeginFrame()
        {
            foreach (KeyValuePair<KeyCode, bool> k in s_PendingKeys)
            {
                if (k.Value && s_Held.Add(k.Key)) s_Down.Add(k.Key);
                else if (!k.Value && s_Held.Remove(k.Key)) s_Up.Add(k.Key);
            }
            s_PendingKeys.Clear();
            foreach (KeyValuePair<int, bool> m in s_PendingMouse)
            {
                if (m.Key < 0 || m.Key >= 7) continue;
                if (m.Value && !s_MouseHeld[m.Key]) { s_MouseHeld[m.Key] = true; s_MouseDown[m.Key] = true; }
                else if (!m.Value && s_MouseHeld[m.Key]) { s_MouseHeld[m.Key] = false; s_MouseUp[m.Key] = true; }
            }
            s_PendingMouse.Clear();
            if (s_PendingTouches != null)
            {
                s_Touches = new List<Touch>(s_PendingTouches);
                s_PendingTouches = null;
            }
        }

        /// <summary>Down/up last one frame; touches that began become stationary, ended ones go away.</summary>
        internal static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            Array.Clear(s_MouseDown, 0, 7);
            Array.Clear(s_MouseUp, 0, 7);
            List<Touch> next = new List<Touch>();
            foreach (Touch t in s_Touches)
            {
                if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) continue;
                Touch n = t;
                n.phase = TouchPhase.Stationary;
                n.deltaPosition = Vector2.zero;
                next.Add(n);
            }
            s_Touches = next;
        }

        public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
        /// <summary>
        /// An unknown or null name gives false here, unlike Unity, which throws an
        /// ArgumentException for a key name it does not know.
        /// </summary>
        public static bool GetKey(string name) { KeyCode k; return TryKey(name, out k) && GetKey(k); }
        public static bool GetKeyDown(string name) { KeyCode k; return TryKey(name, out k) && GetKeyDown(k); }
        public static bool GetKeyUp(string name) { KeyCode k; return TryKey(name, out k) && GetKeyUp(k); }

        private static bool TryKey(string name, out KeyCode k)
        {
            k = default(KeyCode);
            return name != null && Enum.TryParse(name.Replace(" ", ""), true, out k);
        }

        public static bool anyKey { get { return s_Held.Count > 0 || Array.IndexOf(s_MouseHeld, true) >= 0; } }
        public static bool anyKeyDown { get { return s_Down.Count > 0 || Array.IndexOf(s_MouseDown, true) >= 0; } }

        public static bool GetMouseButton(int button) { return button >= 0 && button < 7 && s_MouseHeld[button]; }
        public static bool GetMouseButtonDown(int button) { return button >= 0 && button < 7 && s_MouseDown[button]; }
        public static bool GetMouseButtonUp(int button) { return button >= 0 && button < 7 && s_MouseUp[button]; }

        public static Vector3 mousePosition { get { return s_MousePosition; } }
        /// <summary>
        /// Scroll is always zero and no mouse is ever reported present here, while Unity reports
        /// the real mouse and its wheel.
        /// </summary>
        public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }
        public static bool mousePresent { get { return false; } }

        /// <summary>
        /// An axis the host never set reads 0 here, unlike Unity, which throws an ArgumentException
        /// for an axis not set up in the Input Manager.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            float v;
            return axisName != null && s_Axes.TryGetValue(axisName, out v) ? v : 0f;
        }

        /// <summary>
        /// Gives the same value as GetAxis, with no separate unsmoothed reading as in Unity.
        /// </summary>
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
        /// <summary>
        /// Buttons are never pressed in this stub, whatever the name, unlike Unity, which reads
        /// virtual buttons from the Input Manager.
        /// </summary>
        public static bool GetButton(string buttonName) { return false; }
        public static bool GetButtonDown(string buttonName) { return false; }
        public static bool GetButtonUp(string buttonName) { return false; }

        public static int touchCount { get { return s_Touches.Count; } }
        public static Touch[] touches { get { return s_Touches.ToArray(); } }

        public static Touch GetTouch(int index)
        {
            if (index < 0 || index >= s_Touches.Count) throw new ArgumentException("Index out of bounds.");
            return s_Touches[index];
        }

        public static bool touchSupported { get { return true; } }
        public static bool multiTouchEnabled { get; set; } = true;
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static bool compensateSensors { get; set; } = true;

        public static Vector3 acceleration { get { return s_Acceleration; } }
        /// <summary>
        /// Always 0 here, unlike Unity, which counts the accelerometer events of the last frame.
        /// </summary>
        public static int accelerationEventCount { get { return 0; } }
        public static DeviceOrientation deviceOrientation { get { return s_DeviceOrientation; } }
        public static Gyroscope gyro { get { return s_Gyro; } }
        public static Compass compass { get { return s_Compass; } }

        public static void ResetInputAxes()
        {
            s_Axes.Clear();
            s_Held.Clear();
            Array.Clear(s_MouseHeld, 0, 7);
        }
    }
}
