using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Level progress.
    public class StateProgressTests : StateGame
    {
        /// <summary>Enters the portal's level and touches its goal orb, which completes it and returns to the hub.</summary>
        void PlayThrough(RuinLevelPortal portal)
        {
            portal.LoadScene();
            Frames(0.6f);
            Assert.True(level.activeSelf);
            TouchGoal();
            Frames(0.1f);
            Assert.True(levelMap.activeSelf);
        }

        [Fact]
        public void CompletedLevelsShowTheirTickAndTheLastOneEarnsCompletionist()
        {
            BuildGame();
            ToLobby();
            Assert.Equal(new[] { "1-1A", "1-1B", "1-2A" }, gm.levelDatas.Select(l => l.levelTag));
            var steam = SteamWorksObjectScript.Instance;

            PlayThrough(portals[2]);
            PlayThrough(portals[0]);
            Assert.True(portals[0].tickObject.activeSelf && portals[2].tickObject.activeSelf);
            Assert.False(portals[1].tickObject.activeSelf);
            Assert.Equal(2, gm.GetLevelsCompleted());
            Assert.False(steam.GetAchievement("COMPLETIONIST"));

            PlayThrough(portals[1]);
            Assert.True(portals[1].tickObject.activeSelf);
            Assert.Equal(3, gm.GetLevelsCompleted());
            Assert.True(steam.GetAchievement("COMPLETIONIST"));
            NoExceptions();
        }

        [Fact]
        public void PrehubLevelsRunInOrderAndProgressIsCountedByTagPrefix()
        {
            // Only another slot has a save, so this one starts fresh in the first prehub level.
            File.WriteAllText(Path.Combine(DataDir, "Save_Main_1.save"), JsonUtility.ToJson(new SaveData { inHubLevel = true, LevelName = "Ruin C" }));
            BuildGame(slot: 2);
            Activate();
            Frames(0.2f);
            Assert.Same(prehub[0], gm.currentLevelSO);
            Assert.True(gm.inLevel && !gm.inHubLevel);
            Assert.False(gm.PopulatePrehubLevelDatas(new List<LevelSO> { hubLevelA }));

            for (int i = 1; i < prehub.Length; i++)
            {
                Assert.True(gm.TrySetNextPrehubLevel(true));
                Assert.Same(prehub[i], gm.currentLevelSO);
            }
            // The last prehub level, entered as when a save made in it is continued, is still a plain level.
            Assert.Same(prehub[4], gm.unplayedPrehubLevels.Single());
            lm.EnterLevel();
            Assert.True(gm.inLevel && !gm.inHubLevel);
            Assert.False(gm.TrySetNextPrehubLevel(true));
            Assert.Empty(gm.unplayedPrehubLevels);
            Assert.Same(hubLevelC, gm.FindLevelByName("Ruin C"));
            Assert.Same(prehub[0], gm.FindLevelByName("Nowhere"));

            gm.SetLevelVisited("1-1A");
            gm.SetLevelCompleted();
            gm.SetLevelSecretCompleted();
            gm.SetLevelCompleted("9-9Z");
            gm.PopulateLevelDatas(lm.hubs);
            Assert.Equal(3, gm.levelDatas.Count);
            Assert.True(gm.levelDatas[0].visited && gm.levelDatas[0].completed && gm.levelDatas[0].secretCompleted);
            Assert.Equal(0.5f, gm.GetPercentageCompleted(new List<string> { "1-1" }));
            // A tag matching two prefixes counts twice on both sides of the ratio.
            Assert.Equal(0.4f, gm.GetPercentageCompleted(new List<string> { "1-", "1-1" }));
            Assert.True(float.IsNaN(gm.GetPercentageCompleted(new List<string> { "2-" })));
            NoExceptions();
        }
    }
}
