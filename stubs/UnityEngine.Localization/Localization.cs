// Stand-in for Unity's Localization package (UnityEngine.Localization, .Settings, .Tables): a fixed
// list of the game's locales and the selected one, with its change event. No string tables ship,
// so every lookup answers Unity's own "No translation found for ..." text.
using System;
using System.Collections.Generic;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public LocaleIdentifier(string code) { Code = code; }
        public string Code { get; }
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; set; }
    }

    public class LocalizedString
    {
        public delegate void ChangeHandler(string value);
        readonly List<ChangeHandler> handlers = new List<ChangeHandler>();

        public TableReference TableReference { get; set; }
        public TableEntryReference TableEntryReference { get; set; }

        public string GetLocalizedString() => LocalizationSettings.StringDatabase.GetLocalizedString(TableReference, TableEntryReference);

        // A new handler is told the current string at once; all handlers hear of a locale change.
        public event ChangeHandler StringChanged
        {
            add
            {
                handlers.Add(value);
                if (handlers.Count == 1) LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
                value(GetLocalizedString());
            }
            remove
            {
                handlers.Remove(value);
                if (handlers.Count == 0) LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
            }
        }
        void OnLocaleChanged(Locale locale) => RefreshString();

        public bool RefreshString()
        {
            if (handlers.Count == 0) return false;
            var s = GetLocalizedString();
            foreach (var h in handlers.ToArray()) h(s);
            return true;
        }
    }
}

namespace UnityEngine.Localization.Tables
{
    public struct TableReference
    {
        public TableReference(string tableCollectionName) { TableCollectionName = tableCollectionName; }
        public string TableCollectionName { get; }
        public static implicit operator TableReference(string tableCollectionName) => new TableReference(tableCollectionName);
    }

    public struct TableEntryReference
    {
        public TableEntryReference(string key) { Key = key; }
        public string Key { get; }
        public static implicit operator TableEntryReference(string key) => new TableEntryReference(key);
    }
}

namespace UnityEngine.Localization.Settings
{
    /// <summary>
    /// Unity's enum also has DontUseFallback and UseFallback; only the project-settings choice
    /// exists here.
    /// </summary>
    public enum FallbackBehavior { UseProjectSettings }

    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();
    }

    public class LocalizedStringDatabase
    {
        /// <summary>
        /// The locale and fallback arguments are ignored here. In Unity, a null locale means the
        /// selected one, and the text comes from that locale's table entry.
        /// </summary>
        public string GetLocalizedString(TableReference tableReference, TableEntryReference tableEntryReference,
            Locale locale = null, FallbackBehavior fallbackBehavior = FallbackBehavior.UseProjectSettings) =>
            $"No translation found for '{tableEntryReference.Key}' in {tableReference.TableCollectionName}";
    }

    public static class LocalizationSettings
    {
        // The game's locales, in the order LocaleSelector's indices expect (3 is English).
        static readonly (string code, string name)[] locales =
        {
            ("ar", "Arabic"), ("zh", "Chinese (Simplified)"), ("zh-TW", "Chinese (Traditional)"), ("en", "English"),
            ("fr", "French"), ("de", "German"), ("it", "Italian"), ("ja", "Japanese"), ("ko-KR", "Korean"),
            ("pt", "Portuguese"), ("ru", "Russian"), ("es", "Spanish"), ("th", "Thai"),
        };
        static readonly LocalesProvider provider = new LocalesProvider();
        static Locale selected;

        static LocalizationSettings()
        {
            foreach (var (code, language) in locales)
                provider.Locales.Add(new Locale { Identifier = new LocaleIdentifier(code), name = language + " (" + code + ")" });
            selected = provider.Locales[3];
            Host.ResetHooks += () => { selected = provider.Locales[3]; SelectedLocaleChanged = null; };
        }

        public static LocalesProvider AvailableLocales => provider;
        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();
        public static event Action<Locale> SelectedLocaleChanged;

        public static Locale SelectedLocale
        {
            get => selected;
            set
            {
                if (value == selected) return;
                selected = value;
                SelectedLocaleChanged?.Invoke(value);
            }
        }

        /// <summary>Localization is ready from the start: the operation is already done.</summary>
        public static AsyncOperation InitializationOperation
        {
            get { var op = new AsyncOperation(); op.Finish(); return op; }
        }
    }
}
