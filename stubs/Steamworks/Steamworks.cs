// Stand-in for Steamworks.NET (namespace Steamworks): there is no Steam client here. SteamAPI.Init
// starts the in-memory stand-in, which keeps achievements (see HeathenEngineering) and answers a UI
// language that the host may set.
using UnityEngine;

namespace Steamworks
{
    public static class SteamAPI
    {
        internal static bool initialized;

        static SteamAPI() { Host.ResetHooks += () => initialized = false; }

        public static bool Init() => initialized = true;
        public static void Shutdown() => initialized = false;
    }

    public static class SteamUtils
    {
        /// <summary>The language GetSteamUILanguage answers (Steam's API language names); the host may set it.</summary>
        public static string UILanguage { get; set; } = "english";

        static SteamUtils() { Host.ResetHooks += () => UILanguage = "english"; }

        public static string GetSteamUILanguage() => UILanguage;
    }
}
