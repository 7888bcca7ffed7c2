using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The pause menu in the game scene of StateGame: back to the lobby (a finale countdown stops), load game (level, lobby, ruin).
    public class MenuPauseTests : StateGame
    {
        static void Tap(string control) { Host.Press(control); Frames(); Host.Release(control); Frames(); }

        [Fact]
        public void FromARuinThePauseMenuLeadsBackToTheLobby()
        {
            BuildGame();
            ToLobby();
            portals[0].LoadScene();
            Frames(0.6f);
            // A finale countdown runs, which would send the player back to this ruin after 2 s.
            Object.FindObjectOfType<LevelMapCanvas>().OpenFinaleTimer(2f, hubLevelA);
            Tap("<Keyboard>/escape");
            Assert.True(settings.gameObject.activeSelf);
            Assert.True(Get<GameObject>(settings, "LobbyButton").activeSelf);

            PauseButton("LobbyButton").onClick.Invoke();
            Frames(1f);
            Assert.True(levelMap.activeSelf && !level.activeSelf);
            Assert.True(gm.inHub && !gm.inHubLevel);
            Assert.False(settings.gameObject.activeSelf || timer.activeSelf);
            Frames(1.5f);
            Assert.True(levelMap.activeSelf && !level.activeSelf);
            Tap("<Keyboard>/escape"); // in the lobby there is no lobby button
            Assert.False(Get<GameObject>(settings, "LobbyButton").activeSelf);
            NoExceptions();
        }

        [Fact]
        public void LoadGameGoesBackToTheSavedLevelOrTheSavedPlaceInTheLobby()
        {
            BuildGame();
            ToLobby(() =>
            {
                // Saved and loaded in the first prehub level: the saved level opens again, with a new Pilo.
                var pilo = Object.FindObjectOfType<Player>();
                Tap("<Keyboard>/escape");
                PauseButton("SaveButton").onClick.Invoke();
                PauseButton("LoadButton").onClick.Invoke();
                Frames(0.05f);
                Assert.True(pilo == null && gm.currentLevelSO == prehub[0]);
                Assert.False(settings.gameObject.activeSelf);
            });
            Frames(0.5f);

            // In the lobby the save's place comes back, and the portal Pilo stood at and the finale timer are let go.
            plm.transform.position = new Vector3(1.5f, -0.3f, 0);
            Tap("<Keyboard>/escape");
            PauseButton("SaveButton").onClick.Invoke();
            plm.transform.position = portals[1].transform.position;
            plm.collidingPortals.Add(portals[1]);
            timer.SetActive(true);
            PauseButton("LoadButton").onClick.Invoke();
            Frames(0.1f);
            Near(new Vector3(1.5f, -0.3f, 0), plm.transform.position);
            Assert.Empty(plm.collidingPortals);
            Assert.False(timer.activeSelf || settings.gameObject.activeSelf);
            Assert.True(gm.inHub && levelMap.activeSelf);

            // In a ruin the save reopens that ruin and the menu closes, the portal let go as in the lobby.
            portals[0].LoadScene();
            Frames(0.6f);
            Tap("<Keyboard>/escape");
            PauseButton("SaveButton").onClick.Invoke();
            plm.collidingPortals.Add(portals[0]);
            PauseButton("LoadButton").onClick.Invoke();
            Frames(0.5f);
            Assert.True(gm.inHubLevel && level.activeSelf && gm.currentLevelSO == hubLevelA);
            Assert.Empty(plm.collidingPortals);
            Assert.False(settings.gameObject.activeSelf || gm.paused);
            NoExceptions();
        }
    }
}
