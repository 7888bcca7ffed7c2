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
    // A9 speedrun clock, A8 language, A10 achievements.
    public class MenuClockTests : MenuScene
    {
        static TMP_Text Text(SpeedrunClock c, string f) => Get<TextMeshProUGUI>(c, f);
        static bool Shown(SpeedrunClock c, string f) => Get<GameObject>(c, f).activeSelf;

        static void BuildClock()
        {
            var go = Root(Ui("Clock", null));
            var clock = go.AddComponent<SpeedrunClock>();
            foreach (var (timer, texts) in new[] { ("OverallTimer", new[] { "OverallTimerText1", "OverallTimerText2" }), ("SubTimer", new[] { "SubTimerText" }) })
            {
                var t = Hidden(Ui(timer, go.transform));
                Set(clock, timer, t);
                foreach (var f in texts) Set(clock, f, Ui(f, t.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
            }
        }

        SpeedrunClock LoadGame()
        {
            SceneManager.LoadNow(2);
            Frames();
            return Object.FindObjectOfType<SpeedrunClock>();
        }

        [Fact]
        public void TheClockShowsTheRunInItsModeClosesSectionsAndItsTimesSurviveANewLoad()
        {
            SaveSystem.SaveSettings(new SettingsData { ResSelection = 2, SpeedrunClockMode = 2, MasterVolume = 0.7f, AmbientVolume = 0.7f, SFXVolume = 0.7f });
            var gim = GlobalInputManager.Instance;
            gim.SaveNumber = 1;
            GameExtras = BuildClock;
            var clock = LoadGame();
            Assert.True(Shown(clock, "OverallTimer") && Shown(clock, "SubTimer"));
            Frames(1f);
            Assert.Equal("", Text(clock, "OverallTimerText1").text);

            gim.ClockStart();
            Frames(5.5f);
            Assert.Equal(("0:05", "0:05"), (Text(clock, "OverallTimerText1").text, Text(clock, "SubTimerText").text));
            gim.EndCurrentSectionAndStartNewOne();
            Frames(2.2f);
            Assert.Equal(("0:07", "0:02"), (Text(clock, "OverallTimerText1").text, Text(clock, "SubTimerText").text));
            gim.SaveTime();
            var times = SaveSystem.LoadTime();
            Assert.InRange(times.overallTime, 7.6f, 7.8f);
            Assert.InRange(Assert.Single(times.sectionTimes), 5.4f, 5.6f);

            clock.PrepSetClockMode(1);
            Frames();
            Assert.False(Shown(clock, "SubTimer"));
            Assert.Equal(("0:02", ""), (Text(clock, "OverallTimerText1").text, Text(clock, "SubTimerText").text));

            // Choosing the slot again loads its times; they count on once the level starts the clock.
            gim.timerWasLoaded = false;
            clock = LoadGame();
            gim.ClockStart();
            Frames(1.5f);
            Assert.Equal(("0:09", "0:01"), (Text(clock, "OverallTimerText1").text, Text(clock, "SubTimerText").text));

            gim.EndClock();
            Assert.Equal(Color.green, Text(clock, "OverallTimerText1").color);
            Assert.True(SaveSystem.LoadTime().clockEnded);
            Frames(10.5f);
            Assert.False(Shown(clock, "OverallTimer"));

            gim.timerWasLoaded = false;
            clock = LoadGame();
            gim.ClockStart();
            Frames(1f);
            Assert.True(gim.clockEnded);
            Assert.False(Shown(clock, "OverallTimer") || Shown(clock, "SubTimer"));
            Assert.Equal("", Text(clock, "OverallTimerText1").text);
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
        public void AchievementsAreSetReadResetAndClearedOnlyWhileSteamRuns()
        {
            var behaviour = Hidden(Obj("SteamBehaviour", typeof(SteamworksBehaviour)));
            var steam = Obj("Steam").AddComponent<SteamWorksObjectScript>();
            Set(steam, "SteamBehaviour", behaviour.GetComponent<SteamworksBehaviour>());
            var clear = Hidden(Obj("ClearAchievements", typeof(ClearAchievements)));
            Activate();
            Assert.True(behaviour.activeSelf);

            var s = SteamWorksObjectScript.Instance;
            foreach (var a in new[] { "OW", "DIZZY", "SAGE" }) s.SetAchievement(a);
            Assert.True(s.GetAchievement("OW") && s.GetAchievement("DIZZY"));
            Assert.False(s.GetAchievement("PORTALS"));
            s.ResetAchievement("OW");
            Assert.False(s.GetAchievement("OW"));
            Assert.True(s.GetAchievement("DIZZY"));
            clear.SetActive(true);
            Assert.False(s.GetAchievement("DIZZY") || s.GetAchievement("SAGE"));

            s.SetAchievement("SAGE");
            Application.Quit();
            Assert.False(s.GetAchievement("SAGE"));
            clear.SetActive(false);
            clear.SetActive(true);
            Assert.Contains("Warning: Steam is not initialized. Could not clear achievements.", Host.Log);
        }
    }
}
