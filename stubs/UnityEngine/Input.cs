// Stand-in for the Unity engine (UnityEngine.Input): nothing is pressed unless a caller sets it with the stand-in's
// setters; "Down"/"Up" hold for the frame after the change (EngineLoop clears them at the end of each frame).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>(), keysUp = new HashSet<KeyCode>();
        static readonly HashSet<string> buttons = new HashSet<string>(), buttonsDown = new HashSet<string>(), buttonsUp = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static string[] joysticks = new string[0];

        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static string inputString { get; set; } = "";

        // ---- stand-in setters ----
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed && keys.Add(key)) keysDown.Add(key);
            else if (!pressed && keys.Remove(key)) keysUp.Add(key);
        }

        public static void SetButton(string buttonName, bool pressed)
        {
            if (pressed && buttons.Add(buttonName)) buttonsDown.Add(buttonName);
            else if (!pressed && buttons.Remove(buttonName)) buttonsUp.Add(buttonName);
        }

        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
        public static void SetMouseButton(int button, bool pressed) { SetKey(KeyCode.Mouse0 + button, pressed); }
        public static void SetJoystickNames(params string[] names) { joysticks = names ?? new string[0]; }

        // ---- engine API ----
        public static bool GetKey(KeyCode key) { return keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return keysUp.Contains(key); }
        /// <summary>
        /// A button name that was never set reads as not pressed here, unlike Unity, which throws
        /// for a button that is not set up.
        /// </summary>
        public static bool GetButton(string buttonName) { return buttons.Contains(buttonName); }
        public static bool GetButtonDown(string buttonName) { return buttonsDown.Contains(buttonName); }
        public static bool GetButtonUp(string buttonName) { return buttonsUp.Contains(buttonName); }
        /// <summary>
        /// An axis that was never set gives 0 here, unlike Unity, which throws for an axis that is
        /// not set up.
        /// </summary>
        public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }
        /// <summary>
        /// Returns exactly the value GetAxis gives, whereas Unity smooths GetAxis for key and
        /// joystick axes and leaves GetAxisRaw unsmoothed.
        /// </summary>
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }
        public static bool anyKey { get { return keys.Count > 0 || buttons.Count > 0; } }
        public static bool anyKeyDown { get { return keysDown.Count > 0 || buttonsDown.Count > 0; } }
        public static string[] GetJoystickNames() { return (string[])joysticks.Clone(); }

        internal static void EndFrame()
        {
            keysDown.Clear(); keysUp.Clear(); buttonsDown.Clear(); buttonsUp.Clear();
            inputString = "";
            mouseScrollDelta = Vector2.zero;
        }

        internal static void Reset()
        {
            EndFrame();
            keys.Clear(); buttons.Clear(); axes.Clear();
            joysticks = new string[0];
            mousePosition = Vector3.zero;
        }
    }
}
