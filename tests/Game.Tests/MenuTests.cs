/*
 * Builds, for the menu tests, the three build scenes as game objects: a main menu with its slot
 * panels, start options and settings menu, and a game scene whose LevelMapCanvas and UICamera hold
 * the pause menu. MenuScene registers one builder per build index, so each LoadNow or scene change
 * rebuilds that scene and refreshes the Menu, Settings and UiCamera fields the tests read. The
 * builders fix the child order of every panel, and the tests find buttons by that order, so
 * reordering children breaks them. MenuTests then runs the intro video, new game, continue, the
 * settings page, quit and the community link through clicks, taps and frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace Game.Tests
{
    /// <summary>The build scenes of the start: 0 the intro, 1 the main menu (with its settings menu), 2 the game
    /// (with the pause menu under UICamera), built as the scenes hold them.</summary>
    public abstract class MenuScene : Scene
    {
        protected MainMenuScript Menu;
        protected SettingsMenuScript Settings;
        protected UICamera UiCamera;
        /// <summary>
        /// Read when scene 1 is built, so a test has to set it before loading the main menu.
        /// </summary>
        protected bool MultipleSaves = true;
        /// <summary>
        /// Two separate 1 x 1 sprites; being distinct objects, Assert.Same can tell a toggle's on
        /// state from its off state.
        /// </summary>
        protected readonly Sprite On = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        protected readonly Sprite Off = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        /// <summary>
        /// Counts each build of the main menu, so a test can tell a single load from none or from a
        /// second one.
        /// </summary>
        protected int MenuLoads;
        /// <summary>More objects of the game scene, added before it wakes.</summary>
        protected Action GameExtras;

        protected MenuScene()
        {
            // Indices 0, 1 and 2 are named Intro, MainMenu and Game; tests load by index and check
            // the active scene by name.
            SceneManager.BuildScenes.AddRange(new[] { "Intro", "MainMenu", "Game" });
            Host.SceneBuilders[1] = () =>
            {
                // Each load of scene 1 counts and builds a fresh menu, and Settings is taken from
                // that menu, so it always refers to the newest scene's settings.
                MenuLoads++;
                Menu = BuildMenu(MultipleSaves, On, Off);
                Settings = Get<SettingsMenuScript>(Menu, "settingsMenuScript");
            };
            Host.SceneBuilders[2] = BuildGame;
        }

        protected static GameObject Ui(string name, Transform parent, params Type[] types)
        {
            var go = new GameObject(name, typeof(RectTransform));
            // Passing false keeps the object's local layout instead of its world position; each UI
            // object gets a RectTransform first, then the given components in order.
            go.transform.SetParent(parent, false);
            foreach (var t in types) go.AddComponent(t);
            return go;
        }
        /// <summary>
        /// For slot 2 these give Save_Main_2.save and SaveTime_Main_2.save under the persistent
        /// data path, the files the tests check for.
        /// </summary>
        protected static string SavePath(int slot) => Path.Combine(Application.persistentDataPath, $"Save_Main_{slot}.save");
        protected static string TimePath(int slot) => Path.Combine(Application.persistentDataPath, $"SaveTime_Main_{slot}.save");

        /// <summary>The main menu scene: its buttons, slot panels, start options and settings menu.</summary>
        internal static MainMenuScript BuildMenu(bool multipleSaves, Sprite on, Sprite off)
        {
            Obj("EventSystem", typeof(EventSystem));
            var canvas = Root(Ui("Canvas", null));
            var main = Ui("MainMenuSelection", canvas.transform);
            // Every menu button carries a Button, an Image and a RefreshButtonOnSelect.
            GameObject Btn(string n, Transform p) => Ui(n, p, typeof(Button), typeof(Image), typeof(RefreshButtonOnSelect));
            // Child order counts: MainMenuSelection holds NewGame 0, Continue 1, SettingsButton 2
            // and Quit 3, which MainButton indexes.
            var newGame = Btn("NewGame", main.transform); var cont = Btn("Continue", main.transform);
            var settingsButton = Btn("SettingsButton", main.transform); var quit = Btn("Quit", main.transform);
            var settings = BuildSettings(canvas.transform, on, off);
            var newSel = Hidden(Ui("NewGameSelection", canvas.transform));
            var contSel = Hidden(Ui("ContinueSelection", canvas.transform));
            // Back is added first here, so ContinueSelection has Back at 0 and slots 1 to 3 at
            // children 1 to 3, while NewGameSelection has slots at 0 to 2 followed by Back and
            // Help.
            Btn("Back", contSel.transform);
            for (int i = 1; i <= 3; i++) { Btn("NewSlot" + i, newSel.transform); Btn("ContinueSlot" + i, contSel.transform); }
            Btn("Back", newSel.transform); Btn("Help", newSel.transform);
            var start = Hidden(Ui("StartOptions", canvas.transform));
            // KeepOff is child 0, the only start option wired below, to NewGameStart.
            Btn("KeepOff", start.transform); Btn("KeepOn", start.transform);
            canvas.AddComponent<GraphicRaycaster>();
            canvas.AddComponent<AudioSource>(); canvas.AddComponent<AudioSource>();
            canvas.AddComponent<CursorSetter>().cursorTexture = new Texture2D(1, 1);
            var m = canvas.AddComponent<MainMenuScript>();
            Set(m, "NewGameButton", newGame); Set(m, "Continue_Button", cont);
            Set(m, "NewGameSelection", newSel); Set(m, "ContinueSelection", contSel); Set(m, "MainMenuSelection", main);
            Set(m, "IsUsingMultipleSaves", multipleSaves); Set(m, "startOptions", start);
            Set(m, "loadingScreen", Hidden(Ui("Loading", canvas.transform))); Set(m, "settingsMenuScript", settings);
            Set(settings, "SettingsButtonForMainMenu", settingsButton);
            newGame.GetComponent<Button>().onClick.AddListener(m.NewGame);
            cont.GetComponent<Button>().onClick.AddListener(m.Continue);
            settingsButton.GetComponent<Button>().onClick.AddListener(m.ToggleSettings);
            quit.GetComponent<Button>().onClick.AddListener(m.Quit);
            for (int i = 1; i <= 3; i++)
            {
                // The copy is needed because a for loop shares one i across iterations; without it
                // every lambda would see i after the loop, 4, and call with slot 4.
                int n = i;
                // The slot buttons are offset differently: slot 2 is newSel child 1 but contSel
                // child 2, because of the Back button at the start of the continue panel.
                newSel.transform.GetChild(i - 1).GetComponent<Button>().onClick.AddListener(() => m.NewGameSave(n));
                contSel.transform.GetChild(i).GetComponent<Button>().onClick.AddListener(() => m.ContinueFromSave(n));
            }
            start.transform.GetChild(0).GetComponent<Button>().onClick.AddListener(m.NewGameStart);
            // Activate comes after all fields and listeners are set, so the scripts wake with
            // their wiring in place.
            Activate();
            return m;
        }

        void BuildGame()
        {
            // The game scene: the pause menu is a settings menu under LevelMapCanvas, which
            // UICamera gets as its canvas and settings transform.
            Obj("EventSystem", typeof(EventSystem));
            var camera = Obj("UICamera");
            var canvas = Root(Ui("LevelMapCanvas", null));
            Ui("HUD", canvas.transform); Hidden(Ui("Dialogue", canvas.transform));
            // The game's settings menu also becomes the shared Settings field, replacing the one
            // from an earlier main menu.
            Settings = BuildSettings(canvas.transform, On, Off);
            var name = Ui("LevelName", canvas.transform, typeof(TextMeshProUGUI), typeof(Animator));
            Hidden(Ui("TMP_NewHints IntroComic", canvas.transform, typeof(CustomHintScript)));
            canvas.AddComponent<GraphicRaycaster>(); canvas.AddComponent<AudioSource>();
            var lmc = canvas.AddComponent<LevelMapCanvas>();
            Set(lmc, "tmp_levelName", name.GetComponent<TextMeshProUGUI>()); Set(lmc, "settingsMenuScript", Settings);
            // The credits and the finale timer are filled into LevelMapCanvas as its members.
            Set(lmc, "ScrollingCredits", Hidden(Ui("Credits", canvas.transform))); Set(lmc, "FinaleTimer", Hidden(Ui("FinaleTimer", canvas.transform)));
            Obj("StoryEvents", typeof(StoryEvents));
            Obj("DialogueManager", typeof(RegisterMyControls));
            var steam = Obj("Steam").AddComponent<SteamWorksObjectScript>();
            Set(steam, "SteamBehaviour", Hidden(Obj("SteamBehaviour", steam.transform, typeof(HeathenEngineering.SteamworksIntegration.SteamworksBehaviour))).GetComponent<HeathenEngineering.SteamworksIntegration.SteamworksBehaviour>());
            var state = Obj("StateManager").AddComponent<StateManager>();
            // The state manager starts with empty block lists.
            Set(state, "Moveableblocks", new List<ObjectScript>()); Set(state, "gravityBlocks", new List<GravitySwitchState>());
            camera.AddComponent<AudioSource>();
            UiCamera = camera.AddComponent<UICamera>();
            UiCamera.Canvas = canvas;
            Set(UiCamera, "settingsTransform", Settings.transform);
            // GameExtras runs last before Activate, so a test's extra objects exist when the scene
            // wakes; when it is null the scene stays as built.
            GameExtras?.Invoke();
            Activate();
        }

        /// <summary>A closed settings page with only the toggles LevelMapCanvas sets up, each with its label and state image.</summary>
        internal static SettingsMenuScript ClosedSettings(Transform parent)
        {
            // Each toggle gets Label and then State children, so child 1 is the image, as in
            // BuildSettings.
            var s = Hidden(Ui("Settings", parent)).AddComponent<SettingsMenuScript>();
            foreach (var f in new[] { "DebugButton", "RunInBackgroundButton", "FullScreenButton", "ScreenTiltButton", "VSyncButton" })
            {
                var b = Ui(f, s.transform);
                Ui("Label", b.transform); Ui("State", b.transform, typeof(Image));
                Set(s, f, b);
            }
            return s;
        }

        /// <summary>The settings menu: pages (6 and a save prompt), the side buttons, the language menu.</summary>
        internal static SettingsMenuScript BuildSettings(Transform parent, Sprite On, Sprite Off)
        {
            var go = Hidden(Ui("Settings", parent));
            var pages = Ui("Pages", go.transform);
            // Seven pages: Page0 to Page5, and SavePrompt at index 6; Pages is the settings
            // object's child 0, with Side and Languages as children 1 and 2.
            var p = Enumerable.Range(0, 7).Select(i => Ui(i == 6 ? "SavePrompt" : "Page" + i, pages.transform).transform).ToArray();
            // Page5 is the row of the save, load, lobby and main-menu buttons.
            p[5].gameObject.AddComponent<HorizontalLayoutGroup>(); // the save/load/lobby row, laid out again on each opening
            p[5].gameObject.AddComponent<LayoutGroupRefresher>();
            var side = Ui("Side", go.transform);
            // Back is Side's child 0 and General its child 1, the buttons the tests expect to be
            // selected when pausing and when opening from the main menu.
            foreach (var n in new[] { "Back", "General", "Graphics", "Controls", "Audio", "Extra" }) Ui(n, side.transform, typeof(Button), typeof(Image));
            var langs = Hidden(Ui("Languages", go.transform));
            var langBack = Ui("LanguagesBack", langs.transform, typeof(Button));
            var flags = Ui("Flags", langs.transform, typeof(Image));
            Ui("English", flags.transform, typeof(Image));
            var s = go.AddComponent<SettingsMenuScript>();
            go.AddComponent<LocaleSelector>();
            GameObject Toggle(string n, Transform page) { var b = Ui(n, page, typeof(Button)); Ui("Label", b.transform); Ui("State", b.transform, typeof(Image)); return b; }
            // Debug and RunInBackground go on page 0; FullScreen, Tilt and VSync on page 1.
            Set(s, "DebugButton", Toggle("Debug", p[0])); Set(s, "RunInBackgroundButton", Toggle("RunInBackground", p[0]));
            Set(s, "FullScreenButton", Toggle("FullScreen", p[1])); Set(s, "ScreenTiltButton", Toggle("Tilt", p[1])); Set(s, "VSyncButton", Toggle("VSync", p[1]));
            var res = Ui("Resolution", p[1], typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>();
            // Six options with Custom at index 5, the value a custom size saves as ResSelection.
            foreach (var o in new[] { "3840x2160", "2560x1440", "1920x1080", "1280x720", "854x480", "Custom" }) res.options.Add(new TMP_Dropdown.OptionData(o));
            // The value is set before the listener is added, so this change from 0 to 5 does not
            // call ChangeResOption during the build.
            res.value = 5;
            res.onValueChanged.AddListener(_ => s.ChangeResOption());
            Set(s, "ResOption", res);
            Set(s, "CustomWidth", Ui("Width", p[1], typeof(TMP_InputField)).GetComponent<TMP_InputField>());
            Set(s, "CustomHeight", Ui("Height", p[1], typeof(TMP_InputField)).GetComponent<TMP_InputField>());
            // A slider whose listener drops the new value and calls the handler, which takes none;
            // its minimum stays at the default 0.
            Slider Sl(string field, Transform page, float max, Action changed)
            {
                var sl = Ui(field, page, typeof(Slider)).GetComponent<Slider>();
                sl.maxValue = max;
                sl.onValueChanged.AddListener(_ => changed());
                Set(s, field, sl);
                return sl;
            }
            // Ranges: mouse 0 to 12, controller 0 to 100, each volume 0 to 1.
            Sl("MouseSlider", p[2], 12f, s.SetMouseSensitivityValue); Sl("ControllerSlider", p[2], 100f, s.SetControllerSensitivityValue);
            Sl("MasterVolumeSlider", p[3], 1f, s.ChangeMasterVolume); Sl("AmbientVolumeSlider", p[3], 1f, s.ChangeAmbientVolume); Sl("SFXVolumeSlider", p[3], 1f, s.ChangeSFXVolume);
            Set(s, "FullScreenOn", On); Set(s, "FullScreenOff", Off);
            Set(s, "Buttons", side); Set(s, "LanguagesMenu", langs); Set(s, "BackButton", langBack);
            // Only the Debug toggle, page 0's first child, is listed as selectable.
            Set(s, "SelectableObjects", new List<GameObject> { p[0].GetChild(0).gameObject });
            Set(s, "SelectableObjectsForSaveLoadExitLevel", new List<GameObject>());
            Set(s, "ChangeOnDownSaveLoadLobby", p[5].gameObject);
            // Each key is both the button's object name and the script member it fills; all four
            // buttons sit in Page5.
            var clicks = new Dictionary<string, UnityEngine.Events.UnityAction> { ["SaveButton"] = s.SaveGame, ["LoadButton"] = s.LoadGame, ["LobbyButton"] = s.GoToLobby, ["MainMenuButton"] = s.QuitToMain };
            foreach (var b in clicks) { var btn = Ui(b.Key, p[5], typeof(Button)); btn.GetComponent<Button>().onClick.AddListener(b.Value); Set(s, b.Key, btn); }
            Set(s, "LanguageMenuButton", Ui("LanguageMenuButton", p[0], typeof(Button)));
            return s;
        }

        protected static SettingsData SavedSettings() => SaveSystem.LoadSettings();
        /// <summary>
        /// Makes the current level a new LevelSO named Lobby, which a save then records as its
        /// level name.
        /// </summary>
        protected static void InLobby() { GameManager.Instance.currentLevelSO = ScriptableObject.CreateInstance<LevelSO>(); GameManager.Instance.currentLevelSO.name = "Lobby"; }
        /// <summary>
        /// Press, one frame, release, one frame, so the key is seen as pressed in one frame and
        /// released in the next.
        /// </summary>
        protected static void Tap(string path) { Host.Press(path); Frames(); Host.Release(path); Frames(); }
    }

    // The intro video, new game, continue, the first start, settings page, quit, community link.
    public class MenuTests : MenuScene
    {
        /// <summary>
        /// Child 0 of the menu's canvas is MainMenuSelection; i picks a button in the order
        /// BuildMenu added them.
        /// </summary>
        Button MainButton(int i) => Menu.transform.GetChild(0).GetChild(i).GetComponent<Button>();
        void Intro(double length, bool allowSkip = true, bool videoRuns = true)
        {
            var vp = Obj("Intro", typeof(VideoPlayer)).GetComponent<VideoPlayer>();
            vp.playOnAwake = false;
            vp.clip = new VideoClip { length = length };
            // With the player disabled the video never runs, so it never reports its end.
            vp.enabled = videoRuns;
            // The intro script is added straight to the current scene, not built through a scene
            // builder.
            var intro = vp.gameObject.AddComponent<PreMenuVideoPlayer>();
            intro.videoPlayer = vp;
            intro.allowSkip = allowSkip;
            Activate();
        }

        [Fact]
        public void IntroVideoEndsInTheMainMenuOnce()
        {
            Intro(3.0);
            // At exactly the clip's 3 s the intro's scene is still active, not a build scene, so
            // its index is -1; 0.2 s later the main menu is up, and 3 s more leave MenuLoads at 1,
            // so the end of the video loads the menu only once.
            Frames(3.0f);
            Assert.Equal(-1, SceneManager.GetActiveScene().buildIndex);
            Frames(0.2f);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Frames(3f);
            Assert.Equal(1, MenuLoads);
        }

        [Fact]
        public void AKeySkipsTheIntroUnlessSkipIsOffAndAStuckVideoTimesOut()
        {
            Intro(10.0);
            Frames(1f);
            // A key one second into a 10 s clip skips at once and logs the skip.
            Tap("<Keyboard>/space");
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
            Assert.Contains("Video skipped by input.", Host.Log);

            SceneManager.LoadNow(0);
            // The count is reset after reloading the intro, so only the loads caused by the stuck
            // video are counted.
            MenuLoads = 0;
            // The video never reports its end: the menu comes 2 s after the clip's length, keys ignored.
            Intro(4.0, allowSkip: false, videoRuns: false);
            // The timeout falls at 4 + 2 = 6 s: 1 s, the tap's two frames and 4.8 s stay just
            // under it with no load, and 0.5 s more passes it.
            Frames(1f);
            Tap("<Keyboard>/space");
            Frames(4.8f);
            Assert.Equal(0, MenuLoads);
            Frames(0.5f);
            Assert.Equal(1, MenuLoads);
        }

        [Fact]
        public void NewGameInASlotDeletesThatSlotOnlyAndStartsTheGame()
        {
            // Slots 1 and 2 have saves, and only slot 2 has a time file.
            File.WriteAllText(SavePath(1), "{}");
            File.WriteAllText(SavePath(2), "{}");
            File.WriteAllText(TimePath(2), "{\"overallTime\":99}");
            SceneManager.LoadNow(1);
            Frames();
            MainButton(0).onClick.Invoke();
            var newSel = Get<GameObject>(Menu, "NewGameSelection");
            Assert.True(newSel.activeSelf);
            Assert.Equal(newSel.transform.GetChild(0).gameObject, EventSystem.current.currentSelectedGameObject);

            // Child 1 of the new-game panel is slot 2.
            newSel.transform.GetChild(1).GetComponent<Button>().onClick.Invoke();
            Assert.False(File.Exists(SavePath(2)));
            Assert.False(File.Exists(TimePath(2)));
            Assert.True(File.Exists(SavePath(1)));
            Assert.Equal(2, GlobalInputManager.Instance.SaveNumber);
            // Every button of the slot panel is locked, though it has more children than the continue panel.
            Assert.All(newSel.GetComponentsInChildren<Button>(), b => Assert.False(b.interactable));
            // The start options follow with KeepOff selected; clicking it starts the game, which
            // is active after one more frame.
            var start = Get<GameObject>(Menu, "startOptions");
            Assert.True(start.activeSelf);
            Assert.Equal("KeepOff", EventSystem.current.currentSelectedGameObject.name);
            Frames(0.2f);
            start.transform.GetChild(0).GetComponent<Button>().onClick.Invoke();
            Frames();
            Assert.Equal("Game", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void SingleSaveNewGameRemovesTheSaveTheGameWroteAndContinueKeepsIt()
        {
            // Set before LoadNow(1), since the builder reads it when the menu is built.
            MultipleSaves = false;
            SaveSystem.Save(new SaveData { HubsReached = 4 });
            SaveSystem.SaveTime(500f, null, true); // the old run's clock, ended
            SceneManager.LoadNow(1);
            Frames();
            // Continue in single-save mode goes straight to the game with the save kept, locking
            // New Game in the meantime.
            MainButton(1).onClick.Invoke();
            Assert.False(MainButton(0).interactable);
            Frames();
            Assert.Equal("Game", SceneManager.GetActiveScene().name);
            Assert.Equal(4, SaveSystem.Load().HubsReached);

            SceneManager.LoadNow(1);
            Frames();
            // New Game deletes the file at SaveSystem.path and locks Continue, so the new game
            // finds no save and does not carry over the ended clock.
            MainButton(0).onClick.Invoke();
            Assert.False(File.Exists(SaveSystem.path));
            Assert.False(MainButton(1).interactable);
            Frames();
            Assert.Equal("Game", SceneManager.GetActiveScene().name);
            Assert.Null(SaveSystem.Load());
            Assert.False(GlobalInputManager.Instance.clockEnded);
        }

        [Fact]
        public void ContinueOffersOnlySlotsWithASaveAndLoadsTheChosenOne()
        {
            // Saves slot 1 with HubsReached 11 and slot 3 with 13, then sets SaveNumber to 0 so no
            // slot is current.
            foreach (int slot in new[] { 1, 3 })
            {
                GlobalInputManager.Instance.SaveNumber = slot;
                SaveSystem.Save(new SaveData { HubsReached = slot + 10 });
            }
            GlobalInputManager.Instance.SaveNumber = 0;
            SceneManager.LoadNow(1);
            var contSel = Get<GameObject>(Menu, "ContinueSelection");
            // The slot buttons are set as soon as the menu is built, before any frame: slot 2 has
            // no save, so it is locked and dimmed to alpha 100/255, about 0.392.
            Assert.True(contSel.transform.GetChild(1).GetComponent<Button>().interactable);
            Assert.False(contSel.transform.GetChild(2).GetComponent<Button>().interactable);
            Assert.Equal(100f / 255f, contSel.transform.GetChild(2).GetComponent<Image>().color.a, 3);
            Assert.True(contSel.transform.GetChild(3).GetComponent<Button>().interactable);
            Frames();
            MainButton(1).onClick.Invoke();
            Assert.True(contSel.activeSelf);
            Assert.Equal(contSel.transform.GetChild(0).gameObject, EventSystem.current.currentSelectedGameObject);

            // Child 3 is slot 3; loading it gives HubsReached 13, and every button of the panel is
            // locked while the game loads.
            contSel.transform.GetChild(3).GetComponent<Button>().onClick.Invoke();
            Assert.All(contSel.GetComponentsInChildren<Button>(), b => Assert.False(b.interactable));
            Frames();
            Assert.Equal("Game", SceneManager.GetActiveScene().name);
            Assert.Equal(13, SaveSystem.Load().HubsReached);
        }

        [Fact]
        public void SettingsPageOpensFromTheMenuAndEscapeReturnsQuitAndCommunityLink()
        {
            SceneManager.LoadNow(1);
            Frames();
            var main = Get<GameObject>(Menu, "MainMenuSelection");
            // Kept to check that focus comes back to this button when the settings close.
            var settingsButton = main.transform.GetChild(2).gameObject;
            MainButton(2).onClick.Invoke();
            Assert.False(main.activeSelf);
            Assert.True(Settings.gameObject.activeSelf);
            Assert.Equal("General", EventSystem.current.currentSelectedGameObject.name);
            // Page 0 is shown on opening and page 1 stays hidden.
            Assert.True(Settings.transform.GetChild(0).GetChild(0).gameObject.activeSelf);
            Assert.False(Settings.transform.GetChild(0).GetChild(1).gameObject.activeSelf);
            // In the main menu the save and load buttons are hidden; the first start wrote the defaults.
            Assert.False(Get<GameObject>(Settings, "SaveButton").activeSelf);
            // ResSelection 5 shows the defaults were written on first start.
            Assert.Equal(5, SavedSettings().ResSelection);
            Frames();

            Tap("<Keyboard>/escape");
            Assert.False(Settings.gameObject.activeSelf);
            Assert.True(main.activeSelf);
            // Escape closes the settings, shows the main buttons again and selects the settings
            // button.
            Assert.Equal(settingsButton, EventSystem.current.currentSelectedGameObject);

            // Opens the community link, which the test checks by prefix; Quit, button 3, then asks
            // the application to quit.
            Menu.Discord();
            Assert.StartsWith("https://discord.gg/", Application.LastOpenedURL);
            MainButton(3).onClick.Invoke();
            Assert.True(Application.QuitRequested);
        }
    }
}
