/*
 * Covers music and sound, small visual scripts, the level editor and the debug helpers. Each test
 * builds its own scene from StoryScene helpers, where Add makes components and With and Set fill
 * their fields by name, then drives input through Host and time through Frames. Several checks
 * read Host.Log, so messages the game scripts log can be asserted. The reset test swaps in a
 * builder for scene index 2 that counts its runs, so scene loads can be counted.
 */
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests;

// Music and sound, visual scripts, the level editor, debug tools.
public class MediaTests : StoryScene
{
    [Fact]
    public void SlidersTheCampfireTheStrangerAndTheHubStartReachTheMusicAndSounds()
    {
        var am = Music();
        var stemPlayer = Add<StemPlayer>("Stems", null, typeof(AudioLowPassFilter), typeof(AudioSource));
        With(stemPlayer, "audioLPF", stemPlayer.GetComponent<AudioLowPassFilter>(), "additionalStemSources", new List<AudioSource>(stemPlayer.GetComponents<AudioSource>()));
        var settings = Add<SettingsMenuScript>("Settings", null, typeof(Slider)); // the closed settings page
        Hidden(settings.gameObject);
        var slider = settings.GetComponent<Slider>();
        Set(settings, "SFXVolumeSlider", slider);
        // The slider reaches the settings script only through this listener, so setting its value
        // later is enough to change the SFX volume.
        slider.onValueChanged.AddListener(_ => settings.ChangeSFXVolume());
        var sfx = With(Add<SoundEffects>("Sfx"), "startingVolumes", new List<float>());
        Add<AudioSource>("Click", sfx.transform);
        Add<PlayAmbient>("Ambient");
        HubLevels(1);
        var cube = Cube(0);
        var fire = Add<Campfire>("Fire", Add<CampsiteManager>("Campsite").transform, typeof(AudioSource));
        With(fire, "fire", Add<SpriteRenderer>("Flame", fire.transform).transform, "fireGrowSound", fire.GetComponent<AudioSource>(), "planeManager", cube);
        Activate();
        Frames();
        var music = am.GetAudioSource();
        Assert.True(music.clip.name == "Song9" && music.isPlaying);

        // Half on the slider reads back as 0.35, both as the multiplied SFX volume and on the
        // click source.
        slider.value = 0.5f;
        Frames();
        Assert.Equal(0.35f, am.GetSFXMultipliedVolume(), 4);
        Assert.Equal(0.35f, sfx.audioSources[0].volume, 4);

        // Lighting the campfire fades the music out; it stops once silent.
        StandOn(cube, 5, 2);
        Frames(0.5f);
        Assert.InRange(music.volume, 0.1f, 0.4f);
        Frames(0.6f);
        Assert.False(music.isPlaying);
        // Leaving the lit fire's face brings the hub's music back, muffled, on the stems too.
        Frames(1f);
        // Back on face 0 the music plays again with a 600 Hz low-pass on both the music and the
        // stems.
        StandOn(cube, 0, 0);
        Frames();
        Assert.True(music.isPlaying);
        Assert.Equal(600f, am.GetComponent<AudioLowPassFilter>().cutoffFrequency);
        Assert.Equal(600f, stemPlayer.GetComponent<AudioLowPassFilter>().cutoffFrequency);

        Add<StrangerTheme>("StrangerArea"); // the stranger's place starts his theme
        Activate();
        Frames();
        Assert.True(music.clip.name == "Song29" && music.isPlaying);
        Add<RefreshHubMusic>("Hub"); // a hub starting up plays its biome's song, unfiltered
        Activate();
        Frames();
        // The hub's start plays Song1 and opens the stems' filter to 22000 Hz.
        Assert.True(music.clip.name == "Song1" && music.isPlaying);
        Assert.Equal(22000f, stemPlayer.GetComponent<AudioLowPassFilter>().cutoffFrequency);
    }

    [Fact]
    public void VisualScriptsSpinFollowFadeAndCrumble()
    {
        var spinner = Add<Rotate>("Loading", Add<Canvas>("Canvas").transform, typeof(RectTransform));
        var target = Obj("Player").transform;
        var cam = Add<CameraFollow>("Camera");
        cam.followTransform = target; cam.minX = -2; cam.maxX = 3; cam.minY = -1; cam.maxY = 1;
        var prefabs = new GameObject("Prefabs"); prefabs.SetActive(false);
        var block = Add<FallingBlocks>("Block", prefabs.transform, typeof(RectTransform), typeof(Image));
        With(block, "RT", block.transform, "image", block.GetComponent<Image>());
        var crumbling = Add<Crumbling>("Crumbling", null, typeof(AudioSource));
        With(crumbling, "audioSource", crumbling.GetComponent<AudioSource>(), "crumbleClips", new List<AudioClip> { Clip("a"), Clip("b"), Clip("c"), Clip("d") },
            "fallingBlockPrefab", block.gameObject, "fallingBlocksSprites", new List<Sprite> { null });
        Activate();
        // The target at x 10 is past maxX 3, so the camera stops at x 3 while y 0.5, inside [-1,
        // 1], is followed as is.
        target.position = new Vector3(10, 0.5f, 0);
        crumbling.Crumble();
        Frames(0.5f);
        // After 0.5 s the loading spinner stands at 270°.
        Assert.Equal(270f, spinner.transform.localEulerAngles.z, 1);
        Assert.Equal(new Vector3(3, 0.5f, 0), cam.transform.position);
        Assert.True(crumbling.GetComponent<AudioSource>().isPlaying);
        Frames(0.4f);
        Assert.Equal(16, crumbling.transform.childCount); // a block every 0.05 s for 0.8 s
        var first = crumbling.transform.GetChild(0).GetComponent<RectTransform>();
        // The first block has fallen below its anchor and lies within 1200 of the centre
        // horizontally.
        Assert.True(first.anchoredPosition.y < 0 && Mathf.Abs(first.anchoredPosition.x) <= 1200);
        Frames(3f);
        Assert.Equal(0, crumbling.transform.childCount); // fallen out of sight
    }

