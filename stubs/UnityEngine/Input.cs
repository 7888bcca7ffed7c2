// Stand-in for Unity's legacy input (UnityEngine.Input, KeyCode): reads the same control states as the Input
// System stand-in (KeyCode.Space is "<Keyboard>/space"); KeyDown and KeyUp mean this frame.
using System;
using System.Linq;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    /// <summary>Unity's key codes, with Unity's numbers: printable keys are their lowercase ASCII code.</summary>
    public enum KeyCode
    {
        Space = 32,
        Period = 46,
        Semicolon = 59,
        Equals = 61,
        A = 97, D = 100, H = 104, P = 112, T = 116, W = 119,
        PageUp = 280,
        PageDown = 281,
    }

    public static class Input
    {
        static InputControl Key(KeyCode key)
        {
            int code = (int)key;
            string name = key switch
            {
                KeyCode.Space => "space",
                KeyCode.Period => "period",
                KeyCode.Semicolon => "semicolon",
                KeyCode.Equals => "equals",
                KeyCode.PageUp => "pageUp",
                KeyCode.PageDown => "pageDown",
                _ when code == ',' => "comma",
                _ when code == '/' => "slash",
                _ when code == '-' => "minus",
                _ when (code >= 'a' && code <= 'z') || (code >= '0' && code <= '9') => ((char)code).ToString(),
                _ => null
            };
            return name == null ? null : Keyboard.current.Find(name);
        }
        static InputControl Key(string name)
        {
            if (name != null && name.Length == 1) return Key((KeyCode)char.ToLowerInvariant(name[0]));
            throw new ArgumentException($"Input Key named: {name} is unknown");
        }

        public static bool GetKey(KeyCode key) => Key(key)?.IsPressed() ?? false;
        public static bool GetKey(string name) => Key(name)?.IsPressed() ?? false;
        public static bool GetKeyDown(KeyCode key) => Key(key)?.pressedFrame == Time.frameCount;
        public static bool GetKeyUp(KeyCode key) => Key(key)?.releasedFrame == Time.frameCount;

        /// <summary>A button of any device went down this frame.</summary>
        public static bool anyKeyDown => InputSystem.InputSystem.devices.Any(d => d.allControls.Any(c => c.isButton && c.pressedFrame == Time.frameCount));
        /// <summary>The characters typed this frame, in order.</summary>
        public static string inputString => new string(InputRuntime.typed.Where(t => t.frame == Time.frameCount).Select(t => t.c).ToArray());
        public static Vector3 mousePosition => Mouse.current.position.ReadValue();

        /// <summary>"Mouse X" and "Mouse Y": the mouse's motion this frame at the default sensitivity, 0.1.</summary>
        public static float GetAxis(string axisName)
        {
            var delta = Mouse.current.Find("delta").ReadVector();
            switch (axisName)
            {
                case "Mouse X": return delta.x * 0.1f;
                case "Mouse Y": return delta.y * 0.1f;
                default: throw new ArgumentException($"Input Axis {axisName} is not setup.");
            }
        }
    }
}
