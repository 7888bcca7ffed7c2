using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // A6 pause menu in the game scene of StateGame: back to the lobby, quit to the main menu, load game.
    public class MenuPauseTests : StateGame
    {
        SettingsMenuScript settings;
        GameObject timer;
        Button PauseButton(string name) => Get<GameObject>(settings, name).GetComponent<Button>();

        static void Tap(string control) { Host.Press(control); Frames(); Host.Release(control); Frames(); }

        /// <summary>The game scene with the full pause menu of MenuScene and the UICamera that opens it.</summary>
        void BuildWithPauseMenu()
        {
            // The story variables the dialogue database would hold (the stand-in has none).
            foreach (var name in new[] { "CurrentAqua", "CurrentMiner", "CurrentStranger", "CurrentArchaeologist" })
                PixelCrushers.DialogueSystem.DialogueLua.SetVariable(name, 0);
            BuildGame();
            var canvas = ring.transform.parent;
            var lmc = canvas.GetComponent<LevelMapCanvas>();
            Object.DestroyImmediate(Get<SettingsMenuScript>(lmc, "settingsMenuScript").gameObject);
            canvas.gameObject.AddComponent<AudioSource>();
            Obj("HUD", canvas).transform.SetSiblingIndex(0); // Escape hides it while paused
            var art = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
            settings = MenuScene.BuildSettings(canvas, art, art);
            Set(lmc, "settingsMenuScript", settings);
            Set(lmc, "FinaleTimer", timer = Obj("FinaleTimer", canvas));
            var credits = Obj("Credits", canvas);
            credits.SetActive(false);
            Set(lmc, "ScrollingCredits", credits);
            // The minimap's rects, which it resizes as the menu opens and closes.
            var mini = Get<GameObject>(lmc, "HubMinimap").GetComponent<HubMinimap>();
            Set(mini, "mapRT", mini.transform.GetChild(0));
            Set(mini, "headerRT", mini.transform.GetChild(0).GetChild(0));
            var ui = Obj("UICamera", typeof(AudioSource), typeof(UICamera)).GetComponent<UICamera>();
            ui.Canvas = canvas.gameObject;
            Set(ui, "settingsTransform", settings.transform);
        }

        [Fact]
        public void FromARuinThePauseMenuLeadsBackToTheLobbyAndQuitsToTheMenuWhoseContinueCountsOnTheSlotsTime()
        {
            SaveSystem.SaveSettings(new SettingsData { ResSelection = 2, SpeedrunClockMode = 2 });
            SceneManager.BuildScenes.AddRange(new[] { "Intro", "MainMenu", "Game" });
            MainMenuScript menu = null;
            Host.SceneBuilders[1] = () => menu = MenuScene.BuildMenu(true, null, null);
            Host.SceneBuilders[2] = () => { BuildWithPauseMenu(); Activate(); };
            BuildWithPauseMenu();
            ToLobby();
            portals[0].LoadScene();
            Frames(0.6f);
            Tap("<Keyboard>/escape");
            Assert.True(settings.gameObject.activeSelf);
            Assert.True(Get<GameObject>(settings, "LobbyButton").activeSelf);

            PauseButton("LobbyButton").onClick.Invoke();
            Frames(1f);
            Assert.True(levelMap.activeSelf && !level.activeSelf);
            Assert.True(gm.inHub && !gm.inHubLevel);
            Assert.False(settings.gameObject.activeSelf);
            Tap("<Keyboard>/escape"); // in the lobby there is no lobby button
            Assert.False(Get<GameObject>(settings, "LobbyButton").activeSelf);

            // Main Menu, then Continue in this slot (2): the new game scene's clock counts on from the 4.7 s saved.
            Assert.InRange(SaveSystem.LoadTime().overallTime, 4.6f, 4.7f);
            PauseButton("MainMenuButton").onClick.Invoke();
            Frames();
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Get<GameObject>(menu, "Continue_Button").GetComponent<Button>().onClick.Invoke();
            Get<GameObject>(menu, "ContinueSelection").transform.GetChild(2).GetComponent<Button>().onClick.Invoke();
            Frames(2.2f); // the loading screen, then 1.5 s of play
            Assert.Single(Object.FindObjectsOfType<SpeedrunClock>());
            Assert.Equal(("0:06", "0:01"), (Get<TextMeshProUGUI>(clock, "OverallTimerText1").text, Get<TextMeshProUGUI>(clock, "SubTimerText").text));
            NoExceptions();
        }

        [Fact]
        public void LoadGameGoesBackToTheSavedLevelOrTheSavedPlaceInTheLobby()
        {
            BuildWithPauseMenu();
            ToLobby(() =>
            {
                // Saved in the first prehub level, loaded from the second: the first is played again.
                gm.CreateSaveFile();
                gm.TrySetNextPrehubLevel(true);
                loader.NextLevelDelay(0f);
                Frames(0.05f);
                Assert.True(gm.inLevel && gm.currentLevelSO == prehub[1]);
                Tap("<Keyboard>/escape");
                PauseButton("LoadButton").onClick.Invoke();
                Frames(0.05f);
                Assert.Same(prehub[0], gm.currentLevelSO);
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
            NoExceptions();
        }
    }
}
