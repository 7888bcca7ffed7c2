/*
 * Each time this object is enabled, resets sixteen Steam achievements by identifier through the
 * SteamWorksObjectScript singleton. It does this only while the Steamworks integration reports
 * itself initialized; otherwise it just logs a warning.
 */
using UnityEngine;
using UnityEngine.UI;
using HeathenEngineering.SteamworksIntegration;

public class ClearAchievements: MonoBehaviour
{
    private void OnEnable()
    {
        if (SteamSettings.Initialized)
        {
            // The null-conditional calls mean a missing SteamWorksObjectScript instance skips
            // every reset silently, with no warning. The list includes REUNITE_THE_PAST, the
            // achievement Campfire sets.
            Singleton<SteamWorksObjectScript>.Instance?.ResetAchievement("ACT_ONE");

            Singleton<SteamWorksObjectScript>.Instance?.ResetAchievement("ACT_TWO");

            Singleton<SteamWorksObjectScript>.Instance?.ResetAchievement("ACT_THREE");

            Singleton<SteamWorksObjectScript>.Instance?.ResetAchievement("TEMPLE_RUN");

            Singleton<SteamWorksObjectScript>.Instance?.ResetAchievement("COMPLETIONIST");

            Singleton<SteamWorksObjectScript>.Instance?.ResetAchievement("REMEMBER");

            Singleton<SteamWorksObjectScript>.Instance?.ResetAchievement("POLYGLOT");

            Singleton<SteamWorksObjectScript>.Instance?.ResetAchievement("SAGE");

            Singleton<SteamWorksObjectScript>.Instance?.ResetAchievement("OBLIVIOUS");

            Singleton<SteamWorksObjectScript>.Instance?.ResetAchievement("REUNITE_THE_PAST");

            Singleton<SteamWorksObjectScript>.Instance?.ResetAchievement("OW");

            Singleton<SteamWorksObjectScript>.Instance?.ResetAchievement("DIZZY");

            Singleton<SteamWorksObjectScript>.Instance?.ResetAchievement("BOUNCE_HOUSE");

            Singleton<SteamWorksObjectScript>.Instance?.ResetAchievement("WEEEE");

            Singleton<SteamWorksObjectScript>.Instance?.ResetAchievement("PORTALS");

            Singleton<SteamWorksObjectScript>.Instance?.ResetAchievement("OH_WELL");
        }
        else
        {
            Debug.LogWarning("Steam is not initialized. Could not clear achievements.");
        }
    }
}
