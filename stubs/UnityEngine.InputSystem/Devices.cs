// Stand-in for Unity's Input System package (UnityEngine.InputSystem): devices and controls. The host's
// part presses and moves controls by path (Host.Press / Release / Set); each change updates the control,
// makes its device the last one used and drives every enabled action bound to it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.DualShock;

namespace UnityEngine.InputSystem
{
    public class InputControl
    {
        internal enum Kind { Button, Vector, Part }
        internal readonly Kind kind;
        internal readonly string localPath;
        internal readonly InputControl parent;
        internal readonly char text;
        internal bool isButton => kind == Kind.Button || (kind == Kind.Part && parent.buttonParts && name.Length > 1);
        internal bool buttonParts, noisy, resetsEachFrame;
        internal float scalar;
        internal Vector2 vector;
        internal int pressedFrame = -1, releasedFrame = -1, changedFrame = -1;

        internal InputControl(InputDevice device, string localPath, Kind kind, InputControl parent = null, char text = '\0')
        {
            this.device = device; this.localPath = localPath; this.kind = kind; this.parent = parent; this.text = text;
        }

        public InputDevice device { get; }
        public string name => localPath.Substring(localPath.LastIndexOf('/') + 1);
        public string path => "/" + device.name + "/" + localPath;
        public override string ToString() => path;

        /// <summary>Whether the control is actuated at least to the press point.</summary>
        public bool IsPressed() => magnitude >= InputRuntime.PressPoint;

        internal bool isVector => kind == Kind.Vector;
        internal Vector2 ReadVector() => kind == Kind.Vector ? vector : new Vector2(ReadFloat(), 0f);
        internal float ReadFloat()
        {
            if (kind != Kind.Part) return kind == Kind.Vector ? vector.magnitude : scalar;
            var v = parent.vector;
            switch (name)
            {
                case "x": return v.x;
                case "y": return v.y;
                case "up": return Mathf.Max(0f, v.y);
                case "down": return Mathf.Max(0f, -v.y);
                case "left": return Mathf.Max(0f, -v.x);
                default: return Mathf.Max(0f, v.x);
            }
        }
        internal float magnitude => kind == Kind.Vector ? vector.magnitude : Mathf.Abs(ReadFloat());

        internal void Write(object value)
        {
            if (kind == Kind.Vector)
            {
                if (!(value is Vector2 v)) throw new ArgumentException($"Control '{path}' takes a Vector2, not {value}");
                vector = v;
                return;
            }
            float f = value switch
            {
                bool b => b ? 1f : 0f,
                float x => x,
                double d => (float)d,
                int i => i,
                _ => throw new ArgumentException($"Control '{path}' takes a number, not {value}")
            };
            if (kind != Kind.Part) { scalar = f; return; }
            ref var pv = ref parent.vector;
            switch (name)
            {
                case "x": pv.x = f; break;
                case "y": pv.y = f; break;
                case "up": pv.y = f > 0f ? f : Mathf.Min(pv.y, 0f); break;
                case "down": pv.y = f > 0f ? -f : Mathf.Max(pv.y, 0f); break;
                case "left": pv.x = f > 0f ? -f : Mathf.Max(pv.x, 0f); break;
                default: pv.x = f > 0f ? f : Mathf.Min(pv.x, 0f); break;
            }
        }
        internal void Clear() { scalar = 0f; vector = Vector2.zero; pressedFrame = releasedFrame = changedFrame = -1; }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class Vector2Control : InputControl
    {
        internal Vector2Control(InputDevice device, string localPath) : base(device, localPath, Kind.Vector) { }
        public Vector2 ReadValue() => vector;
    }

    public class ButtonControl : InputControl
    {
        internal ButtonControl(InputDevice device, string localPath, char text) : base(device, localPath, Kind.Button, null, text) { }
        /// <summary>Whether the button went down in this frame's input.</summary>
        public bool wasPressedThisFrame => pressedFrame == Time.frameCount;
    }
}

namespace UnityEngine.InputSystem
{
    public class InputDevice
    {
        internal readonly string[] layouts;
        readonly List<InputControl> controls = new List<InputControl>();
        readonly Dictionary<string, InputControl> byPath = new Dictionary<string, InputControl>(StringComparer.OrdinalIgnoreCase);

        internal InputDevice(params string[] layouts) { this.layouts = layouts; name = layouts[0]; }

        public string name { get; }
        public IReadOnlyList<InputControl> allControls => controls;
        public override string ToString() => name;

        internal InputControl Find(string localPath) => byPath.TryGetValue(localPath, out var c) ? c : null;
        internal bool Is(string layout) => layouts.Any(l => string.Equals(l, layout, StringComparison.OrdinalIgnoreCase));

