/*
 * Builds small scenes object by object and drives the story, journal, hint, NPC, campfire and
 * finale components with key taps, frame steps and direct calls. It then checks the objects,
 * dialogue variables, saves and achievements those components change. StoryScene holds the
 * builders. Add makes an object with extra components, With sets named fields from name and value
 * pairs, and Story, Music, HubLevels, Cube, MapCanvas, Saving and Hero assemble what the
 * components read when they start. Each test finishes its setup before calling Activate and
 * Frames. State is shared through GameManager.Instance, StoryEvents.current and DialogueLua.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using TMPro;
using Xunit;

namespace Game.Tests;

// Scene parts that the story and media tests share.
public abstract class StoryScene : Scene
{
    /// <summary>
    /// Space pages a comic forward panel by panel and closes it after its last panel.
    /// </summary>
    protected const string Next = "<Keyboard>/space";
    protected void Tap(string path) { Host.Press(path); Frames(); Host.Release(path); Frames(); }

    // A new object under parent (the root by default) with the other components, then T.
    protected T Add<T>(string name, Transform parent = null, params Type[] more) where T : Component
    {
        // A RectTransform is passed to the constructor, so a UI object is built with one. The loop
        // below skips it.
        var go = Array.IndexOf(more, typeof(RectTransform)) >= 0 ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        // SetParent with worldPositionStays false keeps the new object's local position, rotation
        // and scale at their defaults under the parent.
        if (parent == null) Root(go); else go.transform.SetParent(parent, false);
        foreach (var c in more) if (c != typeof(RectTransform)) go.AddComponent(c);
        // T is added last, so every listed component already exists when it is added.
        return go.AddComponent<T>();
    }
    /// <summary>
    /// pairs alternates field names and values. An odd count throws on the missing value, and a
    /// name that is not a string throws on the cast. Returning target lets calls be nested, as
    /// Story and HubLevels do.
    /// </summary>
    protected static T With<T>(T target, params object[] pairs)
    {
        for (int i = 0; i < pairs.Length; i += 2) Set(target, (string)pairs[i], pairs[i + 1]);
        return target;
    }
    /// <summary>
    /// Makes a mono clip at 1000 samples a second, so 1000 × seconds samples last that many
    /// seconds. For example, 96 gives 96000 samples, which is 96 s.
    /// </summary>
    protected static AudioClip Clip(string name, float seconds = 1f) => AudioClip.Create(name, (int)(1000 * seconds), 1, 1000, false);

    // StoryEvents with two comic strips (prefabs of three panels, ending in a photo event) and the comic canvas.
    protected StoryEvents Story(out GameObject canvas)
    {
        // Strips kept under an inactive object do not run their components, so they serve as
        // templates.
        var prefabs = new GameObject("Prefabs"); prefabs.SetActive(false);
        canvas = Obj("ComicCanvas", typeof(Canvas));
        var ev = With(Add<StoryEvents>("StoryEvents"), "comicCanvas", canvas.GetComponent<Canvas>(), "comicCanvasObjectRef", canvas);
        ev.comicStrips = new GameObject[2];
        for (int s = 0; s < 2; s++)
        {
            // Every strip fires the end event and counts as a photo comic. The finale test turns
            // strip 1 into a stranger reveal.
            var d = With(Add<StoryComicDisplay>("Comic" + s, prefabs.transform), "triggerComicEndEvent", true, "photoComic", true);
            for (int p = 0; p < 3; p++)
            {
                var panel = Obj("Panel" + p, d.transform); panel.SetActive(false);
                // Only the third panel replaces the one before it, which is why panel 1 is hidden
                // once panel 2 shows.
                d.panelList.Add(new ComicPanels { panelObject = panel, replacePrevious = p == 2 });
            }
            ev.comicStrips[s] = d.gameObject;
        }
        // Fresh events, so tests can add listeners and the comics can invoke them.
        ev.PhotoComicEnded = new UnityEvent(); ev.StoryComicEnded = new UnityEvent(); ev.StrangerComicEnded = new UnityEvent();
        return ev;
    }
    /// <summary>
    /// Looks the panel up by name under the given comic, so it works on a shown copy as well as on
    /// a template.
    /// </summary>
    protected static bool Shown(GameObject comic, int panel) => comic.transform.Find("Panel" + panel).gameObject.activeSelf;

    // The music: 32 blank songs of 10 s; the campfire's guitar song (28) lasts 96 s.
    protected AudioManager Music()
    {
        var am = MusicPlayer(Obj("AudioManager"));
        var songs = new List<AudioClip>();
        // Song i is named Song{i}, which the music asserts read. Every song lasts 10 s except song
        // 28, which lasts 96 s.
        for (int i = 0; i < 32; i++) songs.Add(Clip("Song" + i, i == 28 ? 96 : 10));
        return With(am, "songs", songs);
    }

    protected void Steam()
    {
        // The Steamworks behaviour is kept inactive. The tests read achievements back through
        // GetAchievement.
        var steam = Add<SteamWorksObjectScript>("Steam");
        var behaviour = Add<HeathenEngineering.SteamworksIntegration.SteamworksBehaviour>("SteamBehaviour", steam.transform);
        behaviour.gameObject.SetActive(false);
        Set(steam, "SteamBehaviour", behaviour);
    }

    // The hub's LevelManager as the barriers and the music read it (its loading screen is not run):
    // one plane whose barrier needs minCriteria levels, in the temple biome (song 1).
    protected LevelManager HubLevels(int minCriteria)
    {
        // Disabling the manager stops its Start and Update from running. Awake still runs when the
        // object activates.
        var lm = Add<LevelManager>("LevelManager", null, typeof(AudioSource));
        lm.enabled = false;
        With(lm, "LoadingFilterImage", Add<Image>("Filter"), "SceneTransOut", Obj("Out", typeof(Image)), "SceneTransIn", Obj("In", typeof(Image)));
        Add<SkyboxScript>("Skybox").enabled = false;
        // global:: selects the game's Plane type rather than UnityEngine.Plane, which the using
        // directive brings in.
        var plane = new global::Plane(); plane.boundaryMinCriteriaList.Add(minCriteria);
        lm.hubs = new List<Hub> { new Hub { planes = new List<global::Plane> { plane } } };
        // Clip 1 for the temple biome is why the campfire test hears Song1 when the player leaves
        // a lit fire's face.
        lm.Biomes.Add(new Biome { biomeType = BiomeType.Temple, BG_MusicClipID = 1 });
        return lm;
    }

    // A hub cube's PlaneManager as the player's moves leave it (walking, crossing edges): on a face, gravity toward an edge.
    protected static void StandOn(PlaneManager pm, int face, int edge)
    {
        // Replaces the current plane with a new one on the given face, then sets the gravity edge,
        // which the campfires read.
        pm.currentPlane = new PlaneManager.ShapedPlane(pm.AllPlanesGameObjects[face], 4, face, 10f);
        pm.gravityEdge = edge;
    }
    protected static PlaneManager Cube(int i)
    {
        // The cube is inactive, so its PlaneManager never starts.
        var cube = new GameObject("Cube" + i); cube.SetActive(false);
        var pm = cube.AddComponent<PlaneManager>();
        pm.AllPlanesGameObjects = new List<GameObject>();
        // Adds six faces, each with PlaneProperties. StandOn then puts the player on face 0 with
        // gravity edge 0.
        for (int f = 0; f < 6; f++) pm.AllPlanesGameObjects.Add(Obj("Face" + f, cube.transform, typeof(PlaneProperties)));
        StandOn(pm, 0, 0);
        return pm;
    }

    /// <summary>
    /// Builds a hint with text, an animator and a RectTransform, bound to the given input actions.
    /// It gets empty level and object names and a fresh InputManager holding the game's action
    /// asset.
    /// </summary>
    protected CustomHintScript Hint(string name, Transform parent, params string[] actions) =>
        With(Add<CustomHintScript>(name, parent, typeof(RectTransform), typeof(TextMeshProUGUI), typeof(Animator)), "InputActionName", new List<string>(actions), "HintBuild", new List<string>(),
            "LevelNameSpecific", "", "GameObjectNameSpecific", "", "InputManager", With(ScriptableObject.CreateInstance<typography.InputManager>(), "actions", new InputActions().asset));

    // The level map canvas as its Awake reads it: level name, intro and comic hints, the closed settings
    // page's toggles, and the tab notification that a pickup shows.
    protected LevelMapCanvas MapCanvas()
    {
        var map = Add<LevelMapCanvas>("LevelMapCanvas");
        Hint("TMP_NewHints IntroComic", map.transform);
        var settings = MenuScene.ClosedSettings(map.transform);
        // The tab notification is an Image with an exclamation image and a glyph text. Its
        // TabNotif gets its own InputManager.
        var tab = Add<Image>("TabNotif", map.transform, typeof(RectTransform)).gameObject;
        Add<Image>("Exclamation", tab.transform, typeof(RectTransform));
        Add<TextMeshProUGUI>("Glyph", tab.transform, typeof(RectTransform));
        Set(tab.AddComponent<TabNotif>(), "inputManager", ScriptableObject.CreateInstance<typography.InputManager>());
        return With(map, "tmp_levelName", Add<TextMeshProUGUI>("LevelName", map.transform, typeof(Animator)), "ComicHint", Hint("TMP_NewHints Comic", map.transform),
            "settingsMenuScript", settings, "TabNotif", tab);
    }

    // What a save needs besides the story: the switch states and the level the player is in.
    protected void Saving()
    {
        // Empty block lists let the StateManager save with no blocks. The current level is a
        // LevelSO named 1-1A.
        With(Add<StateManager>("StateManager"), "Moveableblocks", new List<ObjectScript>(), "gravityBlocks", new List<GravitySwitchState>());
        GameManager.Instance.currentLevelSO = ScriptableObject.CreateInstance<LevelSO>();
        GameManager.Instance.currentLevelSO.name = "1-1A";
    }

    // The hero in a level, under its face and the level's PlaneManager (whose own start is not run).
    protected Player Hero()
    {
        var pm = Add<PlaneManager>("Level");
        pm.enabled = false;
        pm.AllPlanesGameObjects = new List<GameObject>();
        // The Player sits under Level/Face/Blocks with two AudioSources, a Rigidbody, a sphere
        // collider and a RoundedBoxMesh. Its Sprite child is what Anim(hero) reads.
        var hero = Add<Player>("Player", Obj("Blocks", Obj("Face", pm.transform).transform).transform,
            typeof(AudioSource), typeof(AudioSource), typeof(Rigidbody), typeof(SphereCollider), typeof(RoundedBoxMesh));
        hero.tag = "Player";
        Obj("Sprite", hero.transform, typeof(Animator), typeof(SpriteRenderer));
        // Three collect sounds, each one second long.
        hero.CollectSFXs = new List<AudioClip> { Clip("c0"), Clip("c1"), Clip("c2") };
        return hero;
    }
    /// <summary>
    /// Returns the Animator of the given child, the first by default. Anim(npc, 1) reads the NPC's
    /// second child, its Sprite.
    /// </summary>
    protected static Animator Anim(Component c, int child = 0) => c.transform.GetChild(child).GetComponent<Animator>();
}

// Comics, journal, text logs, NPCs, finale story, campfires, hints.
public class StoryTests : StoryScene
{
    /// <summary>
    /// The barrier needs two completed levels and two are given, so its trigger opens strip 1 once
    /// the game starts.
    /// </summary>
    [Fact]
    public void BarrierComicPagesPanelByPanelThenClosesFiresItsEventAndTheBarrierFades()
    {
        var ev = Story(out var canvas);
        // Counts PhotoComicEnded calls, so the asserts can show that the event fires once and only
        // on closing.
        int photoEnded = 0; ev.PhotoComicEnded.AddListener(() => photoEnded++);
        HubLevels(2);
        var sfx = With(Add<SoundEffects>("Sfx"), "startingVolumes", new List<float>());
        Add<AudioSource>("Click", sfx.transform);
        var barrier = Obj("Barrier", typeof(Tilemap), typeof(BoundaryBlocks));
        Obj("Wall", barrier.transform, typeof(BoxCollider));
        With(Add<ComicTrigger>("Trigger", barrier.transform), "comicIndexToTrigger", 1);
        var gm = GameManager.Instance;
        gm.levelCompleted = true;
        gm.levelDatas.Add(new LevelInfo.LevelData("1-1A") { completed = true });
        gm.levelDatas.Add(new LevelInfo.LevelData("1-1B") { completed = true });
        Activate();
        barrier.GetComponent<BoundaryBlocks>().InitializeColliders(); // as PlaneManager.Start does
        Frames();

        var comic = ev.currentComic;
        Assert.Equal(new List<int> { 1 }, ev.shownComics);
        // While a comic is open, the game is not in play and the comic canvas is shown.
        Assert.True(ev.comicOpen && !gm.inGame && canvas.activeSelf);
        Assert.True(Shown(comic, 0) && !Shown(comic, 1));
        Tap(Next);
        Assert.True(Shown(comic, 1) && !Shown(comic, 2));
        Tap(Next);
        // The panel checks come after 0.4 s of frames, once panel 2 has replaced panel 1.
        Frames(0.4f);
        Assert.True(Shown(comic, 2) && !Shown(comic, 1));
        Tap(Next); // the first press after the last panel is swallowed
        Assert.True(comic != null && photoEnded == 0);
        Tap(Next);
        // comic == null uses Unity's overloaded equality, so it is true once the strip object has
        // been destroyed.
        Assert.True(comic == null && !canvas.activeSelf && gm.inGame && photoEnded == 1);
        Frames(0.75f);
        // Closing the comic fades the barrier's tilemap. It is partly faded after 0.75 s, and
        // after another second the barrier is inactive.
        Assert.InRange(barrier.GetComponent<Tilemap>().color.a, 0.3f, 0.7f);
        Frames(1f);
        Assert.False(barrier.activeSelf || ev.comicOpen);
    }

    [Fact]
    public void JournalComicStaysOpenAtItsEndAndGivesFocusBackToItsButton()
    {
        Story(out _);
        var es = Add<EventSystem>("EventSystem");
        var trigger = Add<StoryMenuComicTrigger>("Journal");
        trigger.thisCanvas = Add<Canvas>("JournalCanvas", trigger.transform);
        var button = Add<Button>("Memory0");
        // As the journal's memory button is wired: show its strip, and wait while it is read.
        button.onClick.AddListener(() => { trigger.GetStoryComicToShow(0); button.interactable = false; });
        Activate();
        es.SetSelectedGameObject(button.gameObject);
        // The click runs the listener above: the strip is shown and the button is locked.
        button.onClick.Invoke();
        Frames();
        // Reading the strip clears the UI selection.
        Assert.Null(es.currentSelectedGameObject);
        var comic = trigger.thisCanvas.transform.GetChild(0).gameObject;
        Tap(Next); Tap(Next); Tap(Next);
        Frames(0.2f);
        // After three presses the last panel shows, but the journal's comic stays open instead of
        // closing.
        Assert.True(comic != null && Shown(comic, 2) && button.interactable);
        Assert.Same(button.gameObject, es.currentSelectedGameObject);

        trigger.GetStoryComicToShow(5); // a button with no strip: the open comic goes, the miss is only logged
        Frames();
        Assert.True(comic == null);
        Assert.Contains("No Comic Strip for this button, should this be active?", Host.Log);
    }

    /// <summary>
    /// Logs 2 and 5 are gathered, comic 0 has been seen and the translator is owned. The menu is
    /// assembled from the panels, buttons and image updaters the journal reads.
    /// </summary>
    [Fact]
    public void JournalOpensOnTheNewestTextLogWithItsStoneAndDoodleAndClosesWithTab()
    {
        var ev = Story(out _);
        ev.textsGathered.AddRange(new[] { 2, 5 });
        ev.shownComics.Add(0);
        ev.playerHasTranslator = true;
        ev.tabNotif = Get<GameObject>(MapCanvas(), "TabNotif").GetComponent<TabNotif>();
        Obj("EventSystem", typeof(EventSystem), typeof(UnityEngine.InputSystem.UI.InputSystemUIInputModule));
        var ui = Add<UICamera>("UICamera");
        ui.Canvas = Obj("PauseCanvas"); Obj("Pause", ui.Canvas.transform);
        var pause = Obj("SettingsPage", ui.Canvas.transform); pause.SetActive(false);
        var menu = Hidden(Obj("StoryMenu"));
        With(ui, "settingsTransform", pause.transform, "StoryMenu", menu);
        Set(ev, "storyMenuObject", menu);
        var assets = Add<StoneAssets>("StoneAssets", menu.transform);
        // Each entry is a log's text by index, so the text shown tells which log was opened.
        assets.ancientTextArray = new[] { "zero", "one", "two", "three", "four", "the fifth log" };
        Sprite Art(string name) { var s = Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero); s.name = name; return s; }
        // Every doodle shares one name except index 5, so Doodle5 proves that log 5's doodle was
        // picked.
        assets.doodlesArray = Array.ConvertAll(new int[6], _ => Art("Doodle"));
        assets.doodlesArray[5] = Art("Doodle5");
        assets.stonesArray = new[] { Art("Stone0"), Art("Stone1"), Art("Stone2") };
        var stone = Add<UpdateStone>("StoneImage", menu.transform, typeof(Image));
        With(stone, "image", stone.GetComponent<Image>(), "stoneAssets", assets);
        var fill = Add<FillTextBoxWithLog>("LogText", menu.transform, typeof(TextMeshProUGUI), typeof(ScrollRect));
        With(fill, "logText", fill.GetComponent<TextMeshProUGUI>(), "scrollRect", fill.GetComponent<ScrollRect>(), "stoneAssets", assets, "updateStone", stone);
        var doodle = Add<UpdateDoodle>("Doodle", menu.transform, typeof(Image));
        With(doodle, "image", doodle.GetComponent<Image>(), "stoneAssets", assets, "scrollRect", fill.GetComponent<ScrollRect>());
        var buttons = Add<HandleButtons>("Buttons", menu.transform);
        var panels = menu.AddComponent<HandlePanels>();
        foreach (var name in new[] { "MainTextLogPanel", "TextLogDeniedPanel", "Stone", "ArrowUp", "ArrowDown", "MainMemoryPanel", "MemoryDeniedPanel", "ComicHint", "memoryTabButton", "textlogTabButton" })
            Set(panels, name, Obj(name, menu.transform, typeof(Button)));
        Set(panels, "handleButtons", buttons);
        buttons.allTextButtons = new GameObject[6];
        for (int i = 0; i < 6; i++)
        {
            // Takes a copy on each pass, because a lambda capturing i itself would see its final
            // value, 6, in every button.
            int log = i;
            var b = buttons.allTextButtons[i] = Obj("Text" + i, menu.transform, typeof(Button));
            b.SetActive(false);
            b.GetComponent<Button>().onClick.AddListener(() => { fill.getTextToFill(log); doodle.UpdateDoodles(log); panels.OpenStone(); });
        }
        buttons.allMemoryButtons = new[] { Obj("Memory0", menu.transform, typeof(Button)) };
        var memoryTab = Get<GameObject>(panels, "memoryTabButton").GetComponent<Button>();
        memoryTab.onClick.AddListener(panels.OpenMemoryPanel);
        Activate();
        Frames();

        Tap("<Keyboard>/tab");
        Assert.True(menu.activeSelf && !GameManager.Instance.inGame);
        // Only the buttons of gathered logs are active, and the newest log's button is selected.
        Assert.True(buttons.allTextButtons[2].activeSelf && buttons.allTextButtons[5].activeSelf && !buttons.allTextButtons[3].activeSelf);
        Assert.Same(buttons.allTextButtons[5], EventSystem.current.currentSelectedGameObject);
        Assert.Equal("the fifth log", fill.GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("Stone2", stone.GetComponent<Image>().sprite.name);
        Assert.Equal("Doodle5", doodle.GetComponent<Image>().sprite.name);
        Assert.True(Get<GameObject>(panels, "Stone").activeSelf);

        memoryTab.onClick.Invoke(); // without the mushrooms: the denied panel, the shown comic's button locked
        Assert.True(Get<GameObject>(panels, "MemoryDeniedPanel").activeSelf && !Get<GameObject>(panels, "MainTextLogPanel").activeSelf);
        Assert.False(buttons.allMemoryButtons[0].GetComponent<Button>().interactable);

        Tap("<Keyboard>/tab");
        Assert.True(!menu.activeSelf && GameManager.Instance.inGame);

        panels.NewestIs(false, 2); // as a pickup tells it: the next opening shows log 2, the one after the newest log again
        Tap("<Keyboard>/tab");
        Assert.Equal("two", fill.GetComponent<TextMeshProUGUI>().text);
        // One tap closes the journal and the next opens it again, back on the newest log.
        Tap("<Keyboard>/tab"); Tap("<Keyboard>/tab");
        Assert.Equal("the fifth log", fill.GetComponent<TextMeshProUGUI>().text);

        Tap("<Keyboard>/tab");
        StoryEvents.current = null; // a scene without the story: the key opens nothing and breaks nothing
        Tap("<Keyboard>/tab");
        Assert.DoesNotContain(Host.Log, l => l.StartsWith("Exception"));
    }

    /// <summary>
    /// Thirteen logs are gathered: every index from 0 to 13 except 3. Picking up 3 makes fourteen
    /// and picking up 14 makes the fifteenth.
    /// </summary>
    [Fact]
    public void TextLogsAreCollectedCountedSavedAndTheFifteenthReachesTheMilestone()
    {
        var ev = Story(out _);
        ev.textsGathered.AddRange(new[] { 0, 1, 2, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13 });
        Steam();
        var tab = Get<GameObject>(MapCanvas(), "TabNotif");
        Saving();
        Hidden(Obj("Journal", typeof(HandlePanels)));
        var hero = Hero().GetComponent<Collider>();
        Anim(hero).gameObject.AddComponent<CutsceneAnimationFinished>();
        var logs = Array.ConvertAll(new[] { 3, 14, 5 }, i => With(Add<TextLogPickup>("Log" + i, null, typeof(BoxCollider)), "textLogIndex", i));
        Activate();
        Frames();
        Assert.False(logs[2].gameObject.activeSelf); // gathered before: it does not come back

        logs[0].SendMessage("OnTriggerEnter", hero);
        Assert.False(logs[0].gameObject.activeSelf);
        // A pickup hides itself, starts the hero's Collecting animation, shows the tab
        // notification and stops input until the animation ends.
        Assert.True(Anim(hero).GetBool("Collecting") && tab.activeSelf && !Get<bool>(hero.GetComponent<Player>(), "inputsEnabled"));
        Anim(hero).GetComponent<CutsceneAnimationFinished>().OnCutsceneAnimationFinished(); // the collect animation's end
        Assert.True(!Anim(hero).GetBool("Collecting") && !Anim(hero).GetBool("Cutscene") && Get<bool>(hero.GetComponent<Player>(), "inputsEnabled"));
        Assert.False(DialogueLua.GetVariable("TextLogMilestoneReached").asBool);
        // Every pickup saves at once, so the slot already holds fourteen indices.
        Assert.Equal(14, SaveSystem.Load().textsIndicies.Count);

        logs[1].SendMessage("OnTriggerEnter", hero);
        Assert.True(DialogueLua.GetVariable("TextLogMilestoneReached").asBool);
        // The fifteenth log sets the milestone variable and the SAGE achievement, and it is saved.
        Assert.True(SteamWorksObjectScript.Instance.GetAchievement("SAGE"));
        Assert.Equal(15, SaveSystem.Load().textsIndicies.Count);
    }

    /// <summary>
    /// The scene holds a miner NPC with a glitch item, a hint volume and a bag, a glitch relic that
    /// is never used, and a sign without a voice. The asserts show that a conversation's end acts
    /// only on its own NPC.
    /// </summary>
    [Fact]
    public void TalkingToAnNpcStartsOneConversationAndItsEndReactionsRunOnce()
    {
        Add<DialogueSystemController>("Dialogue Manager");
        var glitch = Add<GlitchObjectManager>("Glitch");
        glitch.collectedItemsIndex = new List<int>();
        var player = Add<BoxCollider>("Player"); player.gameObject.tag = "Player";
        var block = Add<BoxCollider>("Block");
        var item = Add<ObjectInteract>("GlitchItem");
        // Index 4 is what the glitch manager records when the miner's conversation ends.
        item.glitchObjectIndex = 4;
        var volume = With(Add<ActivateHintsOnCollision>("HintVolume"), "HintObjectName", "None");
        var npc = Add<NPCInteract>("Miner", null, typeof(AudioSource), typeof(BoxCollider), typeof(DialogueSystemTrigger));
        npc.GetComponent<DialogueSystemTrigger>().conversation = "Miner 1";
        npc.interactMessage = Obj("Prompt", npc.transform);
        npc.playerCharacter = player.gameObject;
        npc.maxCooldown = 1f;
        With(npc, "inputManager", ScriptableObject.CreateInstance<typography.InputManager>(), "IsGlitchObject", true, "objectInteract", item, "ConnectedHint", volume,
            "animator", Add<Animator>("Sprite", npc.transform), "startIsMining", true);
        var art = new List<Sprite>();
        for (int i = 0; i < 6; i++) art.Add(Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero));
        npc.bag = With(Add<Bag>("Bag", npc.transform, typeof(SpriteRenderer)), "fillAmount", 2); // two thirds full
        // A fillAmount of 2 picks index 1 of a list. That is art[4] from the list without the
        // pickaxe while mining, and art[1] from the list with it while talking.
        npc.bag.bagSpritesWithPickaxe = art.GetRange(0, 3); npc.bag.bagSpritesWithoutPickaxe = art.GetRange(3, 3);
        Sprite Bag() => npc.bag.GetComponent<SpriteRenderer>().sprite;
        // Another glitch relic, never talked to: the miner's conversation end leaves it alone.
        var relic = Add<NPCInteract>("Relic", null, typeof(AudioSource), typeof(BoxCollider), typeof(DialogueSystemTrigger));
        relic.interactMessage = Obj("RelicPrompt", relic.transform);
        var otherItem = Add<ObjectInteract>("OtherGlitchItem");
        otherItem.glitchObjectIndex = 5;
        With(relic, "inputManager", ScriptableObject.CreateInstance<typography.InputManager>(), "IsGlitchObject", true, "objectInteract", otherItem);
        var sign = Add<NPCInteract>("Sign", null, typeof(BoxCollider), typeof(DialogueSystemTrigger)); // it has no voice (AudioSource)
        sign.GetComponent<DialogueSystemTrigger>().conversation = "Sign";
        sign.interactMessage = Obj("SignPrompt", sign.transform);
        sign.playerCharacter = player.gameObject;
        With(sign, "inputManager", ScriptableObject.CreateInstance<typography.InputManager>());
        // Advances one frame per sample and records the NPC's height scale after each frame.
        float[] Heights(int frames) => Array.ConvertAll(new int[frames], _ => { Frames(); return npc.transform.localScale.y; });
        Activate();
        Frames();
        Assert.Same(art[4], Bag());
        npc.bag.SendMessage("OnTriggerEnter", player); // bumped: it squishes and settles
        Frames(0.2f);
        // 0.2 s after the bump the bag is taller and thinner. 0.3 s later it is back to a scale of
        // one.
        Assert.True(npc.bag.transform.localScale.y > 1.1f && npc.bag.transform.localScale.x < 0.9f);
        Frames(0.3f);
        Assert.Equal(Vector3.one, npc.bag.transform.localScale);
        Tap("<Keyboard>/e");
        Assert.False(DialogueManager.IsConversationActive || npc.interactMessage.activeSelf); // not in reach yet

        npc.SendMessage("OnTriggerEnter", player);
        Frames();
        Assert.True(npc.interactMessage.activeSelf);
        npc.SendMessage("OnTriggerExit", block); // a block leaving the trigger leaves the player in reach
        Tap("<Keyboard>/e");
        // activeConversation is read from the Dialogue Manager by name.
        Assert.Equal("Miner 1", Get<string>(DialogueManager.instance, "activeConversation"));
        Assert.True(Bag() == art[1] && !Anim(npc, 1).GetBool("Mining")); // the pickaxe put in the bag to talk
        // The key used to talk sets the InputDevice variable to Keyboard. A gamepad press later
        // sets it to XboxController.
        Assert.Equal("Keyboard", DialogueLua.GetVariable("InputDevice").asString);
        Assert.False(GameManager.Instance.inGame);
        // Pressing in reach starts one conversation, not a second one on top of it.
        Assert.DoesNotContain(Host.Log, l => l.Contains("Another conversation is already active"));
        var talkSquish = Heights(21); // from its own height it dips first, stretches to 1.2 and settles back
        Assert.True(talkSquish[0] < 1f && talkSquish.Max() > 1.19f && Math.Abs(talkSquish[^1] - 1f) < 0.05f);

        // Backspace ends the conversation here. Its end runs the miner's reactions: the glitch
        // item is destroyed and recorded, the bag and mining come back, and the hint volume's
        // suppression switches.
        Tap("<Keyboard>/backspace");
        Assert.True(!DialogueManager.IsConversationActive && GameManager.Instance.inGame);
        // otherItem stays because the relic was never talked to.
        Assert.True(item == null && otherItem != null);
        Assert.True(Bag() == art[4] && Anim(npc, 1).GetBool("Mining"));
        Assert.Equal(new List<int> { 4 }, glitch.collectedItemsIndex);
        Assert.True(Get<bool>(volume, "DoesSuppressHint")); // switched once, not back and forth
        Tap("<Keyboard>/e");
        Assert.False(DialogueManager.IsConversationActive || npc.interactMessage.activeSelf); // cooling down

        Assert.InRange(Heights(70).Max(), 1.04f, 1.06f); // cooling down, it squishes idly every 1.1 s
        Tap("<Gamepad>/buttonNorth");
        Assert.Equal("XboxController", DialogueLua.GetVariable("InputDevice").asString);
        // Ending the dialogue again by a direct call switches the suppression back off.
        npc.EndDialogue();
        Assert.False(Get<bool>(volume, "DoesSuppressHint"));

        // A conversation that runs out by itself ends the miner's part; the sign beside him starts its own.
        Frames(1.1f);
        // 1.1 s of frames outlasts the one-second cooldown, so this press starts a conversation
        // again.
        Tap("<Keyboard>/e");
        DialogueManager.StopConversation(); // its last line
        Assert.True(Get<bool>(volume, "DoesSuppressHint"));
        sign.SendMessage("OnTriggerEnter", player);
        Frames();
        Tap("<Keyboard>/e");
        Assert.Equal("Sign", Get<string>(DialogueManager.instance, "activeConversation"));
        sign.EndDialogue();
        // The sign has no ConnectedHint, so its end leaves the volume as the miner's end left it.
        Assert.True(Get<bool>(volume, "DoesSuppressHint"));
    }

    /// <summary>
    /// The hub groups show the variant that each dialogue variable picks. The story is saved into
    /// storyData and restored from it.
    /// </summary>
    [Fact]
    public void HubPeopleFollowTheStoryStateWhichIsSavedAndLoaded()
    {
        var ev = Story(out _);
        for (int i = 0; i < 15; i++) ev.textsGathered.Add(i);
        Add<DialogueSystemController>("Dialogue Manager");
        Saving();
        var npc = Add<NPCManager>("NPCManager");
        // Each group is n inactive children of the NPCManager, so whichever become active were
        // chosen by the manager.
        GameObject[] Group(string name, int n) => Array.ConvertAll(new int[n], _ => { var g = Obj(name, npc.transform); g.SetActive(false); return g; });
        With(npc, "HubArchaeologists", Group("Archaeologist", 1), "HubAquas", Group("Aqua", 3), "HubStrangers", Group("Stranger", 3),
            "HubMiners", Group("Miner", 3), "finalTextLog", Group("FinalLog", 1)[0]);
        bool[] Showing(string group) => Array.ConvertAll(Get<GameObject[]>(npc, group), g => g.activeSelf);
        var finalLog = Get<GameObject>(npc, "finalTextLog");
        foreach (var (name, value) in new[] { ("CurrentStranger", 1), ("CurrentMiner", 2), ("CurrentAqua", 3), ("CurrentArchaeologist", 1) })
            DialogueLua.SetVariable(name, value);
        Activate();
        Frames();
        // inHub is set only after a frame, and another frame runs, so the groups are chosen as the
        // hub is entered.
        GameManager.Instance.inHub = true;
        Frames();
        // A value v shows child v - 1: stranger 1 shows the first, miner 2 the second and Aqua 3
        // the third.
        Assert.Equal(new[] { true, false, false }, Showing("HubStrangers"));
        Assert.Equal(new[] { false, true, false }, Showing("HubMiners"));
        Assert.Equal(new[] { false, false, true }, Showing("HubAquas"));
        Assert.Equal(new[] { true }, Showing("HubArchaeologists"));
        Assert.True(finalLog.activeSelf);

        // Completing act 1 moves the strangers on to their second variant.
        npc.actComplete(1);
        Assert.Equal(new[] { false, true, false }, Showing("HubStrangers"));
        DialogueLua.SetVariable("CurrentStranger", 5);
        npc.finaleStarted = true;
        npc.PlayerEnteredHub();
        // With the finale started and the stranger at 5, entering the hub shows no stranger.
        Assert.Equal(new[] { false, false, false }, Showing("HubStrangers"));

        GameManager.Instance.CreateSaveFile();
        var saved = SaveSystem.Load().storyData;
        // Entry 8 holds finaleStarted, and entries 10 to 13 hold the Aqua, miner, stranger and
        // archaeologist values: 3, 2, 5 and 1.
        Assert.Equal(new[] { "false", "false", "false", "1" }, saved.GetRange(0, 4));
        Assert.Equal(new[] { "true", "GoHome", "3", "2", "5", "1" }, saved.GetRange(8, 6));

        // Another session loads it (as GameManager.LoadSaveFile hands it on): 15 logs, fresh dialogue variables.
        DialogueLua.SetVariable("TextLogMilestoneReached", false);
        DialogueLua.SetVariable("CurrentStranger", 0);
        npc.finaleStarted = false;
        finalLog.SetActive(false);
        npc.storyDataToSave = saved;
        // Restoring brings back finaleStarted, the stranger's 5 and the milestone flag, while the
        // final log stays hidden.
        npc.setVariablesFromLoad();
        Assert.True(npc.finaleStarted);
        Assert.Equal(5, DialogueLua.GetVariable("CurrentStranger").asInt);
        Assert.True(DialogueLua.GetVariable("TextLogMilestoneReached").asBool);
        Assert.False(finalLog.activeSelf);

        npc.storyDataToSave = new List<string>(); // a save without story data
        npc.setVariablesFromLoad();
        // An empty list is reported in the log.
        Assert.Contains("Error: storyData Not found or empty", Host.Log);
    }

    /// <summary>
    /// Fire 0 starts lit. Standing on face 5 of a cube with gravity edge 2 lights that cube's fire,
    /// and lighting the third fire completes the campsite.
    /// </summary>
    [Fact]
    public void LightingTheLastOfThreeCampfiresCompletesTheCampsiteAndTheGuitarRocks()
    {
        var music = Music().GetAudioSource();
        Steam();
        HubLevels(0);
        var campsite = Add<CampsiteManager>("Campsite");
        var cubes = new PlaneManager[3];
        var flames = new SpriteRenderer[3];
        for (int i = 0; i < 3; i++)
        {
            var fire = Add<Campfire>("Fire" + i, campsite.transform, typeof(AudioSource));
            flames[i] = Add<SpriteRenderer>("Flame", fire.transform);
            // Each fire gets its own cube's PlaneManager, so StandOn on that cube is what lights
            // it.
            With(fire, "fire", flames[i].transform, "fireGrowSound", fire.GetComponent<AudioSource>(), "planeManager", cubes[i] = Cube(i), "turnedOn", i == 0);
        }
        var guitar = Add<Guitar>("Guitar", campsite.transform, typeof(SpriteRenderer)).transform;
        With(campsite, "guitar", guitar.GetComponent<Guitar>());
        // DeltaAngle turns the guitar's rotation from the 0 to 360 range into -180 to 180, so a
        // swing to the other side reads negative.
        float Rock() => Mathf.DeltaAngle(0, guitar.localEulerAngles.z);
        Activate();
        Frames();
        // A lit flame sits at y 0.565 and an unlit one at -3.3.
        Assert.Equal(0.565f, flames[0].transform.localPosition.y, 3); // placed lit: it counts as lit

        StandOn(cubes[1], 5, 2);
        Frames(2.5f);
        Assert.Equal(0.565f, flames[1].transform.localPosition.y, 3);
        // With two of the three fires lit, Song27 plays and the flame is white.
        Assert.Equal("Song27", music.clip.name);
        Assert.Equal(Color.white, flames[1].color);
        Assert.False(SteamWorksObjectScript.Instance.GetAchievement("REUNITE_THE_PAST"));
        Assert.Equal(-3.3f, flames[2].transform.localPosition.y, 3);

        StandOn(cubes[2], 5, 2);
        Frames(2.1f);
        // The last fire burns cyan, sets the achievement and starts the 96 s Song28.
        Assert.Equal(Color.cyan, flames[2].color);
        Assert.True(SteamWorksObjectScript.Instance.GetAchievement("REUNITE_THE_PAST"));
        Assert.True(music.clip.name == "Song28" && music.isPlaying);
        // The guitar rocks from the song's start: 48 half swings of 15 degrees over its 96 s.
        Assert.InRange(Rock(), 14f, 15f);
        // With 48 half swings over 96 s, each swing takes 2 s. The guitar goes from +15 at the
        // start, through 0 after about a second, to -15 after about two.
        Frames(0.9f);
        Assert.InRange(Rock(), -1f, 1f);
        Frames(1f);
        Assert.InRange(Rock(), -15f, -14f);

        // Leaving a fire lit before completion brings the hub's music back; coming back plays the completed song.
        StandOn(cubes[1], 0, 0); Frames();
        // Song1 is the temple biome's clip from HubLevels.
        Assert.Equal("Song1", music.clip.name);
        StandOn(cubes[1], 5, 2); Frames();
        Assert.Equal("Song28", music.clip.name);
    }

    /// <summary>
    /// Four hints with priorities 1 to 4, and two volumes that trigger them, show which hint takes
    /// the screen, how prompts follow the device and how transitions hide hints.
    /// </summary>
    [Fact]
    public void HintsShowByPriorityWithTheDevicesPromptAndGoWhenTheirControlIsUsed()
    {
        _ = GlobalInputManager.Instance; // up since the main menu, it follows the device in use
        var canvas = Obj("Canvas").transform;
        // TAG in the localisation key is replaced by the control's prompt: a generated sprite for
        // jump and the given strings for reset.
        var jump = With(Hint("TMP_NewHints Jump", canvas, "Gameplay/Jump"), "AutomaticallyGenerateSprite", true, "LocalizationKey", "Press TAG to jump", "PriorityLevel", 1);
        var reset = With(Hint("TMP_NewHints Reset", canvas, "Gameplay/ReloadScene"), "KeyboardSprite", "[R]", "XboxSprite", "[Dpad]", "PlaystationSprite", "[PS]", "LocalizationKey", "Hold TAG to restart", "PriorityLevel", 2);
        foreach (var h in new[] { jump, reset }) With(h, "ActiveEverywhere", true, "UsesDefaultDisableCase", true);
        var grab = With(Hint("TMP_NewHints Grab", canvas, "Gameplay/Grabbing"), "ActiveEverywhere", true, "IsRepeatable", true, "RepeatTime", 2f, "PriorityLevel", 3);
        var look = With(Hint("TMP_NewHints Look", canvas, "Gameplay/GnomonicSwitch"), "ActiveEverywhere", true, "isIntrusive", true, "PriorityLevel", 4);
        var player = Add<BoxCollider>("Player"); player.gameObject.tag = "Player";
        var jumpVolume = With(Add<ActivateHintsOnCollision>("JumpVolume"), "HintObjectName", "TMP_NewHints Jump");
        var resetVolume = With(Add<ActivateHintsOnCollision>("ResetVolume"), "HintObjectName", "TMP_NewHints Reset", "triggerOhWell", true);
        bool Trigger(CustomHintScript hint, string name) => hint.GetComponent<Animator>().GetBool(name);
        string Text(CustomHintScript hint) => hint.GetComponent<TextMeshProUGUI>().text;
        Steam();
        Activate();
        Frames();

        jumpVolume.SendMessage("OnTriggerEnter", player);
        Assert.True(jump.HintActive && Trigger(jump, "Activate"));
        Assert.Equal("Press <sprite name=\"space\"> to jump", Text(jump));
        Assert.False(jumpVolume.gameObject.activeSelf); // a volume works once

        resetVolume.SendMessage("OnTriggerEnter", player);
        // The reset volume's triggerOhWell flag sets the OH_WELL achievement.
        Assert.True(SteamWorksObjectScript.Instance.GetAchievement("OH_WELL"));
        Assert.True(reset.HintActive && Trigger(jump, "FastDeactivate")); // the higher priority takes the screen
        Assert.Same(reset, HintsMessageManager.Instance.GetCurrentHint());
        Assert.Equal("Hold [R] to restart", Text(reset)); // no input yet: the keyboard's prompts
        jump.ActivateHint(); // a lower one waits while it shows
        // The waiting hint schedules ActivateHint again with Invoke instead of showing.
        Assert.True(Trigger(jump, "FastDeactivate") && jump.IsInvoking("ActivateHint"));

        Tap("<Gamepad>/buttonEast"); // another device: the prompts follow it
        Assert.Equal("Hold [Dpad] to restart", Text(reset));
        // On a gamepad, jump's generated sprite becomes buttonSouth and reset shows its Xbox
        // string.
        Assert.Equal("Press <sprite name=\"buttonSouth\"> to jump", Text(jump));
        Tap("<DualShockGamepad>/buttonEast");
        Assert.Equal("Hold [PS] to restart", Text(reset));

        // Holding R for two frames uses reset's control, so its default disable case hides it.
        Host.Press("<Keyboard>/r"); Frames(); Frames(); Host.Release("<Keyboard>/r");
        Assert.True(!reset.HintActive && Trigger(reset, "Deactivate"));
        Frames(0.3f); // the waiting hint gets its turn
        Assert.True(jump.HintActive && Trigger(jump, "Activate"));
        Assert.Same(jump, HintsMessageManager.Instance.GetCurrentHint());

        // A transition hides an intrusive hint and gives the game back; a repeatable one repeats after it.
        look.ActivateHint(); Frames();
        // The intrusive look hint takes the game out of play while it is shown.
        Assert.False(GameManager.Instance.inGame);
        look.TemporarilyDisableDuringTransition();
        Assert.True(!look.HintActive && GameManager.Instance.inGame);
        Frames(2f);
        // grab repeats every 2 s, so it shows within two seconds, and again 2.5 s after a
        // transition hid it.
        Assert.True(grab.HintActive);
        grab.TemporarilyDisableDuringTransition();
        Assert.False(grab.HintActive);
        Frames(2.5f);
        Assert.True(grab.HintActive);
    }

    /// <summary>
    /// The finale's photo and stranger strips lead to the stranger's conversation. Activating the
    /// goal orb starts the finale and saves it, and a re-entered finale area keeps that state.
    /// </summary>
    [Fact]
    public void FinaleStrangerComicLeadsToItsConversationAndTheFinaleStartsAndIsSaved()
    {
        var ev = Story(out _);
        // Strip 1 becomes the stranger reveal, the strip that StrangerStoryComicIndex 1 points at.
        With(ev.comicStrips[1].GetComponent<StoryComicDisplay>(), "photoComic", false, "strangerReveal", true);
        var music = Music().GetAudioSource();
        Add<DialogueSystemController>("Dialogue Manager");
        var vignette = ScriptableObject.CreateInstance<UnityEngine.Rendering.Universal.Vignette>();
        var toning = ScriptableObject.CreateInstance<UnityEngine.Rendering.Universal.SplitToning>();
        // Both effects start off, so the comic's activation of them can be seen.
        vignette.active = toning.active = false;
        Add<UnityEngine.Rendering.Volume>("GlobalVolume").profile.components.AddRange(new UnityEngine.Rendering.VolumeComponent[] { vignette, toning });
        Steam();
        Saving();
        var npc = Add<NPCManager>("NPCManager");
        var hero = Hero();
        var brother = Add<BoxCollider>("Brother");
        for (int i = 0; i < 3; i++) Obj("Part" + i, brother.transform, typeof(Animator), typeof(SpriteRenderer));
        Add<ReunionTrigger>("Reunion").brother = brother.transform;
        GameObject stranger = Hidden(Obj("Stranger")), orb = Hidden(Obj("GoalOrb")), prompt = Obj("BrotherPrompt");
        var finale = With(Add<FinaleStoryScript>("Finale"), "PlayerCharacter", hero.gameObject, "BrotherCharacter", brother.gameObject, "ReunionTriggerObj", Obj("ReunionTrigger"),
            "BrotherPrompt", prompt, "StrangerCharacter", stranger, "StrangerStoryComicIndex", 1, "goalOrb", orb);
        var fox = Add<SwitchFoxPosition>("Fox");
        fox.foxLeft = Obj("FoxLeft"); fox.foxRight = Obj("FoxRight");
        Activate();
        Frames();
        // Song26 is playing once the finale area has started.
        Assert.Equal("Song26", music.clip.name);
        Assert.False(fox.foxLeft.activeSelf || fox.foxRight.activeSelf);

        finale.ActivateBrotherConversation(); // talking to the brother
        Assert.Equal("Brother 2", Get<string>(DialogueManager.instance, "activeConversation"));
        DialogueManager.StopConversation();
        finale.ActivatePhotoComicStrip(); // as his conversation asks, the photo first
        // Four presses: two panel steps, the swallowed press and the close.
        for (int i = 0; i < 4; i++) Tap(Next);
        Assert.Equal(new List<int> { 0 }, ev.shownComics);
        finale.ActivateStrangerComicStrip(); // as the brother's conversation asks
        // Opening the stranger strip switches the music to Song29.
        Assert.Equal("Song29", music.clip.name);
        var comic = ev.currentComic;
        for (int i = 0; i < 4; i++) Tap(Next); // three panels, the swallowed press, close
        Assert.True(comic == null && stranger.activeSelf && !prompt.activeSelf && !brother.enabled);
        Assert.Equal("Stranger - Finale", Get<string>(DialogueManager.instance, "activeConversation"));
        Assert.True(Anim(hero).GetBool("Stranger") && Anim(brother, 2).GetBool("Stranger"));
        // The vignette at 0.2 and the split toning come on with the conversation.
        Assert.True(vignette.active && toning.active && vignette.intensity.value == 0.2f);

        DialogueManager.StopConversation();
        ev.activateFinaleGoalOrb(); // as the stranger's conversation ends
        Assert.True(npc.finaleStarted && orb.activeSelf);
        Assert.True(!Anim(hero).GetBool("Stranger") && Anim(brother, 2).GetBool("EndAngry"));
        // Entry 8 of the saved story data is finaleStarted.
        Assert.Equal("true", SaveSystem.Load().storyData[8]);
        finale.gameObject.SetActive(false); orb.SetActive(false); vignette.active = false;
        finale.gameObject.SetActive(true); // the finale area entered again: no brother, stranger or reunion, the orb waits
        Assert.True(orb.activeSelf && vignette.active && !brother.gameObject.activeSelf && !stranger.activeSelf);
        Assert.False(Get<GameObject>(finale, "ReunionTriggerObj").activeSelf);

        // activateFox matches collider names. LeftCollider shows the left fox, and an unknown name
        // only leaves a log line.
        fox.activateFox("LeftCollider"); // the fox sitter's conversation picks a side
        fox.activateFox("Middle");
        Assert.True(fox.foxLeft.activeSelf && !fox.foxRight.activeSelf);
        Assert.Contains("Collider Not Recognised", Host.Log);
    }

    /// <summary>
    /// Strips sit at indices 6 and 7 with nulls before them, and FinalChoiceGoHome set to true
    /// makes the ending show strip 6.
    /// </summary>
    [Fact]
    public void TheEndingComicFollowsTheFinalChoiceAndTheEndScreenWaitsUntilItCloses()
    {
        var ev = Story(out var canvas);
        ev.comicStrips = new[] { null, null, null, null, null, null, ev.comicStrips[0], ev.comicStrips[1] };
        Add<DialogueSystemController>("Dialogue Manager");
        var end = Hidden(Obj("EndScene"));
        Set(canvas.AddComponent<FinaleComicScript>(), "endSceneCanvas", end);
        Activate();
        DialogueLua.SetVariable("FinalChoiceGoHome", true);
        Frames();
        Assert.Equal(new List<int> { 6 }, ev.shownComics); // the way home
        for (int i = 0; i < 3; i++) Tap(Next);
        // Three presses reach the swallowed press, and the end screen stays hidden while the comic
        // is open.
        Assert.False(end.activeSelf);
        Tap(Next);
        Assert.True(ev.currentComic == null && !canvas.activeSelf && end.activeSelf);
    }

    /// <summary>
    /// A shard waits until touched, flies to the origin in its own z plane at translateSpeed, then
    /// bursts into cosmetic bits and a copy of the comic strip.
    /// </summary>
    [Fact]
    public void AMemoryShardFliesToTheCentreThenBurstsIntoShardsAndItsComicStrip()
    {
        var prefabs = new GameObject("Prefabs"); prefabs.SetActive(false);
        var strip = Add<StoryComics>("Strip", prefabs.transform);
        strip.imagePositions = new List<Vector3> { Vector3.left, Vector3.right };
        strip.comicImages = new List<Sprite>();
        for (int i = 0; i < 2; i++) strip.comicImages.Add(Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero));
        strip.spriteRenderers = new List<SpriteRenderer> { Add<SpriteRenderer>("Left", strip.transform), Add<SpriteRenderer>("Right", strip.transform) };
        var shard = Add<MemoryShards>("Shard", null, typeof(SphereCollider));
        shard.transform.position = new Vector3(3, 4, 0.5f);
        shard.shardSprite = Obj("Sprite", shard.transform);
        shard.cosmeticShardsToSpawn = Obj("Bit", prefabs.transform); shard.comicPrefab = strip.gameObject; shard.translateSpeed = 10f;
        var player = Add<BoxCollider>("Player");
        Activate();
        Frames(0.5f);
        Assert.Equal(new Vector3(3, 4, 0.5f), shard.transform.position); // it waits to be touched
        shard.SendMessage("OnTriggerEnter", player);
        Frames(0.25f);
        // After 0.25 s at 10 units a second, it has moved 2.5 units along the 5-unit line from (3,
        // 4) toward (0, 0), so it is halfway, at (1.5, 2).
        Assert.True(Vector3.Distance(new Vector3(1.5f, 2f, 0.5f), shard.transform.position) < 1e-4f); // 10 units a second
        Frames(0.3f);
        // After 0.55 s it would have covered 5.5 units, more than the 5 needed. So it stops at the
        // centre, keeps its z of 0.5 and loses its sprite.
        Assert.True(shard.shardSprite == null && shard.transform.position == new Vector3(0, 0, 0.5f));
        // The 201 children are the spawned bits and the comic strip.
        Assert.Equal(201, shard.transform.childCount);
        var shown = shard.GetComponentInChildren<StoryComics>();
        // The strip copy's renderers get the comic images in list order.
        Assert.Equal(strip.comicImages, shown.spriteRenderers.ConvertAll(r => r.sprite));
        shard.SendMessage("OnTriggerEnter", player); // touched again once burst: nothing more
        Frames(0.1f);
        Assert.Equal(201, shard.transform.childCount);
    }
}