    [Fact]
    public void EditorToolsPlaceTilesThatUndoAndRedoFollow()
    {
        var grid = Add<GridData>("Grid", null, typeof(Grid));
        var map = grid.editorMap = Add<Tilemap>("Editor", grid.transform);
        var cam = Add<Camera>("Camera");
        cam.orthographic = true; cam.transform.position = new Vector3(0, 0, -10);
        var history = Add<BuildingHistoryManager>("History");
        With(Add<BuildingManager>("BuildingManager"), "gridData", grid, "historyManager", history, "editorCamera", cam);
        Button undo = Add<Button>("Undo"), redo = Add<Button>("Redo"), brush = Add<Button>("Brush");
        var toolButton = brush.gameObject.AddComponent<ToolButtonHandler>();
        With(Add<BuildingHistoryHandler>("HistoryButtons"), "undoButton", undo, "redoButton", redo, "historyManager", history);
        var eraser = Add<BuildingButtonIntermediary>("Eraser", null, typeof(Button));
        eraser.functionName = "EraserSelected";
        Add<BuildingButtonIntermediary>("Wrong", null, typeof(Button)).functionName = "Erase"; // BuildingManager has no such method
        var toolbarEraser = Add<Button>("ToolbarEraser");
        toolbarEraser.onClick.AddListener(Add<ToolManager>("ToolManager").Eraser); // wired in the inspector
        Activate();
        Frames();
        Assert.False(undo.interactable || redo.interactable);
        var tile = ScriptableObject.CreateInstance<Tile>();
        var tool = With(ScriptableObject.CreateInstance<EditorToolBaseSO>(), "previewTile", tile); // its Awake looks up the BuildingManager
        Set(toolButton, "tool", tool);
        void ClickAt(int x, int y)
        {
            // Aims at the cell's centre: world point (x + 0.5, y + 0.5) projected through the
            // orthographic camera, then a tap.
            Host.Set("<Mouse>/position", (Vector2)cam.WorldToScreenPoint(new Vector3(x + 0.5f, y + 0.5f, 0)));
            Tap("<Mouse>/leftButton");
        }
        TileBase At(int x, int y) => map.GetTile(new Vector3Int(x, y, 0));

        // Two placements leave undo enabled and redo not; undo takes back the last one at (2, 1),
        // and redo restores it and disables redo.
        brush.onClick.Invoke();
        ClickAt(0, 0);
        ClickAt(2, 1);
        Assert.True(At(0, 0) == tile && At(2, 1) == tile);
        Assert.True(undo.interactable && !redo.interactable);
        undo.onClick.Invoke(); Frames();
        Assert.Null(At(2, 1));
        Assert.True(undo.interactable && redo.interactable);
        redo.onClick.Invoke(); Frames();
        Assert.True(At(2, 1) == tile && !redo.interactable);

        eraser.GetComponent<Button>().onClick.Invoke();
        ClickAt(0, 0);
        Assert.Null(At(0, 0));
        ClickAt(5, 5); // nothing there: no step
        // Erasing (0, 0) was the last step, since (5, 5) made none, so two undos restore (0, 0)
        // and then remove (2, 1).
        undo.onClick.Invoke(); undo.onClick.Invoke(); Frames();
        Assert.True(At(0, 0) == tile && At(2, 1) == null);
        // The misnamed button's target is reported in the log.
        Assert.Contains("Error: Method Erase not found on BuildingManager.", Host.Log);
        brush.onClick.Invoke();
        ClickAt(3, 3);
        Assert.True(At(3, 3) == tile);
        toolbarEraser.onClick.Invoke();
        ClickAt(3, 3);
        Assert.Null(At(3, 3));
    }

