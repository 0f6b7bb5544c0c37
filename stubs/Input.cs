// Stand-in for Unity's legacy Input Manager. A host presses a key or button (down for that one
// frame) and sets an axis.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        E,
        Escape
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static readonly HashSet<string> buttonsDown = new HashSet<string>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
        public static bool GetButtonDown(string buttonName) { return buttonsDown.Contains(buttonName); }
        public static float GetAxisRaw(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0f; }

        /// <summary>Host only: the key is down during the next frame.</summary>
        public static void PressKey(KeyCode key) { keysDown.Add(key); }

        /// <summary>Host only: the button is down during the next frame.</summary>
        public static void PressButton(string buttonName) { buttonsDown.Add(buttonName); }

        /// <summary>Host only: the axis keeps this value until set again.</summary>
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

        internal static void EndFrame()
        {
            keysDown.Clear();
            buttonsDown.Clear();
        }

        internal static void Reset()
        {
            EndFrame();
            axes.Clear();
        }
    }
}
