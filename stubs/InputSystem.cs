// Stand-in for Unity's Input System package: the keyboard, whose presses the host makes.
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum Key { None, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12 }

    public class KeyControl
    {
        public bool wasPressedThisFrame { get; internal set; }
    }

    public class Keyboard
    {
        public static readonly Keyboard current = new Keyboard();
        internal readonly HashSet<Key> down = new HashSet<Key>();

        public KeyControl this[Key k] => new KeyControl { wasPressedThisFrame = down.Contains(k) };

        // The host's press through the Input System, seen during the next frame only.
        public void Press(Key k) => down.Add(k);
    }
}
