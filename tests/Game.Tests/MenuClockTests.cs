using System.IO;
using HeathenEngineering.SteamworksIntegration;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // The speedrun clock, the language, achievements.
    public class MenuClockTests : StateGame
    {
        (string, string) Times() => (Get<TextMeshProUGUI>(clock, "OverallTimerText1").text, Get<TextMeshProUGUI>(clock, "SubTimerText").text);
        bool Shown(string timer) => Get<GameObject>(clock, timer).activeSelf;

        [Fact]
        public void TheClockRunsFromTheFirstLevelInItsModeClosesASectionAtANewActCountsOnAfterContinueAndEndsAtTheFinale()
        {
            // The clock's mode comes from the settings file (the menu has no control for it): 1, the section time alone.
            SaveSystem.SaveSettings(new SettingsData { ResSelection = 2, SpeedrunClockMode = 1 });
            SceneManager.BuildScenes.AddRange(new[] { "Intro", "MainMenu", "Game" });
            MainMenuScript menu = null;
            Host.SceneBuilders[1] = () => menu = MenuScene.BuildMenu(true, null, null);
            HubOrb act1 = null;
            void Game()
            {
                BuildGame();
                Finale();
                // The orb that ends act 1, on the lobby plane Pilo stands on.
                act1 = With<HubOrb>(Obj("HubOrb", levelMap.transform.GetChild(0), typeof(SphereCollider), typeof(HubOrb)));
                Obj("Core", act1.transform);
                Set(Set(act1, "hubIndexToGo", 2), "hubCompleted", 1);
            }
            Host.SceneBuilders[2] = () => { Game(); Activate(); };
            // The pause menu's Main Menu, then Continue in this slot (2); the loading screen and 2.3 s of play.
            void QuitAndContinue()
            {
                PauseButton("MainMenuButton").onClick.Invoke();
                Frames();
                Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
                Get<GameObject>(menu, "Continue_Button").GetComponent<Button>().onClick.Invoke();
                Get<GameObject>(menu, "ContinueSelection").transform.GetChild(2).GetComponent<Button>().onClick.Invoke();
                Frames(3f);
            }

            Game();
            ToLobby(() => Assert.Equal(("", ""), Times())); // the clock waits for the loading screen to go
            Assert.True(Shown("OverallTimer") && !Shown("SubTimer"));
            Assert.Equal(("0:03", ""), Times());
            // Act 1's orb closes the section; the save that follows writes the times.
            act1.SendMessage("OnTriggerEnter", plm.GetComponent<Collider>());
            Frames(1f);
            Assert.Equal(("0:00", ""), Times());
            var times = SaveSystem.LoadTime();
            Assert.InRange(times.overallTime, 3.2f, 3.3f);
            Assert.InRange(Assert.Single(times.sectionTimes), 3.0f, 3.1f);

            // In mode 2 (both times), after quitting and continuing, the new scene's clock counts on from the saved time.
            SaveSystem.SaveSettings(new SettingsData { ResSelection = 2, SpeedrunClockMode = 2 });
            QuitAndContinue();
            Assert.Single(Object.FindObjectsOfType<SpeedrunClock>());
            Assert.True(Shown("OverallTimer") && Shown("SubTimer"));
            Assert.Equal(("0:05", "0:02"), Times());

            // The finale orb ends the clock: green, saved as ended, gone after ten seconds and on the next continue.

            portals[2].LoadScene();
            Frames(1.5f);
            Object.FindObjectOfType<FinaleGoalOrb>().SendMessage("OnTriggerEnter", Object.FindObjectOfType<Player>().GetComponent<Collider>());
            Assert.Equal(Color.green, Get<TextMeshProUGUI>(clock, "OverallTimerText1").color);
            Assert.True(SaveSystem.LoadTime().clockEnded);
            Frames(10.5f);
            Assert.False(Shown("OverallTimer"));

            QuitAndContinue();
            Assert.False(Shown("OverallTimer") || Shown("SubTimer"));
            Assert.Equal("", Times().Item1);
            NoExceptions();
        }

        [Fact]
        public void LanguageComesFromItsSaveElseSteamAndAPreviewCanBeUndone()
        {
            string saved = Path.Combine(DataDir, "Language.save");
            SteamUtils.UILanguage = "french";
            var selector = Obj("Settings", typeof(LocaleSelector)).GetComponent<LocaleSelector>();
            var image = Obj("Logo", typeof(Image)).GetComponent<Image>();
            var logo = image.gameObject.AddComponent<LocalizeUIImage>();
            Sprite New() => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
            logo.japaneseSprite = New(); logo.koreanSprite = New(); logo.defaultSprite = New();
            string Code() => LocalizationSettings.SelectedLocale.Identifier.Code;
            Activate();
            Frames(); Frames();
            Assert.Equal("fr", Code());
            Assert.Equal("french", File.ReadAllText(saved));
            Assert.Same(logo.defaultSprite, image.sprite);

            selector.ChangeLocale(7);
            Frames();
            Assert.Equal("japanese", File.ReadAllText(saved));
            Assert.Same(logo.japaneseSprite, image.sprite);
            selector.TempChangeLocale(8);
            Frames();
            Assert.Equal("ko-KR", Code());
            Assert.Same(logo.koreanSprite, image.sprite);
            Assert.Equal("japanese", File.ReadAllText(saved));
            selector.UndoTempChangeLocale();
            Frames();
            Assert.Equal("ja", Code());
            selector.TempChangeLocale(1);
            Frames();
            selector.UndoTempChangeLocaleInstant();
            Assert.Equal("ja", Code());

            // The saved choice wins over Steam's; a name it does not know is English.
            SteamUtils.UILanguage = "german";
            selector.AutoAssignSteamLanguage();
            Frames();
            Assert.Equal("ja", Code());
            File.WriteAllText(saved, "klingon");
            selector.AutoAssignSteamLanguage();
            Frames();
            Assert.Equal("en", Code());
            Assert.Same(logo.defaultSprite, image.sprite);
        }

        [Fact]
        public void AnAchievementTheGameSetsIsClearedOnlyWhileSteamRuns()
        {
            var steam = Obj("Steam", typeof(SteamWorksObjectScript)).GetComponent<SteamWorksObjectScript>();
            Set(steam, "SteamBehaviour", Hidden(Obj("SteamBehaviour", steam.transform, typeof(SteamworksBehaviour))).GetComponent<SteamworksBehaviour>());
            // The volume around the reset hint grants OH_WELL to the player entering it.
            var volume = Obj("ResetHintVolume", typeof(BoxCollider), typeof(ActivateHintsOnCollision));
            Set(Set(volume.GetComponent<ActivateHintsOnCollision>(), "triggerOhWell", true), "HintObjectName", "TMP_NewHints Reset");
            var player = Obj("Player", typeof(BoxCollider));
            player.tag = "Player";
            var clear = Hidden(Obj("ClearAchievements", typeof(ClearAchievements)));
            Activate();
            void Enter() => volume.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());

            Enter();
            Assert.True(steam.GetAchievement("OH_WELL"));
            clear.SetActive(true);
            Assert.False(steam.GetAchievement("OH_WELL"));

            Enter();
            Application.Quit();
            clear.SetActive(false);
            clear.SetActive(true);
            Assert.Contains("Warning: Steam is not initialized. Could not clear achievements.", Host.Log);
        }
    }
}
