// Stand-in for part of the Unity engine (no rendering, no sound), for running the project's scripts:
// Input (keys, mouse buttons, pointer) as set by the Host; a new state becomes visible at the next frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
    }

    public static class Input
    {
        internal static readonly bool[] pendingButtons = new bool[3];
        internal static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        internal static Vector2 pointer;
        private static readonly bool[] _buttons = new bool[3];
        private static readonly bool[] _previousButtons = new bool[3];
        private static HashSet<KeyCode> _keys = new HashSet<KeyCode>();
        private static HashSet<KeyCode> _previousKeys = new HashSet<KeyCode>();

        /// <summary>The pointer; screen point == world point.</summary>
        public static Vector3 mousePosition => new Vector3(pointer.x, pointer.y, 0);

        public static bool GetMouseButton(int button) => _buttons[button];
        public static bool GetMouseButtonDown(int button) => _buttons[button] && !_previousButtons[button];
        public static bool GetKeyDown(KeyCode key) => _keys.Contains(key) && !_previousKeys.Contains(key);

        internal static void NewFrame()
        {
            for (int i = 0; i < _buttons.Length; i++)
            {
                _previousButtons[i] = _buttons[i];
                _buttons[i] = pendingButtons[i];
            }
            _previousKeys = _keys;
            _keys = new HashSet<KeyCode>(pendingKeys);
        }

        internal static void Release()
        {
            for (int i = 0; i < _buttons.Length; i++)
            {
                pendingButtons[i] = _buttons[i] = _previousButtons[i] = false;
            }
            pendingKeys.Clear();
            _keys.Clear();
            _previousKeys.Clear();
            pointer = Vector2.zero;
        }
    }
}
