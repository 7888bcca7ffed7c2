// Stand-in for the Pixel Crushers Dialogue System (namespace PixelCrushers.DialogueSystem): Lua variables
// kept in memory and the active conversation, with no dialogue database, no UI and no sequencer.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace PixelCrushers.DialogueSystem
{
    public delegate void TransformDelegate(Transform t);

    /// <summary>The value of a Lua expression: nil, a boolean, a number (double) or a string.</summary>
    public static class Lua
    {
        public struct Result
        {
            readonly object value;
            public Result(object value) { this.value = value; }

            public bool isNil => value == null;
            public bool asBool => value is bool b ? b : value is string s && string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
            public int asInt => value switch
            {
                double d => (int)d,
                string s when double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) => (int)d,
                _ => 0,
            };
            public string asString => value switch
            {
                null => "nil",
                bool b => b ? "true" : "false",
                double d => d.ToString("R", CultureInfo.InvariantCulture),
                _ => value.ToString(),
            };
            public string AsString => asString;
        }
    }

    /// <summary>The Lua Variable[] table. Names are keyed as the Dialogue System does: spaces become underscores.</summary>
    public static class DialogueLua
    {
        static readonly Dictionary<string, object> variables = new Dictionary<string, object>();

        static DialogueLua() { Host.ResetHooks += () => variables.Clear(); }

        static string Key(string variable) => variable.Replace(' ', '_');

        public static Lua.Result GetVariable(string variable) =>
            new Lua.Result(variables.TryGetValue(Key(variable), out var v) ? v : null);

        /// <summary>The variable's value as T, or defaultValue when it is nil.</summary>
        public static T GetVariable<T>(string variable, T defaultValue)
        {
            var result = GetVariable(variable);
            if (result.isNil) return defaultValue;
            object value;
            if (typeof(T) == typeof(bool)) value = result.asBool;
            else if (typeof(T) == typeof(int)) value = result.asInt;
            else if (typeof(T) == typeof(string)) value = result.asString;
            else value = Convert.ChangeType(variables[Key(variable)], typeof(T), CultureInfo.InvariantCulture);
            return (T)value;
        }

        /// <summary>Numbers are kept as Lua numbers (double); null makes the variable nil.</summary>
        public static void SetVariable(string variable, object value)
        {
            switch (value)
            {
                case null: variables.Remove(Key(variable)); return;
                case bool _: case string _: break;
                case IConvertible c when !(value is char): value = c.ToDouble(CultureInfo.InvariantCulture); break;
                default: value = value.ToString(); break;
            }
            variables[Key(variable)] = value;
        }
    }

    /// <summary>The Dialogue Manager object: it holds the active conversation and raises its end.</summary>
    public class DialogueSystemController : MonoBehaviour
    {
        public event TransformDelegate conversationEnded;

        internal string activeConversation;
        internal Transform actor;

        internal bool isConversationActive => activeConversation != null;

        internal void StartConversation(string title, Transform actor)
        {
            if (isConversationActive)
            {
                Debug.LogWarning($"Dialogue System: Another conversation is already active. Not starting '{title}'.");
                return;
            }
            activeConversation = title;
            this.actor = actor;
        }

        internal void StopConversation()
        {
            if (!isConversationActive) return;
            var endedActor = actor;
            activeConversation = null;
            actor = null;
            conversationEnded?.Invoke(endedActor);
        }
    }

    /// <summary>Static access to the scene's Dialogue Manager; does nothing when the scene has none.</summary>
    public static class DialogueManager
    {
        static DialogueSystemController cached;

        static DialogueManager() { Host.ResetHooks += () => cached = null; }

        public static DialogueSystemController instance
        {
            get
            {
                if (cached == null) cached = UnityEngine.Object.FindObjectOfType<DialogueSystemController>();
                return cached;
            }
        }

        public static bool IsConversationActive => instance != null && instance.isConversationActive;

        public static void StartConversation(string title, Transform actor, Transform conversant)
        {
            if (instance == null) { Debug.LogWarning($"Dialogue System: No Dialogue Manager in the scene. Not starting '{title}'."); return; }
            instance.StartConversation(title, actor);
        }

        public static void StopConversation()
        {
            if (instance != null) instance.StopConversation();
        }
    }

    /// <summary>Starts a conversation; here it only carries the conversation title set in the scene.</summary>
    public class DialogueSystemTrigger : MonoBehaviour
    {
        public string conversation = string.Empty;
    }
}
