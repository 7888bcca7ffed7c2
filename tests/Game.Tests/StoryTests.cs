using System;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using TMPro;
using Xunit;

namespace Game.Tests
{
    // Scenes and parts that the story and media jobs share.
    public abstract class StoryScene : Scene
    {
        protected const string Next = "<Keyboard>/space";


        protected void Tap(string path) { Host.Press(path); Frames(); Host.Release(path); Frames(); }


        // StoryEvents with two comic strips (a prefab each, three panels), its canvas and end events.
        protected StoryEvents Story(out GameObject canvasObj)
        {
            var prefabs = new GameObject("Prefabs"); prefabs.SetActive(false);
            var strips = new GameObject[2];
            for (int s = 0; s < 2; s++)
            {
                var strip = Obj("Comic" + s, prefabs.transform, typeof(StoryComicDisplay));
                var d = strip.GetComponent<StoryComicDisplay>();
                for (int p = 0; p < 3; p++)
                {
                    var panel = Obj("Panel" + p, strip.transform); panel.SetActive(false);
                    d.panelList.Add(new ComicPanels { panelObject = panel, replacePrevious = p == 2 });
                }
                Set(Set(d, "triggerComicEndEvent", true), "photoComic", true);
                strips[s] = strip;
            }
            canvasObj = Obj("ComicCanvas", typeof(Canvas));
            var ev = Obj("StoryEvents", typeof(StoryEvents)).GetComponent<StoryEvents>();
            ev.comicStrips = strips;
            ev.PhotoComicEnded = new UnityEvent(); ev.StoryComicEnded = new UnityEvent(); ev.StrangerComicEnded = new UnityEvent();
            Set(ev, "comicCanvas", canvasObj.GetComponent<Canvas>());
            Set(ev, "comicCanvasObjectRef", canvasObj);
            return ev;
        }


        // The music: 32 blank songs of 10 s, the campfire's guitar song (28) 96 s long.
        protected AudioManager Music()
        {
            var am = Obj("AudioManager", typeof(AudioSource), typeof(AudioLowPassFilter), typeof(AudioManager)).GetComponent<AudioManager>();
            var songs = new List<AudioClip>();
            for (int i = 0; i < 32; i++) songs.Add(AudioClip.Create("Song" + i, 1000 * (i == 28 ? 96 : 10), 1, 1000, false));
            Set(am, "songs", songs);
            Set(am, "musicSource", am.GetComponent<AudioSource>());
            return am;
        }


        protected void Steam()
        {
            var steam = Obj("Steam", typeof(SteamWorksObjectScript));
            var behaviour = Obj("SteamBehaviour", steam.transform, typeof(HeathenEngineering.SteamworksIntegration.SteamworksBehaviour));
            behaviour.SetActive(false);
            Set(steam.GetComponent<SteamWorksObjectScript>(), "SteamBehaviour", behaviour.GetComponent<HeathenEngineering.SteamworksIntegration.SteamworksBehaviour>());
        }


        // The hub's LevelManager as the barrier reads it (levels per plane); its loading screen is not run.
        protected LevelManager HubLevels(int minCriteria)
        {
            var lm = Obj("LevelManager", typeof(AudioSource), typeof(LevelManager)).GetComponent<LevelManager>();
            lm.enabled = false;
            Set(lm, "LoadingFilterImage", Obj("Filter", typeof(Image)).GetComponent<Image>());
            Set(lm, "SceneTransOut", Obj("Out", typeof(Image)));
            Set(lm, "SceneTransIn", Obj("In", typeof(Image)));
            Obj("Skybox", typeof(SkyboxScript)).GetComponent<SkyboxScript>().enabled = false;
            var plane = new global::Plane(); plane.boundaryMinCriteriaList.Add(minCriteria);
            lm.hubs = new List<Hub> { new Hub { planes = new List<global::Plane> { plane } } };
            lm.Biomes.Add(new Biome { biomeType = BiomeType.Temple, BG_MusicClipID = 1 });
            return lm;
        }


        protected static bool Shown(GameObject comic, int panel) => comic.transform.Find("Panel" + panel).gameObject.activeSelf;