        InputControl Add(InputControl c) { controls.Add(c); byPath[c.localPath] = c; return c; }
        internal InputControl Button(string path, char text = '\0') => Add(new ButtonControl(this, path, text));
        internal Vector2Control Vector(string path, bool buttonParts = false, bool noisy = false, bool resets = false)
        {
            var v = new Vector2Control(this, path) { buttonParts = buttonParts, noisy = noisy, resetsEachFrame = resets };
            Add(v);
            foreach (var part in new[] { "x", "y", "up", "down", "left", "right" })
                Add(new InputControl(this, path + "/" + part, InputControl.Kind.Part, v));
            return v;
        }
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; internal set; }
        public ButtonControl escapeKey => (ButtonControl)Find("escape");
        internal Keyboard() : base("Keyboard")
        {
            for (char c = 'a'; c <= 'z'; c++) Button(c.ToString(), c);
            for (char c = '0'; c <= '9'; c++) Button(c.ToString(), c);
            foreach (var (key, text) in new[] { ("space", ' '), ("enter", '\n'), ("backspace", '\b'), ("period", '.'), ("comma", ','),
                ("slash", '/'), ("backslash", '\\'), ("semicolon", ';'), ("quote", '\''), ("backquote", '`'), ("minus", '-'),
                ("equals", '='), ("leftBracket", '['), ("rightBracket", ']') })
                Button(key, text);
            foreach (var key in new[] { "tab", "escape", "leftShift", "rightShift", "leftCtrl", "rightCtrl", "leftAlt", "rightAlt",
                "upArrow", "downArrow", "leftArrow", "rightArrow", "pageUp", "pageDown", "home", "end", "insert", "delete" })
                Button(key);
        }
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; internal set; }
        public Vector2Control position { get; }
        internal Mouse() : base("Mouse")
        {
            position = Vector("position", noisy: true);
            Vector("delta", noisy: true, resets: true);
            Vector("scroll", resets: true);
            Button("leftButton"); Button("rightButton"); Button("middleButton");
        }
        /// <summary>Moves the pointer; this is not a use of the mouse by the player.</summary>
        public void WarpCursorPosition(Vector2 position) => this.position.vector = position;
    }

    public class Gamepad : InputDevice
    {
        internal Gamepad(params string[] layouts) : base(layouts.Length == 0 ? new[] { "Gamepad" } : layouts)
        {
            foreach (var b in new[] { "buttonSouth", "buttonEast", "buttonWest", "buttonNorth", "leftShoulder", "rightShoulder",
                "leftTrigger", "rightTrigger", "start", "select", "leftStickPress", "rightStickPress" })
                Button(b);
            Vector("dpad", buttonParts: true);
            // Stick values are used as written here, with no dead zone; the Input System's gamepad
            // sticks apply one by default, taking lengths under 0.125 to zero and over 0.925 to
            // one.
            Vector("leftStick"); Vector("rightStick");
        }
    }
}

