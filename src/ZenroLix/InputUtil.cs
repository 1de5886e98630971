using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace ZenroLix
{
    /// <summary>
    /// Input that survives per-game changes. IL2CPP games can compile with
    /// "active input handling" set to the new Input System only, and then the
    /// legacy Input.GetKeyDown throws every frame (Unity disables runtime
    /// polling once an exception was thrown from it). All key polling goes
    /// through here instead - legacy first, Input System fallback - so a key
    /// the mod can't read never kills the whole mod.
    /// </summary>
    internal static class InputUtil
    {
        /// <summary>
        /// Latches on the first legacy throw and is never reset, so every later poll reads the
        /// Input System.
        /// </summary>
        private static bool _legacyBroken;

        /// <summary>Set while a modal UI wants keys for itself; a rebind or a
        /// hotkey must not fire across a typing session.</summary>
        public static bool Suppressed;

        /// <summary>KeyCode name -> UnityEngine.KeyCode, fallback on anything odd.</summary>
        public static KeyCode Parse(string name, KeyCode fallback)
        {
            // Trimmed and matched ignoring case; null, blank or unknown names give the fallback.
            return !string.IsNullOrWhiteSpace(name) && Enum.TryParse(name.Trim(), true, out KeyCode k) ? k : fallback;
        }

        /// <summary>
        /// Only these two honour Suppressed; the Raw variants still read keys during a typing
        /// session.
        /// </summary>
        public static bool Down(KeyCode key) => !Suppressed && RawDown(key);
        public static bool Held(KeyCode key) => !Suppressed && RawHeld(key);

        public static bool RawDown(KeyCode key)
        {
            if (!_legacyBroken)
            {
                // A throw sets the flag and falls through, so this same call still answers from
                // the Input System.
                try { return UnityEngine.Input.GetKeyDown(key); }
                catch { _legacyBroken = true; }
            }
            var k = Control(key);
            return k != null && k.wasPressedThisFrame;
        }

        public static bool RawHeld(KeyCode key)
        {
            if (!_legacyBroken)
            {
                try { return UnityEngine.Input.GetKey(key); }
                catch { _legacyBroken = true; }
            }
            var k = Control(key);
            return k != null && k.isPressed;
        }

        public static bool MouseDown(int button)
        {
            if (!_legacyBroken)
            {
                try { return UnityEngine.Input.GetMouseButtonDown(button); }
                catch { _legacyBroken = true; }
            }
            try
            {
                var m = Mouse.current;
                if (m == null) return false;
                // Any button other than 0 reads the right button.
                return button == 0 ? m.leftButton.wasPressedThisFrame : m.rightButton.wasPressedThisFrame;
            }
            catch { return false; }
        }

        public static bool MouseHeld(int button)
        {
            if (!_legacyBroken)
            {
                try { return UnityEngine.Input.GetMouseButton(button); }
                catch { _legacyBroken = true; }
            }
            try
            {
                var m = Mouse.current;
                if (m == null) return false;
                return button == 0 ? m.leftButton.isPressed : m.rightButton.isPressed;
            }
            catch { return false; }
        }

        private static KeyControl Control(KeyCode key)
        {
            try
            {
                var kb = Keyboard.current;
                if (kb == null) return null;
                string n = key.ToString();
                // Legacy and Input System names differ, e.g. Alpha1 becomes Digit1, Keypad5
                // becomes Numpad5, Return becomes Enter, LeftControl becomes LeftCtrl.
                if (n.StartsWith("Alpha")) n = "Digit" + n.Substring(5);
                else if (n.EndsWith("Control")) n = n.Replace("Control", "Ctrl");
                else if (n == "Return") n = "Enter";
                else if (n == "KeypadEnter") n = "NumpadEnter";
                else if (n.StartsWith("Keypad")) n = "Numpad" + n.Substring(6);
                // No Key match, or any failure, gives null, which callers read as not pressed.
                return Enum.TryParse(n, true, out Key k) ? kb[k] : null;
            }
            catch { return null; }
        }
    }
}
