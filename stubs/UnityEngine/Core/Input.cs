// Stand-in for the engine's Input: the touches, mouse, axes and tilt that the player loop's
// caller sets (Host.Engine.SetTouch, PressKey and the like) before running a frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4,
    }

    public enum KeyCode
    {
        None = 0,
        Escape = 27,
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
        public int fingerId { get; set; }
    }

    public static class Input
    {
        internal static Touch[] s_Touches = new Touch[0];
        internal static Vector3 s_MousePosition;
        internal static readonly bool[] s_MouseButtons = new bool[3];
        internal static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        internal static Vector3 s_Acceleration;
        internal static string[] s_JoystickNames = new string[0];
        internal static readonly HashSet<KeyCode> s_PendingKeys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();

        /// <summary>Keys pressed since the last frame count as pressed down during this one.</summary>
        internal static void BeginFrame()
        {
            s_KeysDown.Clear();
            s_KeysDown.UnionWith(s_PendingKeys);
            s_PendingKeys.Clear();
        }

        internal static void Reset()
        {
            s_Touches = new Touch[0];
            s_MousePosition = Vector3.zero;
            System.Array.Clear(s_MouseButtons, 0, s_MouseButtons.Length);
            s_Axes.Clear();
            s_Acceleration = Vector3.zero;
            s_PendingKeys.Clear();
            s_KeysDown.Clear();
        }

        public static Touch[] touches
        {
            get { return (Touch[])s_Touches.Clone(); }
        }

        public static Vector3 mousePosition
        {
            get { return s_MousePosition; }
        }

        public static bool GetMouseButton(int button)
        {
            return s_MouseButtons[button];
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_KeysDown.Contains(key);
        }

        public static float GetAxis(string axisName)
        {
            float lValue;
            // An axis name that was never set gives 0 in this stub; Unity throws an
            // ArgumentException for an axis that is not set up in its input settings.
            return s_Axes.TryGetValue(axisName, out lValue) ? lValue : 0f;
        }

        public static Vector3 acceleration
        {
            get { return s_Acceleration; }
        }

        public static string[] GetJoystickNames()
        {
            return (string[])s_JoystickNames.Clone();
        }
    }
}