        // A hub cube's PlaneManager as the player's moves leave it (D2, D3): on face `face` with gravity toward edge `edge`.
        protected static void StandOn(PlaneManager pm, int face, int edge)
        {
            pm.currentPlane = new PlaneManager.ShapedPlane(pm.AllPlanesGameObjects[face], 4, face, 10f);
            pm.gravityEdge = edge;
        }

        protected static PlaneManager Cube(int i)
        {
            var cube = new GameObject("Cube" + i); cube.SetActive(false);
            var pm = cube.AddComponent<PlaneManager>();
            pm.AllPlanesGameObjects = new List<GameObject>();
            for (int f = 0; f < 6; f++) pm.AllPlanesGameObjects.Add(Obj("Face" + f, cube.transform, typeof(PlaneProperties)));
            StandOn(pm, 0, 0);
            return pm;
        }


        protected static GameObject Ui(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            foreach (var c in components) go.AddComponent(c);
            return go;
        }


        protected static CustomHintScript Hint(string name, Transform parent, params string[] actions)
        {
            var hint = Obj(name, parent, typeof(TextMeshProUGUI), typeof(Animator), typeof(CustomHintScript)).GetComponent<CustomHintScript>();
            Set(hint, "InputActionName", new List<string>(actions));
            Set(hint, "HintBuild", new List<string>());
            return hint;
        }


        // The level map canvas as its Awake reads it: the level name, the intro and comic hints, the
        // settings page's toggle buttons (closed) and the tab notification (shown when something is collected).
        protected LevelMapCanvas MapCanvas()
        {
            var canvas = Obj("LevelMapCanvas", typeof(LevelMapCanvas));
            var map = canvas.GetComponent<LevelMapCanvas>();
            Set(map, "tmp_levelName", Obj("LevelName", canvas.transform, typeof(TextMeshProUGUI), typeof(Animator)).GetComponent<TextMeshProUGUI>());
            Hint("TMP_NewHints IntroComic", canvas.transform);
            Set(map, "ComicHint", Hint("TMP_NewHints Comic", canvas.transform));
            var settings = Obj("Settings", canvas.transform, typeof(SettingsMenuScript));
            settings.SetActive(false);
            foreach (var name in new[] { "DebugButton", "RunInBackgroundButton", "FullScreenButton", "ScreenTiltButton", "VSyncButton" })
            {
                var button = Obj(name, settings.transform);
                Obj("Label", button.transform); Obj("State", button.transform, typeof(Image));
                Set(settings.GetComponent<SettingsMenuScript>(), name, button);
            }
            Set(map, "settingsMenuScript", settings.GetComponent<SettingsMenuScript>());
            var tab = Ui("TabNotif", canvas.transform, typeof(Image), typeof(TabNotif));
            Ui("Exclamation", tab.transform, typeof(Image));
            Ui("Glyph", tab.transform, typeof(TextMeshProUGUI));
            Set(tab.GetComponent<TabNotif>(), "inputManager", ScriptableObject.CreateInstance<typography.InputManager>());
            Set(map, "TabNotif", tab);
            return map;
        }


        // What a save needs besides the story: the switch states and the level the player is in.
        protected static void Saving(Transform root)
        {
            var sm = Obj("StateManager", root, typeof(StateManager)).GetComponent<StateManager>();
            Set(sm, "Moveableblocks", new List<ObjectScript>());
            Set(sm, "gravityBlocks", new List<GravitySwitchState>());
            var level = ScriptableObject.CreateInstance<LevelSO>(); level.name = "1-1A";
            GameManager.Instance.currentLevelSO = level;
        }


        // The hero in a level: under its face and the level's PlaneManager (whose own start, D2, is not run here).
        protected Player Hero()
        {
            var level = Obj("Level", typeof(PlaneManager));
            var pm = level.GetComponent<PlaneManager>();
            pm.enabled = false;
            pm.AllPlanesGameObjects = new List<GameObject>();
            var hero = Obj("Player", Obj("Blocks", Obj("Face", level.transform).transform).transform,
                typeof(AudioSource), typeof(AudioSource), typeof(Rigidbody), typeof(SphereCollider), typeof(RoundedBoxMesh), typeof(Player));
            hero.tag = "Player";
            Obj("Sprite", hero.transform, typeof(Animator), typeof(SpriteRenderer));
            hero.GetComponent<Player>().CollectSFXs = new List<AudioClip> { AudioClip.Create("c0", 10, 1, 100, false), AudioClip.Create("c1", 10, 1, 100, false), AudioClip.Create("c2", 10, 1, 100, false) };
            return hero.GetComponent<Player>();
        }


