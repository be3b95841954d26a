// Stand-in for UnityEngine (Unity engine): Input, the keys, mouse buttons and pointer that the host or a test sets for each frame.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        // What the host set for the next frame, and what this and the previous frame saw.
        internal static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static HashSet<KeyCode> previousKeys = new HashSet<KeyCode>();
        internal static Vector3 pendingMousePosition;
        internal static Vector2 pendingScroll;

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static bool anyKeyDown { get { foreach (KeyCode k in keys) if (!previousKeys.Contains(k)) return true; return false; } }

        public static bool GetKey(KeyCode key) { return keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key) && !previousKeys.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !keys.Contains(key) && previousKeys.Contains(key); }
        public static bool GetKeyDown(string name) { return GetKeyDown(Parse(name)); }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        // Key names as the engine spells them: "a", "1", "space", "left shift", ...
        static KeyCode Parse(string name)
        {
            if (name.Length == 1)
            {
                char c = char.ToLowerInvariant(name[0]);
                return Enum.IsDefined(typeof(KeyCode), (int)c) ? (KeyCode)c : KeyCode.None;
            }
            KeyCode k;
            if (Enum.TryParse(name.Replace(" ", ""), true, out k)) return k;
            throw new ArgumentException("Input Key named: " + name + " is unknown");
        }

        // Moves the host's settings into the frame that starts now.
        internal static void NextFrame()
        {
            HashSet<KeyCode> t = previousKeys;
            previousKeys = keys;
            keys = t;
            keys.Clear();
            keys.UnionWith(pendingKeys);
            mousePosition = pendingMousePosition;
            mouseScrollDelta = pendingScroll;
            pendingScroll = Vector2.zero;
        }

        internal static void Reset()
        {
            pendingKeys.Clear();
            keys.Clear();
            previousKeys.Clear();
            pendingMousePosition = Vector3.zero;
            pendingScroll = Vector2.zero;
            mousePosition = Vector3.zero;
            mouseScrollDelta = Vector2.zero;
        }
    }
}
