using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // F1 to F4: music and sound, visual scripts, the level editor, debug tools.
    public class MediaTests : StoryScene
    {
        static float[] Volumes(List<AudioSource> sources) => sources.ConvertAll(s => Mathf.Round(s.volume * 1000) / 1000).ToArray();

        [Fact]
        public void SlidersStemsLowPassAndPauseReachTheMusicAndSounds()
        {
            var am = Music();
            var stems = new List<AudioClip> { AudioClip.Create("Drums", 10, 1, 1, false), AudioClip.Create("Bass", 10, 1, 1, false), AudioClip.Create("Lead", 10, 1, 1, false) };
            Set(am, "songStems", new List<AudioManager.SongStems> { new AudioManager.SongStems { songID = 1, stems = stems } });
            var stemPlayer = Obj("Stems", typeof(AudioLowPassFilter), typeof(AudioSource), typeof(AudioSource), typeof(AudioSource), typeof(StemPlayer)).GetComponent<StemPlayer>();
            var sources = new List<AudioSource>(stemPlayer.GetComponents<AudioSource>());
            Set(Set(stemPlayer, "audioLPF", stemPlayer.GetComponent<AudioLowPassFilter>()), "additionalStemSources", sources);
            var settings = Obj("Settings", typeof(Slider), typeof(SettingsMenuScript));
            settings.SetActive(false);
            var slider = settings.GetComponent<Slider>();
            Set(settings.GetComponent<SettingsMenuScript>(), "SFXVolumeSlider", slider);
            slider.onValueChanged.AddListener(_ => settings.GetComponent<SettingsMenuScript>().ChangeSFXVolume());
            var sfx = Obj("Sfx", typeof(SoundEffects)).GetComponent<SoundEffects>();
            Set(sfx, "startingVolumes", new List<float>());
            Obj("Click", sfx.transform, typeof(AudioSource));
            Obj("Ambient", typeof(PlayAmbient));
            Activate();
            Frames();
            var music = am.GetAudioSource();
            Assert.Equal("Song9", music.clip.name);
            Assert.True(music.isPlaying);
            Assert.Equal(new float[] { 0, 0, 0 }, Volumes(sources));

            slider.value = 0.5f;
            Frames();
            Assert.Equal(0.35f, am.GetSFXMultipliedVolume(), 4);
            Assert.Equal(0.35f, sfx.audioSources[0].volume, 4);

            am.ChangeSong(1, 2, 1); // a biome a fifth done: its first stem is heard
            Assert.Equal(new[] { "Drums", "Bass", "Lead" }, sources.ConvertAll(s => s.clip.name));
            Assert.Equal(new[] { 0.49f, 0f, 0f }, Volumes(sources));
            am.ChangeSong(1, 2, 2); // more done: the same song goes on, one more stem joins
            Assert.True(music.isPlaying && sources[2].isPlaying);
            Assert.Equal(new[] { 0.49f, 0.49f, 0f }, Volumes(sources));
            am.backgroundVolume = 1f;
            Frames();
            Assert.Equal(0.7f, music.volume, 4);
            Assert.Equal(0.7f, sources[1].volume, 4);

            am.ToggleLowPass(true);
            Assert.Equal(600f, am.GetComponent<AudioLowPassFilter>().cutoffFrequency);
            Assert.Equal(600f, stemPlayer.GetComponent<AudioLowPassFilter>().cutoffFrequency);
            am.ToggleLowPass(false);
            Assert.Equal(22000f, stemPlayer.GetComponent<AudioLowPassFilter>().cutoffFrequency);

            am.Pause(); am.Pause(); // Standby calls it every idle frame
            Frames();
            Assert.False(music.isPlaying);
            Assert.Equal(new float[] { 0, 0, 0 }, Volumes(sources));
            am.PlayAudio(); am.PlayAudio();
            Frames();
            Assert.True(music.isPlaying);
            Assert.Equal(0.7f, sources[0].volume, 4);

            am.FadeOutCoroutine(); // as a campfire is lit
            Frames(1.1f);
            Assert.False(music.isPlaying);
            am.ChangeSong(40); // no such song: silence
            Assert.Null(music.clip);
            Assert.Equal(new float[] { 0, 0, 0 }, Volumes(sources));
        }

        [Fact]
        public void EditorToolsPlaceTilesThatUndoAndRedoFollow()
        {
            var grid = Obj("Grid", typeof(Grid), typeof(GridData)).GetComponent<GridData>();
            var map = grid.editorMap = Obj("Editor", grid.transform, typeof(Tilemap)).GetComponent<Tilemap>();
            var cam = Obj("Camera", typeof(Camera)).GetComponent<Camera>();
            cam.orthographic = true; cam.transform.position = new Vector3(0, 0, -10);
            var history = Obj("History", typeof(BuildingHistoryManager)).GetComponent<BuildingHistoryManager>();
            var bm = Obj("BuildingManager", typeof(BuildingManager)).GetComponent<BuildingManager>();
            Set(Set(Set(bm, "gridData", grid), "historyManager", history), "editorCamera", cam);
            Button Btn(string name, System.Type handler = null) => Obj(name, typeof(Button), handler ?? typeof(Image)).GetComponent<Button>();
            Button undo = Btn("Undo"), redo = Btn("Redo"), brush = Btn("Brush", typeof(ToolButtonHandler));
            var handler = Obj("HistoryButtons", typeof(BuildingHistoryHandler)).GetComponent<BuildingHistoryHandler>();
            Set(Set(Set(handler, "undoButton", undo), "redoButton", redo), "historyManager", history);
            var eraser = Obj("Eraser", typeof(Button), typeof(BuildingButtonIntermediary));
            eraser.GetComponent<BuildingButtonIntermediary>().functionName = "EraserSelected";
            // A button naming a method that BuildingManager does not have.
            Obj("Wrong", typeof(Button), typeof(BuildingButtonIntermediary)).GetComponent<BuildingButtonIntermediary>().functionName = "Erase";
            Activate();
            Frames();
            var tile = ScriptableObject.CreateInstance<Tile>();
            var tool = ScriptableObject.CreateInstance<EditorToolBaseSO>(); // its Awake looks up the BuildingManager
            Set(tool, "previewTile", tile);
            Set(brush.GetComponent<ToolButtonHandler>(), "tool", tool);
            Assert.False(undo.interactable || redo.interactable);

            void ClickAt(int x, int y)
            {
                Host.Set("<Mouse>/position", (Vector2)cam.WorldToScreenPoint(new Vector3(x + 0.5f, y + 0.5f, 0)));
                Tap("<Mouse>/leftButton");
            }
            brush.onClick.Invoke();
            ClickAt(0, 0);
            ClickAt(2, 1);
            Assert.Same(tile, map.GetTile(new Vector3Int(0, 0, 0)));
            Assert.Same(tile, map.GetTile(new Vector3Int(2, 1, 0)));
            Assert.True(undo.interactable && !redo.interactable);

            undo.onClick.Invoke(); Frames();
            Assert.Null(map.GetTile(new Vector3Int(2, 1, 0)));
            Assert.True(undo.interactable && redo.interactable);
            redo.onClick.Invoke(); Frames();
            Assert.Same(tile, map.GetTile(new Vector3Int(2, 1, 0)));
            Assert.False(redo.interactable);

            eraser.GetComponent<Button>().onClick.Invoke();
            ClickAt(0, 0);
            Assert.Null(map.GetTile(new Vector3Int(0, 0, 0)));
            ClickAt(5, 5); // nothing there: no step
            undo.onClick.Invoke(); undo.onClick.Invoke(); Frames();
            Assert.Same(tile, map.GetTile(new Vector3Int(0, 0, 0)));
            Assert.Null(map.GetTile(new Vector3Int(2, 1, 0)));
            // Tile categories: no buildables load here (Resources holds none), so every tile falls back to the default layer.
            var categories = Obj("Categories", typeof(TileCategoryHandler)).GetComponent<TileCategoryHandler>();
            categories.exclusiveTiles = new List<TileBase> { tile };
            Assert.Equal(TileLayer.Default, categories.GetCategory(tile));
            Assert.Equal(SavedTileType.Blocks, categories.GetTileType(null));
            Assert.True(categories.IsExclusive(tile) && !categories.IsExclusive(ScriptableObject.CreateInstance<Tile>()));
            Assert.Contains("Error: Method Erase not found on BuildingManager.", Host.Log);
        }
    }
}