        protected static Sprite Art(string name) { var s = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero); s.name = name; return s; }


        // A hub NPC that talks through the dialogue stand-in; the player is whatever stands in its trigger.
        protected NPCInteract Npc(string name, string conversation, GameObject player)
        {
            var npc = Obj(name, typeof(AudioSource), typeof(BoxCollider), typeof(DialogueSystemTrigger), typeof(NPCInteract)).GetComponent<NPCInteract>();
            npc.GetComponent<DialogueSystemTrigger>().conversation = conversation;
            npc.interactMessage = Obj("Prompt", npc.transform);
            npc.playerCharacter = player;
            npc.maxCooldown = 1f;
            Set(npc, "inputManager", ScriptableObject.CreateInstance<typography.InputManager>());
            return npc;
        }


        // The hub's people: archaeologist, three aquas, three strangers, three miners, and the final text log.
        protected NPCManager People()
        {
            var npc = Obj("NPCManager", typeof(NPCManager)).GetComponent<NPCManager>();
            GameObject[] Group(string name, int n)
            {
                var all = new GameObject[n];
                for (int i = 0; i < n; i++) { all[i] = Obj(name + i, npc.transform); all[i].SetActive(false); }
                return all;
            }
            Set(npc, "HubArchaeologists", Group("Archaeologist", 1));
            Set(npc, "HubAquas", Group("Aqua", 3));
            Set(npc, "HubStrangers", Group("Stranger", 3));
            Set(npc, "HubMiners", Group("Miner", 3));
            Set(npc, "finalTextLog", Group("FinalLog", 1)[0]);
            return npc;
        }

        protected static bool[] Showing(NPCManager npc, string group) => Array.ConvertAll(Get<GameObject[]>(npc, group), g => g.activeSelf);


        protected static string Text(CustomHintScript hint) => hint.GetComponent<TextMeshProUGUI>().text;

