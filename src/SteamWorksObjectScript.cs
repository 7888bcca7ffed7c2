/*
 * Wraps Steam achievement calls in a singleton. Awake starts the Steam API and activates the
 * Steamworks behaviour object only if that succeeds; otherwise this object deactivates itself.
 * Setting or clearing an achievement is followed by StoreStats so the change is sent, and the
 * Steam API shuts down when the application quits.
 */
using UnityEngine;
using Steamworks;
using HeathenEngineering.SteamworksIntegration.API;
using UnityEngine.UI;

public class SteamWorksObjectScript : Singleton<SteamWorksObjectScript>
{
    [SerializeField]
    private HeathenEngineering.SteamworksIntegration.SteamworksBehaviour SteamBehaviour;

    protected override void Awake()
    {
        base.Awake();
        if (!SteamAPI.Init())
        {
            gameObject.SetActive(false);
            return;
        }
        SteamBehaviour.gameObject.SetActive(true);
    }

    public void SetAchievement(string AchievementAPIName)
    {
        StatsAndAchievements.Client.SetAchievement(AchievementAPIName);
        StatsAndAchievements.Client.StoreStats();
    }

    public bool GetAchievement(string AchievementAPIName)
    {
        bool temp;
        StatsAndAchievements.Client.GetAchievement(AchievementAPIName, out temp);
        return temp;
    }

    public void ResetAchievement(string AchievementAPIName)
    {
        StatsAndAchievements.Client.ClearAchievement(AchievementAPIName);
        StatsAndAchievements.Client.StoreStats();
    }

    private void OnApplicationQuit()
    {
        SteamAPI.Shutdown();
    }
}
