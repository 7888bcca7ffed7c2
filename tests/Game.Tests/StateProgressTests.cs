using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // B3 level progress.
    public class StateProgressTests : StateGame
    {
        /// <summary>Enters the portal's level and touches its goal orb, which completes it and returns to the hub.</summary>
        void PlayThrough(RuinLevelPortal portal)
        {
            portal.LoadScene();
            Frames(0.6f);
            Assert.True(level.activeSelf);
            var orb = Object.FindObjectOfType<GoalOrb>();
            orb.gameObject.SendMessage("OnTriggerEnter", Object.FindObjectOfType<Player>().GetComponent<SphereCollider>());
            Frames(0.7f);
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
    }
}
