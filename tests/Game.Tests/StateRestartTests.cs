using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // Hold to restart, hold longer to leave for the lobby.
    public class StateRestartTests : StateGame
    {
        const string R = "<Keyboard>/r";
        Image Part(string name) => Get<Image>(ring, name);

        void EnterRuin(System.Action inFirstLevel = null)
        {
            ToLobby(inFirstLevel);
            portals[0].LoadScene();
            Frames(0.6f);
            Assert.True(gm.inHubLevel);
        }

        void Hold(float seconds)
        {
            Host.Press(R);
            Frames(seconds);
            Host.Release(R);
            Frames();
        }

        [Fact]
        public void HoldingRestartInARuinRestartsItAndHoldingLongerLeavesForTheLobby()
        {
            BuildGame();
            EnterRuin();
            var first = Object.FindObjectOfType<Player>();

            Host.Press(R);
            Frames(0.4f);
            // The ring fades in over half a second and its fill eases in as the square of the time.
            Assert.Equal(0.8f * 0.9f, Part("SmallCircle").color.a, 1);
            Assert.Equal(0.25f, Part("RestartProgress").fillAmount, 1);
            Assert.True(Part("BlackCircle").enabled);
            Frames(0.6f);
            Host.Release(R);
            Frames(1f);
            var second = Object.FindObjectOfType<Player>();
            Assert.True(first == null && second != null);
            Assert.True(level.activeSelf && loader.levelLoaded);
            Assert.Same(hubLevelA, gm.currentLevelSO);

            Hold(3f);
            Frames(1f);
            Assert.True(levelMap.activeSelf && !level.activeSelf);
            Assert.True(gm.inHub && !gm.inHubLevel);
            Assert.False(JsonUtility.FromJson<SaveData>(System.IO.File.ReadAllText(SaveSystem.path)).inHubLevel);
            NoExceptions();
        }

        [Fact]
        public void HoldsOutsideTheirWindowsOnlyCloseTheRing()
        {
            BuildGame();
            Player prehubPlayer = null;
            EnterRuin(() =>
            {
                // In a prehub level the leave ring never shows and a long hold does not leave.
                prehubPlayer = Object.FindObjectOfType<Player>();
                Host.Press(R);
                Frames(3f);
                Assert.Equal(0f, Part("LeaveIcon").color.a);
                Assert.False(Part("BlackCircle").enabled);
                Host.Release(R);
                Frames(0.6f);
                Assert.True(level.activeSelf && prehubPlayer != null);
            });
            var player = Object.FindObjectOfType<Player>();

            // Between the restart and the leave windows, nothing happens.
            Hold(2f);
            Frames(1f);
            Assert.True(player != null && level.activeSelf);

            // Past four seconds everything fades out, each part from its own maximum, and the release does nothing.
            Host.Press(R);
            Frames(4.25f);
            float fade = 1 - (Time.time - ring.heldStartTime - 4f) / 0.5f;
            Assert.Equal(fade * 0.5f, Part("LeaveIcon").color.a, 3);
            Assert.Equal(fade * 0.6f, Part("LeaveProgress").color.a, 3);
            Host.Release(R);
            Frames(1f);
            Assert.True(player != null && level.activeSelf);

            // While a comic plays, the key is ignored.
            player.comicPlaying = true;
            Host.Press(R);
            Frames(0.2f);
            Assert.Equal(-50f, ring.heldStartTime);
            Host.Release(R);
            NoExceptions();
        }
    }
}
