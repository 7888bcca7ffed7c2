/*
 * Checks the settings and pause menu of the game scene that MenuScene builds, driving it through
 * SettingsMenuScript's public methods, slider values and pause-button clicks. Each test loads
 * build scene 2, opens or pauses the menu, and then reads the screen, camera, audio, physics and
 * GameManager state, the sprites on the toggles and the files left on disk. Settings reach the
 * file through Save or ResetChanges and are read back by SavedSettings, and a second LoadNow(2)
 * shows what a fresh scene restores from that file. Escape goes through Tap, which spans two
 * frames, so the menu has reacted before each assertion.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // The settings and the pause menu (UICamera, SettingsMenuScript) in the game scene.
    public class MenuSettingsTests : MenuScene
    {
        /// <summary>
        /// Returns the State image, the second child of a toggle as BuildSettings makes it, so
        /// Assert.Same against the distinct On and Off sprites tells which state the toggle shows.
        /// </summary>
        Image Toggle(string button) => Get<GameObject>(Settings, button).transform.GetChild(1).GetComponent<Image>();
        Button PauseButton(string name) => Get<GameObject>(Settings, name).GetComponent<Button>();

        [Fact]
        public void ChangedSettingsAreSavedReachTheGameAndComeBackOnTheNextLoad()
        {
            // The extra camera is added before the scene wakes, so it already exists at load and
            // its sensitivity fields show what the settings pass on.
            GameExtras = () => Obj("HubCamera", typeof(Camera), typeof(GnomonicCameraScriptLevelMap));
            SceneManager.LoadNow(2);
            Settings.gameObject.SetActive(true);
            var cam = Object.FindObjectOfType<GnomonicCameraScriptLevelMap>();
            // Before any change the scene shows 1920 x 1080 and sensitivities 1 and 50, the same
            // values ResetChanges writes in the next test.
            Assert.Equal((1920, 1080), (Screen.width, Screen.height));
            Assert.Equal((1f, 50f), (cam.mouseSensitivity, cam.controllerSensitivity));

            // A custom 1280 x 720 is applied as it is typed.
            Get<TMP_InputField>(Settings, "CustomWidth").text = "1280";
            Settings.SetCustomResWidth();
            Get<TMP_InputField>(Settings, "CustomHeight").text = "720";
            Settings.SetCustomResHeight();
            Assert.Equal((1280, 720), (Screen.width, Screen.height));
            // Each call flips one toggle from its loaded state; the saved data below shows
            // fullscreen and vsync turned off, and tilt and debug turned on.
            Settings.SetFullscreen();
            Settings.ToggleVSync();
            Settings.setScreenTilt();
            Settings.ToggleDebugControls();
            // Setting a slider's value fires its onValueChanged, which BuildSettings wires to the
            // matching handler, so no handler is called by hand.
            Get<Slider>(Settings, "MouseSlider").value = 3f;
            Get<Slider>(Settings, "ControllerSlider").value = 80f;
            Get<Slider>(Settings, "MasterVolumeSlider").value = 0.5f;
            Get<Slider>(Settings, "SFXVolumeSlider").value = 0.4f;
            // The SFX level is master times SFX, 0.5 x 0.4 = 0.2, compared to three decimals.
            Assert.Equal(0.2f, AudioManager.Instance.GetSFXMultipliedVolume(), 3);
            Settings.Save();

            var saved = SavedSettings();
            // ResSelection 5 is the sixth dropdown option, Custom, which goes with the typed 1280
            // x 720.
            Assert.Equal((5, 1280, 720), (saved.ResSelection, saved.CustomWidth, saved.CustomHeight));
            Assert.False(saved.IsFullScreen);
            Assert.True(saved.IsTiltEnabled && saved.IsDebugEnabled);
            Assert.False(saved.IsVSyncEnabled);
            Assert.Equal((3f, 80f, 0.5f, 0.4f), (saved.MouseSensitivity, saved.ControllerSensitivity, saved.MasterVolume, saved.SFXVolume));
            Assert.Equal((3f, 80f), (cam.mouseSensitivity, cam.controllerSensitivity));
            Assert.True(cam.cameraTilt && cam.IsDebugEnabled && GameManager.Instance.isDebugEnabled);

            // The next scene's menu loads them; its dropdown already shows the custom option.
            QualitySettings.vSyncCount = 1;
            AudioManager.Instance.masterVolume = 1f;
            SceneManager.LoadNow(2);
            Settings.gameObject.SetActive(true);
            cam = Object.FindObjectOfType<GnomonicCameraScriptLevelMap>();
            Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));
            Assert.Equal(0, QualitySettings.vSyncCount);
            Assert.Equal(0.5f, AudioManager.Instance.masterVolume);
            Assert.Equal((3f, 80f), (cam.mouseSensitivity, cam.controllerSensitivity));
            Assert.Same(Off, Toggle("FullScreenButton").sprite);
            Assert.Same(On, Toggle("ScreenTiltButton").sprite);
        }

        [Fact]
        public void UnsavedChangesAskBeforeClosingAndResetRestoresTheDefaults()
        {
            // A settings file written before the scene loads: option 2 is 1920 x 1080, with tilt,
            // fullscreen and vsync on, all volumes 0.3 and sensitivities 5 and 20.
            SaveSystem.SaveSettings(new SettingsData { ResSelection = 2, IsTiltEnabled = true, IsFullScreen = true, IsVSyncEnabled = true, MasterVolume = 0.3f, AmbientVolume = 0.3f, SFXVolume = 0.3f, MouseSensitivity = 5f, ControllerSensitivity = 20f });
            SceneManager.LoadNow(2);
            Settings.gameObject.SetActive(true);
            Assert.Same(On, Toggle("ScreenTiltButton").sprite);
            Assert.Equal((1920, 1080), (Screen.width, Screen.height));

            Get<Slider>(Settings, "MasterVolumeSlider").value = 0.9f;
            // With a change pending, Back keeps the menu open and shows Pages' seventh child, the
            // save prompt.
            Settings.Back();
            Assert.True(Settings.gameObject.activeSelf);
            Assert.True(Settings.transform.GetChild(0).GetChild(6).gameObject.activeSelf);
            // Declining the prompt closes the menu and returns the master volume to the saved 0.3,
            // and the file keeps 0.3 as well.
            Settings.QuerySaveChanges(false);
            Assert.False(Settings.gameObject.activeSelf);
            Assert.Equal(0.3f, AudioManager.Instance.masterVolume);
            Assert.Equal(0.3f, SavedSettings().MasterVolume);

            Settings.gameObject.SetActive(true);
            // ResetChanges both shows and writes the defaults: tilt off, fullscreen on, option 5
            // with 1920 x 1080, master 0.7, sensitivities 1 and 50.
            Settings.ResetChanges();
            Assert.Same(Off, Toggle("ScreenTiltButton").sprite);
            Assert.Same(On, Toggle("FullScreenButton").sprite);
            var d = SavedSettings();
            Assert.False(d.IsTiltEnabled);
            Assert.Equal((5, 1920, 1080), (d.ResSelection, d.CustomWidth, d.CustomHeight));
            Assert.Equal((0.7f, 1f, 50f), (d.MasterVolume, d.MouseSensitivity, d.ControllerSensitivity));
            Assert.Equal(0.7f, AudioManager.Instance.masterVolume);
        }

        [Fact]
        public void EscapeOpensAndClosesThePauseMenuAndLosingFocusPauses()
        {
            // A Rigidbody in the scene lets the test see what pausing does to physics.
            GameExtras = () => Obj("Block", typeof(Rigidbody));
            SceneManager.LoadNow(2);
            Frames();
            Assert.False(Settings.gameObject.activeSelf);
            var rb = Object.FindObjectOfType<Rigidbody>();
            // A nonzero velocity, so the zero after pausing shows the pause cleared it.
            rb.velocity = new Vector3(0f, -3f, 0f);

            Tap("<Keyboard>/escape");
            Assert.True(Settings.gameObject.activeSelf);
            Assert.True(GameManager.Instance.paused);
            Assert.False(GameManager.Instance.inGame);
            Assert.True(rb.isKinematic);
            Assert.Equal(Vector3.zero, rb.velocity);
            // Focus lands on the first side button, Back, since Side is the settings object's
            // second child.
            Assert.Equal(Settings.transform.GetChild(1).GetChild(0).gameObject, EventSystem.current.currentSelectedGameObject);
            Assert.True(Get<GameObject>(Settings, "SaveButton").activeSelf);

            Tap("<Keyboard>/escape");
            Assert.False(Settings.gameObject.activeSelf);
            Assert.False(GameManager.Instance.paused);
            Assert.True(GameManager.Instance.inGame);
            Assert.False(rb.isKinematic);

            // Losing window focus opens the pause menu with no key pressed.
            Host.Focus(false);
            Assert.True(Settings.gameObject.activeSelf);
            Assert.True(GameManager.Instance.paused);

            Tap("<Keyboard>/escape");
            // With the StoryEvents reference cleared, the next escape has to open the menu and
            // pause all the same.
            StoryEvents.current = null; // a scene without the story pauses as well
            Tap("<Keyboard>/escape");
            Assert.True(Settings.gameObject.activeSelf && GameManager.Instance.paused);
        }

        [Fact]
        public void PauseMenuSavesQuitsToTheMenuAndResetRemovesTheSave()
        {
            // Slot 2 is chosen so its files can be checked by path.
            GlobalInputManager.Instance.SaveNumber = 2;
            SceneManager.LoadNow(2);
            Frames();
            // The current level is named Lobby, and that name is what the save records as
            // LevelName.
            InLobby();
            Tap("<Keyboard>/escape");
            PauseButton("SaveButton").onClick.Invoke();
            Assert.Equal("Lobby", SaveSystem.Load().LevelName);
            Assert.True(File.Exists(SavePath(2)) && File.Exists(TimePath(2)));

            var gm = GameManager.Instance;
            GlobalInputManager.Instance.timerWasLoaded = true;
            PauseButton("MainMenuButton").onClick.Invoke();
            // Unity's overloaded == reports a destroyed object as null, so this checks that
            // quitting to the main menu destroyed the GameManager.
            Assert.True(gm == null);
            Assert.False(GlobalInputManager.Instance.timerWasLoaded);
            Frames();
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            // Leaving for the main menu keeps the slot's save file.
            Assert.True(File.Exists(SavePath(2)));

            SceneManager.LoadNow(2);
            Frames();
            // ResetGame deletes the current slot's save, and a frame later the main menu is the
            // active scene.
            Settings.ResetGame();
            Assert.False(File.Exists(SavePath(2)));
            Frames();
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        }
    }
}
