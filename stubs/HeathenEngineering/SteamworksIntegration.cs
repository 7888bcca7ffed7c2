// Stand-in for Heathen's Steamworks integration (namespaces HeathenEngineering.SteamworksIntegration and
// .API): the settings' Initialized flag follows the Steamworks stand-in, and the client's achievements
// are kept in memory while Steam is initialized.
using System.Collections.Generic;
using UnityEngine;

namespace HeathenEngineering.SteamworksIntegration
{
    public static class SteamSettings
    {
        public static bool Initialized => Steamworks.SteamAPI.initialized;
    }

    /// <summary>The object that brings Steam up in a scene; here it does nothing.</summary>
    public class SteamworksBehaviour : MonoBehaviour { }
}

namespace HeathenEngineering.SteamworksIntegration.API
{
    public static class StatsAndAchievements
    {
        /// <summary>The local user's achievements. Calls fail (false) while Steam is not initialized.</summary>
        public static class Client
        {
            static readonly HashSet<string> achieved = new HashSet<string>();

            static Client() { Host.ResetHooks += () => achieved.Clear(); }

            public static bool SetAchievement(string name)
            {
                if (!SteamSettings.Initialized) return false;
                achieved.Add(name);
                return true;
            }

            public static bool GetAchievement(string name, out bool achieved)
            {
                achieved = SteamSettings.Initialized && Client.achieved.Contains(name);
                return SteamSettings.Initialized;
            }

            public static bool ClearAchievement(string name)
            {
                if (!SteamSettings.Initialized) return false;
                achieved.Remove(name);
                return true;
            }

            /// <summary>Sends the changes to Steam; here they are already kept.</summary>
            public static bool StoreStats() => SteamSettings.Initialized;
        }
    }
}