namespace UnityEngine.InputSystem.DualShock
{
    /// <summary>A PlayStation pad: a Gamepad to every binding, a PSController to the typography helper.
    /// The host reaches it as "&lt;DualShockGamepad&gt;/...".</summary>
    public class DualShockGamepad : Gamepad
    {
        internal DualShockGamepad() : base("DualShockGamepad", "Gamepad") { }
    }
}

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        public static IReadOnlyList<InputDevice> devices => InputRuntime.devices;
    }

    /// <summary>The stand-in's own state: devices, the last device used, enabled actions, open rebinds,
    /// and which frame an input event counts for.</summary>
    internal static class InputRuntime
    {
        /// <summary>
        /// A constant here; in the Input System the press point defaults to 0.5 but comes from
        /// InputSettings, and a pressed button is released only once it falls below three quarters
        /// of it, 0.375, while here anything under 0.5 is a release.
        /// </summary>
        internal const float PressPoint = 0.5f;
        internal static readonly List<InputDevice> devices = new List<InputDevice>();
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();
        internal static readonly List<InputActionRebindingExtensions.RebindingOperation> rebinds = new List<InputActionRebindingExtensions.RebindingOperation>();
        internal static readonly List<(int frame, char c)> typed = new List<(int, char)>();
        internal static InputDevice lastUsed;
        /// <summary>Raised when another device becomes the last one used.</summary>
        internal static event Action lastUsedChanged;
        static int beforeUpdateFrame, endedFrame;

#pragma warning disable CA2255 // the stand-in joins the host as soon as the stubs load
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Init()
        {
            devices.Add(Keyboard.current = new Keyboard());
            devices.Add(Mouse.current = new Mouse());
            devices.Add(new Gamepad());
            devices.Add(new DualShockGamepad());
            Host.ResetHooks += Reset;
            HookFrames();
        }
        static void HookFrames() { Host.BeforeUpdate += BeforeUpdate; Host.FrameEnded += FrameEnded; }

        static void Reset()
        {
            foreach (var a in enabledActions.ToList()) a.ResetSilently();
            enabledActions.Clear(); rebinds.Clear(); typed.Clear();
            foreach (var d in devices) foreach (var c in d.allControls) c.Clear();
            lastUsed = null; lastUsedChanged = null;
            beforeUpdateFrame = endedFrame = 0;
            HookFrames();
        }

        /// <summary>The frame whose Update sees an event sent now: input sent between frames or during
        /// Update counts for the next frame, input sent earlier in a frame for that frame.</summary>
        internal static int EventFrame
        {
            get
            {
                int f = Time.frameCount;
                return endedFrame == f || beforeUpdateFrame == f ? f + 1 : f;
            }
        }

        static void BeforeUpdate()
        {
            int f = Time.frameCount;
            typed.RemoveAll(t => t.frame < f);
            // Deltas and scrolling last one frame, the pointer's motion between two updates: they go back
            // to zero in the next frame's input update.
            foreach (var d in devices)
                foreach (var c in d.allControls.Where(c => c.resetsEachFrame && c.vector != Vector2.zero && c.changedFrame < f).ToList())
                    Change(c, Vector2.zero, false);
            beforeUpdateFrame = f;
            foreach (var op in rebinds.ToList()) op.Tick();
        }
        static void FrameEnded() => endedFrame = Time.frameCount;

        internal static InputControl FindForHost(string path)
        {
            if (!Parse(path, out var layout, out var local) || local.Length == 0) return null;
            var device = devices.FirstOrDefault(d => string.Equals(d.layouts[0], layout, StringComparison.OrdinalIgnoreCase))
                         ?? devices.FirstOrDefault(d => d.Is(layout));
            return device?.Find(local);
        }

        internal static void Set(string path, object value)
        {
            var control = FindForHost(path) ?? throw new ArgumentException($"No input control at '{path}'");
            Change(control, value, true);
        }

        internal static void Change(InputControl control, object value, bool byPlayer)
        {
            var device = control.device;
            var was = device.allControls.Select(c => c.IsPressed()).ToList();
            control.Write(value);
            int frame = EventFrame;
            control.changedFrame = frame;
            if (control.parent != null) control.parent.changedFrame = frame;
            for (int i = 0; i < was.Count; i++)
            {
                var c = device.allControls[i];
                bool now = c.IsPressed();
                if (now == was[i]) continue;
                if (now) { c.pressedFrame = frame; if (c.text != '\0') typed.Add((frame, c.text)); }
                else c.releasedFrame = frame;
            }
            // Actions enabled while this event is handled (say, by a completed rebind) wait for the next one.
            var actions = enabledActions.ToList();
            if (byPlayer)
            {
                if (lastUsed != device) { lastUsed = device; lastUsedChanged?.Invoke(); }
                foreach (var op in rebinds.ToList()) op.Consider(control);
            }
            foreach (var action in actions)
                if (action.enabled) action.Evaluate(control);
        }

        /// <summary>Splits "&lt;Layout&gt;/control/child" into the layout and the control's path on the device.</summary>
        internal static bool Parse(string path, out string layout, out string local)
        {
            layout = local = null;
            if (string.IsNullOrEmpty(path)) return false;
            // A path without angle brackets has its first part taken as a layout, and a leading
            // slash leaves that part empty, so "/Keyboard/a" matches no device here; the Input
            // System matches "/Keyboard/a" by device name.
            if (path[0] != '<') { int s = path.IndexOf('/'); layout = s < 0 ? path : path.Substring(0, s); local = s < 0 ? "" : path.Substring(s + 1); return true; }
            int close = path.IndexOf('>');
            if (close < 0) return false;
            layout = path.Substring(1, close - 1);
            local = path.Substring(close + 1).TrimStart('/');
            return true;
        }

        /// <summary>The controls a binding path names, on every device of that layout.</summary>
        internal static IEnumerable<InputControl> Resolve(string path)
        {
            // Only a layout and an exact control path resolve in this stub; usages in braces such
            // as "<Gamepad>/{Submit}", wildcards such as "*" and display names after "#", which
            // the Input System matches, give no control.
            if (!Parse(path, out var layout, out var local) || local.Length == 0) yield break;
            foreach (var d in devices)
                if (d.Is(layout)) { var c = d.Find(local); if (c != null) yield return c; }
        }

        /// <summary>Whether a path (a layout alone, "&lt;Layout&gt;" or "&lt;Layout&gt;/control") names this control
        /// or, with prefix, a control under it.</summary>
        internal static bool Matches(string path, InputControl control, bool prefix)
        {
            if (!Parse(path, out var layout, out var local) || !control.device.Is(layout)) return false;
            if (local.Length == 0) return true;
            return string.Equals(control.localPath, local, StringComparison.OrdinalIgnoreCase)
                   || (prefix && control.localPath.StartsWith(local + "/", StringComparison.OrdinalIgnoreCase));
        }
    }
}