        protected static bool Trigger(CustomHintScript hint, string name) => hint.GetComponent<Animator>().GetBool(name);
    }

    // E1 to E8: comics, journal, text logs, NPCs, finale story, campfires, hints.
    public class StoryTests : StoryScene
    {

        [Fact]
        public void BarrierComicPagesPanelByPanelThenClosesFiresItsEventAndTheBarrierFades()
        {
            var ev = Story(out var canvas);
            int photoEnded = 0; ev.PhotoComicEnded.AddListener(() => photoEnded++);
            HubLevels(2);
            var sfx = Obj("Sfx", typeof(SoundEffects));
            Set(sfx.GetComponent<SoundEffects>(), "startingVolumes", new List<float>());
            Obj("Click", sfx.transform, typeof(AudioSource));
            var barrier = Obj("Barrier", typeof(Tilemap), typeof(BoundaryBlocks));
            Obj("Wall", barrier.transform, typeof(BoxCollider));
            Set(Obj("Trigger", barrier.transform, typeof(ComicTrigger)).GetComponent<ComicTrigger>(), "comicIndexToTrigger", 1);
            var gm = GameManager.Instance;
            gm.levelCompleted = true;
            gm.levelDatas.Add(new LevelInfo.LevelData("1-1A") { completed = true });
            gm.levelDatas.Add(new LevelInfo.LevelData("1-1B") { completed = true });
            Activate();
            barrier.GetComponent<BoundaryBlocks>().InitializeColliders(); // as PlaneManager.Start does
            Frames();

            var comic = ev.currentComic;
            Assert.Equal(new List<int> { 1 }, ev.shownComics);
            Assert.True(ev.comicOpen && !gm.inGame && canvas.activeSelf);
            Assert.True(Shown(comic, 0) && !Shown(comic, 1));
            Tap(Next);
            Assert.True(Shown(comic, 1) && !Shown(comic, 2));
            Tap(Next);
            Frames(0.4f);
            Assert.True(Shown(comic, 2) && !Shown(comic, 1));
            Tap(Next); // the first press after the last panel is swallowed
            Assert.True(comic != null && photoEnded == 0);
            Tap(Next);
            Assert.True(comic == null && !canvas.activeSelf && gm.inGame);
            Assert.Equal(1, photoEnded);
            Frames(0.75f);
            Assert.InRange(barrier.GetComponent<Tilemap>().color.a, 0.3f, 0.7f);
            Frames(1f);
            Assert.False(barrier.activeSelf);
            Assert.False(ev.comicOpen);
        }


        [Fact]
        public void JournalComicStaysOpenAtItsEndAndGivesFocusBackToItsButton()
        {
            var ev = Story(out _);
            var es = Obj("EventSystem", typeof(EventSystem)).GetComponent<EventSystem>();
            var trigger = Obj("Journal", typeof(StoryMenuComicTrigger)).GetComponent<StoryMenuComicTrigger>();
            trigger.thisCanvas = Obj("JournalCanvas", trigger.transform, typeof(Canvas)).GetComponent<Canvas>();
            var button = Obj("Memory0", typeof(Button)).GetComponent<Button>();
            // As the journal's memory button is wired: show its strip, then wait while it is read.
            button.onClick.AddListener(() => { trigger.GetStoryComicToShow(0); button.interactable = false; });
            Activate();
            es.SetSelectedGameObject(button.gameObject);
            button.onClick.Invoke();
            Frames();
            Assert.Null(es.currentSelectedGameObject);
            var comic = trigger.thisCanvas.transform.GetChild(0).gameObject;
            Tap(Next); Tap(Next); Tap(Next);
            Frames(0.2f);
            Assert.True(Shown(comic, 2) && comic != null);
            Assert.True(button.interactable);
            Assert.Same(button.gameObject, es.currentSelectedGameObject);

            trigger.GetStoryComicToShow(5); // a button with no strip: the open comic goes, the miss is only logged
            Frames();
            Assert.True(comic == null);
            Assert.Contains("No Comic Strip for this button, should this be active?", Host.Log);
        }


        [Fact]
        public void LightingTheLastOfThreeCampfiresCompletesTheCampsiteAndTheGuitarRocks()
        {
            var music = Music().GetAudioSource();
            Steam();
            HubLevels(0);
            var campsite = Obj("Campsite", typeof(CampsiteManager));
            var cubes = new PlaneManager[3];
            var flames = new SpriteRenderer[3];
            for (int i = 0; i < 3; i++)
            {
                var fire = Obj("Fire" + i, campsite.transform, typeof(AudioSource), typeof(Campfire)).GetComponent<Campfire>();
                flames[i] = Obj("Flame", fire.transform, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
                Set(fire, "fire", flames[i].transform);
                Set(fire, "fireGrowSound", fire.GetComponent<AudioSource>());
                Set(fire, "planeManager", cubes[i] = Cube(i));
            }
            var guitar = Obj("Guitar", campsite.transform, typeof(SpriteRenderer), typeof(Guitar)).transform;
            Activate();
            Frames();
            Assert.Equal(-3.3f, flames[0].transform.localPosition.y, 3);

            for (int i = 0; i < 2; i++)
            {
                StandOn(cubes[i], 5, 2);
                Frames(2.5f);
                Assert.Equal(0.565f, flames[i].transform.localPosition.y, 3);
                Assert.Equal("Song27", music.clip.name);
                Assert.Equal(Color.white, flames[i].color);
                Assert.False(SteamWorksObjectScript.Instance.GetAchievement("REUNITE_THE_PAST"));
            }
            Assert.Equal(-3.3f, flames[2].transform.localPosition.y, 3);

            StandOn(cubes[2], 5, 2);
            Frames(2.1f);
            Assert.Equal(Color.cyan, flames[2].color);
            Assert.True(SteamWorksObjectScript.Instance.GetAchievement("REUNITE_THE_PAST"));
            Assert.Equal("Song28", music.clip.name);
            Assert.True(music.isPlaying);
            // The guitar starts its rock with the song: 48 half swings of 15 degrees over the song's 96 s.
            Assert.InRange(Mathf.DeltaAngle(0, guitar.localEulerAngles.z), 14f, 15f);
            Frames(0.9f);
            Assert.InRange(Mathf.DeltaAngle(0, guitar.localEulerAngles.z), -1f, 1f);
            Frames(1f);
            Assert.InRange(Mathf.DeltaAngle(0, guitar.localEulerAngles.z), -15f, -14f);

            // Leaving a fire lit before completion brings the hub's music back; returning plays the completed song.
            StandOn(cubes[0], 0, 0); Frames();
            Assert.Equal("Song1", music.clip.name);
            StandOn(cubes[0], 5, 2); Frames();
            Assert.Equal("Song28", music.clip.name);
        }


        [Fact]
        public void TextLogsAreCollectedCountedSavedAndTheFifteenthReachesTheMilestone()
        {
            var ev = Story(out _);
            ev.textsGathered.AddRange(new[] { 0, 1, 2, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13 });
            Steam();
            var map = MapCanvas();
            Saving(Root.transform);
            var panels = Obj("Journal", typeof(HandlePanels)); panels.SetActive(false);
            var hero = Hero();
            var pickups = new TextLogPickup[3];
            foreach (var (slot, index) in new[] { (0, 3), (1, 14), (2, 5) })
                Set(pickups[slot] = Obj("Log" + index, typeof(BoxCollider), typeof(TextLogPickup)).GetComponent<TextLogPickup>(), "textLogIndex", index);
            Activate();
            Frames();
            Assert.False(pickups[2].gameObject.activeSelf); // gathered before, so it does not come back

            pickups[0].SendMessage("OnTriggerEnter", hero.GetComponent<Collider>());
            Assert.False(pickups[0].gameObject.activeSelf);
            Assert.Equal(14, ev.textsGathered.Count);
            Assert.True(hero.transform.GetChild(0).GetComponent<Animator>().GetBool("Collecting"));
            Assert.True(Get<GameObject>(map, "TabNotif").activeSelf);
            Assert.False(DialogueLua.GetVariable("TextLogMilestoneReached").asBool);
            Assert.Equal(14, SaveSystem.Load().textsIndicies.Count);

            pickups[1].SendMessage("OnTriggerEnter", hero.GetComponent<Collider>());
            Assert.True(DialogueLua.GetVariable("TextLogMilestoneReached").asBool);
            Assert.True(SteamWorksObjectScript.Instance.GetAchievement("SAGE"));
            Assert.Contains(14, SaveSystem.Load().textsIndicies);
            Assert.Equal(15, SaveSystem.Load().textsIndicies.Count);
        }


        [Fact]
        public void JournalOpensOnTheNewestTextLogWithItsStoneAndDoodleAndClosesWithTab()
        {
            var ev = Story(out _);
            ev.textsGathered.AddRange(new[] { 2, 5 });
            ev.shownComics.Add(0);
            ev.playerHasTranslator = true;
            var map = MapCanvas();
            ev.tabNotif = Get<GameObject>(map, "TabNotif").GetComponent<TabNotif>();
            Obj("EventSystem", typeof(EventSystem), typeof(UnityEngine.InputSystem.UI.InputSystemUIInputModule));
            var ui = Obj("UICamera", typeof(UICamera)).GetComponent<UICamera>();
            ui.Canvas = Obj("PauseCanvas"); Obj("Pause", ui.Canvas.transform);
            var pause = Obj("SettingsPage", ui.Canvas.transform); pause.SetActive(false);
            Set(ui, "settingsTransform", pause.transform);

            var menu = Obj("StoryMenu"); menu.SetActive(false);
            Set(ev, "storyMenuObject", menu);
            Set(ui, "StoryMenu", menu);
            var assets = Obj("StoneAssets", menu.transform, typeof(StoneAssets)).GetComponent<StoneAssets>();
            assets.ancientTextArray = new[] { "zero", "one", "two", "three", "four", "the fifth log" };
            assets.doodlesArray = new Sprite[6]; for (int i = 0; i < 6; i++) assets.doodlesArray[i] = Art("Doodle" + i);
            assets.stonesArray = new[] { Art("Stone0"), Art("Stone1"), Art("Stone2") };
            var stoneImage = Obj("StoneImage", menu.transform, typeof(Image), typeof(UpdateStone));
            Set(Set(stoneImage.GetComponent<UpdateStone>(), "image", stoneImage.GetComponent<Image>()), "stoneAssets", assets);
            var text = Obj("LogText", menu.transform, typeof(TextMeshProUGUI), typeof(ScrollRect), typeof(FillTextBoxWithLog));
            var fill = text.GetComponent<FillTextBoxWithLog>();
            Set(fill, "logText", text.GetComponent<TextMeshProUGUI>()); Set(fill, "scrollRect", text.GetComponent<ScrollRect>());
            Set(fill, "stoneAssets", assets); Set(fill, "updateStone", stoneImage.GetComponent<UpdateStone>());
            var doodle = Obj("Doodle", menu.transform, typeof(Image), typeof(UpdateDoodle)).GetComponent<UpdateDoodle>();
            Set(Set(Set(doodle, "image", doodle.GetComponent<Image>()), "stoneAssets", assets), "scrollRect", text.GetComponent<ScrollRect>());

            var buttons = Obj("Buttons", menu.transform, typeof(HandleButtons)).GetComponent<HandleButtons>();
            var panels = menu.AddComponent<HandlePanels>();
            GameObject Part(string name) { var go = Obj(name, menu.transform, typeof(Button)); Set(panels, name, go); return go; }
            foreach (var name in new[] { "MainTextLogPanel", "TextLogDeniedPanel", "Stone", "ArrowUp", "ArrowDown", "MainMemoryPanel", "MemoryDeniedPanel", "ComicHint", "memoryTabButton", "textlogTabButton" }) Part(name);
            Set(panels, "handleButtons", buttons);
            buttons.allTextButtons = new GameObject[6];
            for (int i = 0; i < 6; i++)
            {
                int log = i;
                var b = buttons.allTextButtons[i] = Obj("Text" + i, menu.transform, typeof(Button));
                b.SetActive(false);
                b.GetComponent<Button>().onClick.AddListener(() => { fill.getTextToFill(log); doodle.UpdateDoodles(log); panels.OpenStone(); });
            }
            buttons.allMemoryButtons = new[] { Obj("Memory0", menu.transform, typeof(Button)) };
            Get<GameObject>(panels, "memoryTabButton").GetComponent<Button>().onClick.AddListener(panels.OpenMemoryPanel);
            Activate();
            Frames();

            Tap("<Keyboard>/tab");
            Assert.True(menu.activeSelf);
            Assert.False(GameManager.Instance.inGame);
            Assert.True(buttons.allTextButtons[2].activeSelf && buttons.allTextButtons[5].activeSelf && !buttons.allTextButtons[3].activeSelf);
            Assert.Same(buttons.allTextButtons[5], EventSystem.current.currentSelectedGameObject);
            Assert.Equal("the fifth log", text.GetComponent<TextMeshProUGUI>().text);
            Assert.Equal("Stone2", stoneImage.GetComponent<Image>().sprite.name);
            Assert.Equal("Doodle5", doodle.GetComponent<Image>().sprite.name);
            Assert.True(Get<GameObject>(panels, "Stone").activeSelf);

            // Without the mushrooms the memory tab shows its denied panel and the shown comic's button stays locked.
            Get<GameObject>(panels, "memoryTabButton").GetComponent<Button>().onClick.Invoke();
            Assert.True(Get<GameObject>(panels, "MemoryDeniedPanel").activeSelf);
            Assert.False(Get<GameObject>(panels, "MainTextLogPanel").activeSelf);
            Assert.False(buttons.allMemoryButtons[0].GetComponent<Button>().interactable);

            Tap("<Keyboard>/tab");
            Assert.False(menu.activeSelf);
            Assert.True(GameManager.Instance.inGame);
        }


        [Fact]
        public void TalkingToAnNpcStartsOneConversationAndItsEndReactionsRunOnce()
        {
            Obj("Dialogue Manager", typeof(DialogueSystemController));
            var glitch = Obj("Glitch", typeof(GlitchObjectManager)).GetComponent<GlitchObjectManager>();
            glitch.collectedItemsIndex = new List<int>();
            var player = Obj("Player", typeof(BoxCollider)); player.tag = "Player";
            var item = Obj("GlitchItem", typeof(ObjectInteract));
            item.GetComponent<ObjectInteract>().glitchObjectIndex = 4;
            var volume = Obj("HintVolume", typeof(ActivateHintsOnCollision)).GetComponent<ActivateHintsOnCollision>();
            Set(volume, "HintObjectName", "None");
            var npc = Npc("Miner", "Miner 1", player);
            Set(Set(Set(npc, "IsGlitchObject", true), "objectInteract", item.GetComponent<ObjectInteract>()), "ConnectedHint", volume);
            Activate();
            Frames();
            Assert.False(npc.interactMessage.activeSelf);
            Tap("<Keyboard>/e");
            Assert.False(DialogueManager.IsConversationActive); // not in reach yet

            npc.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
            Frames();
            Assert.True(npc.interactMessage.activeSelf);
            Tap("<Keyboard>/e");
            Assert.True(DialogueManager.IsConversationActive);
            Assert.Equal("Miner 1", Get<string>(DialogueManager.instance, "activeConversation"));
            Assert.Equal("Keyboard", DialogueLua.GetVariable("InputDevice").asString);
            Assert.False(GameManager.Instance.inGame);
            Assert.DoesNotContain(Host.Log, l => l.Contains("Another conversation is already active"));

            Tap("<Keyboard>/backspace");
            Assert.False(DialogueManager.IsConversationActive);
            Assert.True(GameManager.Instance.inGame);
            Assert.True(item == null);
            Assert.Equal(new List<int> { 4 }, glitch.collectedItemsIndex);
            Assert.True(Get<bool>(volume, "DoesSuppressHint")); // switched once, not back and forth
            Assert.False(npc.interactMessage.activeSelf);
            Tap("<Keyboard>/e");
            Assert.False(DialogueManager.IsConversationActive); // cooling down

            Frames(1f);
            Assert.True(npc.interactMessage.activeSelf);
            Tap("<Gamepad>/buttonNorth");
            Assert.Equal("XboxController", DialogueLua.GetVariable("InputDevice").asString);
            npc.EndDialogue();
            Assert.False(Get<bool>(volume, "DoesSuppressHint"));

            Frames(1.1f);
            npc.SendMessage("OnTriggerExit", player.GetComponent<Collider>());
            Tap("<Keyboard>/e");
            Assert.False(DialogueManager.IsConversationActive);
            Assert.False(npc.interactMessage.activeSelf);
        }


        [Fact]
        public void HubPeopleFollowTheStoryStateWhichIsSavedAndLoaded()
        {
            var ev = Story(out _);
            for (int i = 0; i < 15; i++) ev.textsGathered.Add(i);
            Obj("Dialogue Manager", typeof(DialogueSystemController));
            Saving(Root.transform);
            var npc = People();
            DialogueLua.SetVariable("CurrentStranger", 1);
            DialogueLua.SetVariable("CurrentMiner", 2);
            DialogueLua.SetVariable("CurrentAqua", 3);
            DialogueLua.SetVariable("CurrentArchaeologist", 1);
            Activate();
            Frames();
            GameManager.Instance.inHub = true;
            Frames();
            Assert.Equal(new[] { true, false, false }, Showing(npc, "HubStrangers"));
            Assert.Equal(new[] { false, true, false }, Showing(npc, "HubMiners"));
            Assert.Equal(new[] { false, false, true }, Showing(npc, "HubAquas"));
            Assert.Equal(new[] { true }, Showing(npc, "HubArchaeologists"));
            Assert.True(Get<GameObject>(npc, "finalTextLog").activeSelf);

            npc.actComplete(1);
            Assert.Equal(new[] { false, true, false }, Showing(npc, "HubStrangers"));
            DialogueLua.SetVariable("CurrentStranger", 5);
            npc.finaleStarted = true;
            npc.PlayerEnteredHub();
            Assert.Equal(new[] { false, false, false }, Showing(npc, "HubStrangers"));

            GameManager.Instance.CreateSaveFile();
            var saved = SaveSystem.Load().storyData;
            Assert.Equal(new[] { "false", "false", "false", "1" }, saved.GetRange(0, 4));
            Assert.Equal(new[] { "true", "GoHome", "3", "2", "5", "1" }, saved.GetRange(8, 6));

            // Another session: the journal holds the saved 15 logs, the dialogue variables are fresh.
            DialogueLua.SetVariable("TextLogMilestoneReached", false);
            DialogueLua.SetVariable("CurrentStranger", 0);
            npc.finaleStarted = false;
            Get<GameObject>(npc, "finalTextLog").SetActive(false);
            npc.storyDataToSave = saved;
            npc.setVariablesFromLoad();
            Assert.True(npc.finaleStarted);
            Assert.Equal(5, DialogueLua.GetVariable("CurrentStranger").asInt);
            Assert.True(DialogueLua.GetVariable("TextLogMilestoneReached").asBool);
            Assert.False(Get<GameObject>(npc, "finalTextLog").activeSelf);

            npc.storyDataToSave = new List<string>(); // a save without story data
            npc.setVariablesFromLoad();
            Assert.Contains("Error: storyData Not found or empty", Host.Log);
        }


        [Fact]
        public void HintsShowByPriorityWithTheDevicesPromptAndGoWhenTheirControlIsUsed()
        {
            _ = GlobalInputManager.Instance; // up since the main menu, it follows the device in use
            var canvas = Obj("Canvas");
            var jump = Hint("TMP_NewHints Jump", canvas.transform, "Gameplay/Jump");
            Set(Set(Set(jump, "AutomaticallyGenerateSprite", true), "LocalizationKey", "Press TAG to jump"), "PriorityLevel", 1);
            var reset = Hint("TMP_NewHints Reset", canvas.transform, "Gameplay/ReloadScene");
            Set(Set(Set(reset, "KeyboardSprite", "[R]"), "XboxSprite", "[Dpad]"), "LocalizationKey", "Hold TAG to restart");
            Set(reset, "PriorityLevel", 2);
            foreach (var h in new[] { jump, reset })
            {
                Set(Set(Set(h, "InputManager", ScriptableObject.CreateInstance<typography.InputManager>()), "ActiveEverywhere", true), "UsesDefaultDisableCase", true);
                Set(Set(h, "LevelNameSpecific", ""), "GameObjectNameSpecific", "");
            }
            var player = Obj("Player", typeof(BoxCollider)); player.tag = "Player";
            ActivateHintsOnCollision Volume(string hint)
            {
                var v = Obj("Volume " + hint, typeof(BoxCollider), typeof(ActivateHintsOnCollision)).GetComponent<ActivateHintsOnCollision>();
                return Set(v, "HintObjectName", hint);
            }
            var jumpVolume = Volume("TMP_NewHints Jump");
            var resetVolume = Volume("TMP_NewHints Reset");
            Set(resetVolume, "triggerOhWell", true);
            Steam();
            Activate();
            Frames();
            Host.Press("<Keyboard>/leftArrow"); Host.Release("<Keyboard>/leftArrow"); Frames(); // the keyboard in use

            jumpVolume.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
            Assert.True(jump.HintActive && Trigger(jump, "Activate"));
            Assert.Equal("Press <sprite name=\"space\"> to jump", Text(jump));
            Assert.False(jumpVolume.gameObject.activeSelf); // a volume works once

            resetVolume.SendMessage("OnTriggerEnter", player.GetComponent<Collider>());
            Assert.True(SteamWorksObjectScript.Instance.GetAchievement("OH_WELL"));
            Assert.True(reset.HintActive);
            Assert.True(Trigger(jump, "FastDeactivate")); // the higher priority hint takes the screen
            Assert.Same(reset, HintsMessageManager.Instance.GetCurrentHint());
            jump.ActivateHint(); // a lower one waits while it shows
            Assert.True(Trigger(jump, "FastDeactivate") && jump.IsInvoking("ActivateHint"));

            Tap("<Gamepad>/buttonEast"); // another device: the prompts follow it
            Assert.Equal("Hold [Dpad] to restart", Text(reset));
            Assert.Equal("Press <sprite name=\"buttonSouth\"> to jump", Text(jump));

            Host.Press("<Keyboard>/r"); Frames(); Frames(); Host.Release("<Keyboard>/r");
            Assert.False(reset.HintActive);
            Assert.True(Trigger(reset, "Deactivate"));
            Frames(0.3f); // the waiting hint gets its turn
            Assert.True(jump.HintActive && Trigger(jump, "Activate"));
            Assert.Same(jump, HintsMessageManager.Instance.GetCurrentHint());
        }
    }
}