    [Fact]
    public void TileCategoriesComeFromTheBuildablesInResources()
    {
        Tile back = ScriptableObject.CreateInstance<Tile>(), decor = ScriptableObject.CreateInstance<Tile>();
        void Buildable(string name, params object[] f) => Host.Assets["LevelEditorScriptables/Buildables/" + name] = With(ScriptableObject.CreateInstance<BuildingTileBaseSO>(), f);
        Buildable("Back", "tileBase", back, "tileLayer", TileLayer.Background, "savedTileType", SavedTileType.Background);
        Buildable("Door", "isNonTileObject", true); // no tile
        Buildable("Decor", "tileBase", decor, "tileLayer", TileLayer.Decor, "savedTileType", SavedTileType.GravityTiles);
        var h = With(Add<TileCategoryHandler>("TileCategories"), "exclusiveTiles", new List<TileBase> { decor });
        Activate();
        (TileLayer, SavedTileType, bool) Of(TileBase t) => (h.GetCategory(t), h.GetTileType(t), h.IsExclusive(t));
        Assert.Equal((TileLayer.Background, SavedTileType.Background, false), Of(back));
        Assert.Equal((TileLayer.Decor, SavedTileType.GravityTiles, true), Of(decor));
        // A tile no buildable lists falls back to Default, Blocks and not exclusive.
        Assert.Equal((TileLayer.Default, SavedTileType.Blocks, false), Of(ScriptableObject.CreateInstance<Tile>()));
    }

    [Fact]
    public void DebugToolsActOnlyInDebugModeAndReportWhatIsUnderTheMouse()
    {
        var story = Story(out _);
        Steam();
        MapCanvas();
        Saving();
        Hero();
        var npc = Add<NPCManager>("NPCManager");
        Add<StoryDebug>("StoryDebug");
        var glitch = Add<GlitchObjectManager>("Glitch");
        glitch.collectedItemsIndex = new List<int>();
        var rate = With(Add<FrameRateSetter>("FrameRate"), "targetFrameRate", 30, "targetTimeMultiplier", 0.5f);
        Add<Camera>("Main Camera").tag = "MainCamera";
        Add<BoxCollider>("Box").transform.position = new Vector3(0, 0, 5);
        Add<EventSystem>("EventSystem");
        Add<MouseHoverTest>("Hover");
        Add<RaycastLogger>("RaycastLogger");
        var picture = Add<TestingVariables>("Picture").gameObject;
        Activate();
        Host.Set("<Mouse>/position", new Vector2(Screen.width / 2f, Screen.height / 2f));
        Frames();
        // The frame-rate setter holds 30 fps at half speed while enabled; disabling it restores -1
        // and a time scale of 1.
        Assert.True(Application.targetFrameRate == 30 && Time.timeScale == 0.5f);
        Application.targetFrameRate = 60;
        Frames();
        Assert.Equal(30, Application.targetFrameRate); // held while it runs
        rate.enabled = false;
        Assert.True(Application.targetFrameRate == -1 && Time.timeScale == 1f);
        // The mouse sits at the screen centre, over the box at z 5, so the hover test logs it.
        Assert.Contains("3D Hovering over: Box", Host.Log);
        Assert.Contains("EventSystem exists: EventSystem", Host.Log);
        Assert.True(picture.activeSelf);
        DialogueLua.SetVariable("PictureOfPilo", true); // hidden once the dialogue sets its variable
        Frames();
        Assert.False(picture.activeSelf);

        // With debug off, H and slash change nothing.
        Tap("<Keyboard>/h");
        Host.Press("<Keyboard>/slash"); Frames(); Host.Release("<Keyboard>/slash");
        Assert.False(npc.mushroomsAcquired);
        Assert.Empty(glitch.collectedItemsIndex);
        GameManager.Instance.isDebugEnabled = true;
        // With debug on, H grants the mushrooms, the REMEMBER achievement and a saved storyData[1]
        // of "true"; T grants the translator.
        Tap("<Keyboard>/h");
        Assert.True(npc.mushroomsAcquired && story.playerHasMushrooms);
        Assert.True(SteamWorksObjectScript.Instance.GetAchievement("REMEMBER"));
        Assert.Equal("true", SaveSystem.Load().storyData[1]);
        Tap("<Keyboard>/t");
        Assert.True(npc.translatorAcquired && story.playerHasTranslator);
        Host.Press("<Keyboard>/slash"); Frames(3f / 60); Host.Release("<Keyboard>/slash");
        Assert.Equal(new List<int> { 0, 1, 2 }, glitch.collectedItemsIndex); // one item a frame while held
    }

    [Fact]
    public void TypingTheResetSequenceReloadsTheScene()
    {
        // The scene list must hold three scenes before index 2 can be loaded.
        SceneManager.BuildScenes.AddRange(new[] { "Intro", "MainMenu", "Game" });
        int loads = 0;
        Host.SceneBuilders[2] = () => { loads++; With(new GameObject("Debug").AddComponent<ResetToMain>(), "ResetSequence", "rst"); };
        SceneManager.LoadNow(2);
        Frames();
        // Typed against "rst": r s matches, x starts over, and r s matches again but the sequence
        // is still unfinished, so only the first LoadNow has counted; the next t completes it and
        // reloads.
        foreach (var key in new[] { "r", "s", "x", "r", "s" }) Tap("<Keyboard>/" + key); // a wrong key starts over
        Assert.Equal(1, loads);
        Tap("<Keyboard>/t");
        Frames();
        Assert.Equal(2, loads);
    }
}
