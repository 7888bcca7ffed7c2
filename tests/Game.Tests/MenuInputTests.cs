/*
 * Checks menu-side scripts by driving input through Host.Press, Host.Release and Tap and advancing
 * time with Frames. GameExtras adds objects while scene 2 is being built, so a rebinding manager
 * or a credits setup is present when that scene loads. The other tests assemble objects directly
 * and call Activate. The tests cover rebinds kept in the PlayerPrefs key "rebinds", the end
 * scene's guarded return to the main menu, the credits' scrolling and two endings, and the idle
 * trailer.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace Game.Tests
{
    // Rebinding, the end scene and credits (UIMainMenu and UI maps), the idle trailer.
    public class MenuInputTests : MenuScene
    {
        [Fact]
        public void ARebindIsKeptAndTheNextScenesActionsAnswerToIt()
        {
            // Each build of scene 2 gets a RebindingManager with a fresh InputActions asset, so
            // after a reload only the saved rebinds can carry the change over.
            GameExtras = () => Obj("Rebinding", typeof(RebindingManager)).GetComponent<RebindingManager>().Actions = new InputActions().asset;
            SceneManager.LoadNow(2);
            Frames();
            var rm = Object.FindObjectOfType<RebindingManager>();

            rm.StartRebinding("Gameplay/PauseMenu");
            // A mouse click does not complete the rebind, so nothing is saved yet.
            Tap("<Mouse>/leftButton");
            Assert.Equal("", PlayerPrefs.GetString("rebinds"));
            // The key is held for 0.2 s and then released before the rebind is written to
            // PlayerPrefs.
            Host.Press("<Keyboard>/p");
            Frames(0.2f);
            Host.Release("<Keyboard>/p");
            Frames();
            Assert.Contains("<Keyboard>/p", PlayerPrefs.GetString("rebinds"));

            // After the reload, Escape no longer opens the settings and P does, so the new scene's
            // actions use the saved binding.
            SceneManager.LoadNow(2);
            Frames();
            Tap("<Keyboard>/escape");
            Assert.False(Settings.gameObject.activeSelf);
            Tap("<Keyboard>/p");
            Assert.True(Settings.gameObject.activeSelf);

            // Escape cancels a rebind; an unknown action is reported.
            rm = Object.FindObjectOfType<RebindingManager>();
            rm.StartRebinding("Gameplay/Jump");
            Tap("<Keyboard>/escape");
            Frames(0.2f);
            Assert.DoesNotContain("Jump", PlayerPrefs.GetString("rebinds"));
            // Whether a rebind is cancelled or completed, the action is enabled again afterwards.
            Assert.True(rm.Actions.FindAction("Gameplay/Jump").enabled); // given back, as after a rebind
            rm.StartRebinding("Gameplay/Jump");
            Tap("<Gamepad>/start"); // so does the gamepad's Start
            Frames(0.2f);
            Assert.DoesNotContain("Jump", PlayerPrefs.GetString("rebinds"));
            // An action path the asset does not contain produces a logged error.
            rm.StartRebinding("Gameplay/Fly");
            Assert.Contains("Error: Action: Gameplay/Fly not found", Host.Log);
        }

        [Fact]
        public void EndSceneGoesBackToTheMainMenuOnceAfterItsGuardTime()
        {
            var input = Obj("Input", typeof(PlayerInput)).GetComponent<PlayerInput>();
            input.actions = new InputActions().asset;
            var canvas = Obj("EndCanvas", typeof(GraphicRaycaster), typeof(AudioSource), typeof(AudioSource));
            var end = canvas.AddComponent<EndSceneScript>();
            var button = Ui("MainMenu", canvas.transform, typeof(Button), typeof(Image)).GetComponent<Button>();
            button.onClick.AddListener(end.MainMenu);
            Set(end, "input", input); Set(end, "MainMenuButton", button);
            Set(end, "unblinkSprite", On); Set(end, "blinkSprite", Off);
            foreach (var f in new[] { "priletecLogoImage", "piloImage", "QRImage" }) Set(end, f, Ui(f, canvas.transform, typeof(Image)).GetComponent<Image>());
            // Song 8 is the end scene's.
            Set(MusicPlayer(Obj("AudioManager")), "songs", new List<AudioClip>(new AudioClip[8]) { AudioClip.Create("End", 1, 1, 1, false) });
            Activate();
            Frames();
            Assert.Equal("End", AudioManager.Instance.GetAudioSource().clip.name);

            // Enter at the start falls inside the guard time and does not load the menu.
            Tap("<Keyboard>/enter");
            Frames(0.5f);
            Assert.Equal(0, MenuLoads);
            Frames(1.5f);
            // A press held for 0.5 s after the guard time loads the menu exactly once.
            Host.Press("<Keyboard>/enter");
            Frames(0.5f);
            Assert.Equal(1, MenuLoads);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void CreditsScrollFasterWhileHeldThenGoHomeOrAscendThroughTheVideo()
        {
            GameExtras = () =>
            {
                var c = Get<GameObject>(Object.FindObjectOfType<LevelMapCanvas>(true), "ScrollingCredits").transform;
                var sc = c.gameObject.AddComponent<ScrollingCredits>();
                var part = (RectTransform)Ui("Scrolling", c).transform;
                part.sizeDelta = new Vector2(800, 1000);
                var vp = Hidden(Ui("Video", c, typeof(VideoPlayer))).GetComponent<VideoPlayer>();
                // The ascend ending waits on this 2 s clip.
                vp.clip = new VideoClip { length = 2.0 };
                Set(sc, "ScrollingPart", part); Set(sc, "VideoPlayerGameObject", vp.gameObject); Set(sc, "videoPlayer", vp);
                Set(sc, "FadeFilter", Ui("Fade", c, typeof(Image)).GetComponent<Image>()); Set(sc, "EndingPhoto", Ui("Photo", c, typeof(Image)).GetComponent<Image>());
                Set(sc, "GoHomePhotos", new List<GameObject> { Ui("HomePhoto", c) });
                Ui("Spin", Obj("FinaleOrb", typeof(FinaleGoalOrb)).transform);
            };
            ScrollingCredits Open(bool ascend)
            {
                SceneManager.LoadNow(2);
                Frames();
                InLobby();
                Object.FindObjectOfType<LevelMapCanvas>().OpenScrollingCredits(ascend);
                return Object.FindObjectOfType<ScrollingCredits>();
            }
            var credits = Open(false);
            var part = Get<RectTransform>(credits, "ScrollingPart");
            Frames(1f);
            // After 1 s the credits have scrolled about 50 units.
            Assert.InRange(part.anchoredPosition.y, 45f, 55f);
            Host.Press("<Keyboard>/space");
            Frames(1f);
            Host.Release("<Keyboard>/space");
            // Holding Space for one second moves them to 900–1000, many times faster than the
            // normal speed.
            Assert.InRange(part.anchoredPosition.y, 900f, 1000f);
            Frames(15f);
            Assert.Equal(1f, Get<Image>(credits, "EndingPhoto").color.a, 2);
            Assert.True(credits.gameObject.activeSelf);
            // After the ending photo is fully shown, Space closes the credits and saves the player
            // in the Lobby level rather than a hub level.
            Tap("<Keyboard>/space");
            Frames(7.5f);
            Assert.False(credits.gameObject.activeSelf);
            Assert.False(SaveSystem.Load().inHubLevel);
            Assert.Equal("Lobby", SaveSystem.Load().LevelName);

            // The ascend path hides the go-home photos, shows the video after 15 s, and closes
            // once the 2 s clip has ended.
            credits = Open(true);
            Assert.False(Get<List<GameObject>>(credits, "GoHomePhotos")[0].activeSelf);
            Frames(15f);
            Assert.True(Get<GameObject>(credits, "VideoPlayerGameObject").activeSelf);
            Assert.True(credits.gameObject.activeSelf);
            Frames(4f);
            Assert.False(credits.gameObject.activeSelf);
        }

        [Fact]
        public void IdleShowsTheTrailerAndPausesTheMusicUntilAKeyOrButton()
        {
            var video = Obj("Trailer", typeof(VideoPlayer));
            var menu = Obj("MenuCanvas");
            var black = Obj("Black");
            var standby = Obj("Standby").AddComponent<Standby>();
            // The standby timer is set to 5 s, so at 5.5 s the trailer is expected to be showing.
            Set(standby, "StandbyTimer", 5f); Set(standby, "VideoPlayer", video); Set(standby, "Canvas", menu); Set(standby, "BlackBG", black);
            MusicPlayer(Obj("AudioManager"));
            Activate();
            Frames(1f);
            var music = AudioManager.Instance.GetAudioSource();
            Assert.True(menu.activeSelf);
            Assert.False(video.activeSelf || black.activeSelf);
            // The music volume is 0.49 before standby starts and is restored to that value after
            // it ends.
            Assert.Equal(0.49f, music.volume, 3);

            Frames(4.5f);
            Assert.True(video.activeSelf && black.activeSelf);
            Assert.False(menu.activeSelf);
            Assert.Equal(0f, music.volume);
            Assert.False(Cursor.visible);
            // A mouse click does not end standby, but the gamepad's south button does.
            Tap("<Mouse>/leftButton");
            Assert.True(video.activeSelf);

            Tap("<Gamepad>/buttonSouth");
            Assert.True(menu.activeSelf);
            Assert.False(video.activeSelf);
            Assert.Equal(0.49f, music.volume, 3);
        }
    }
}
