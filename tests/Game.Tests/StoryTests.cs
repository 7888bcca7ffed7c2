using System;
using System.Collections.Generic;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // E1 to E8: comics, journal, text logs, NPCs, finale story, campfires, hints.
    public class StoryTests : Scene
    {
        const string Next = "<Keyboard>/space";

        void Tap(string path) { Host.Press(path); Frames(); Host.Release(path); Frames(); }

        // StoryEvents with two comic strips (a prefab each, three panels), its canvas and end events.
        StoryEvents Story(out GameObject canvasObj)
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
        LevelManager HubLevels(int minCriteria)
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

        static bool Shown(GameObject comic, int panel) => comic.transform.Find("Panel" + panel).gameObject.activeSelf;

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


        // A hub cube's PlaneManager as the player's moves leave it (D2, D3): on face `face` with gravity toward edge `edge`.
        static void StandOn(PlaneManager pm, int face, int edge)
        {
            pm.currentPlane = new PlaneManager.ShapedPlane(pm.AllPlanesGameObjects[face], 4, face, 10f);
            pm.gravityEdge = edge;
        }
        static PlaneManager Cube(int i)
        {
            var cube = new GameObject("Cube" + i); cube.SetActive(false);
            var pm = cube.AddComponent<PlaneManager>();
            pm.AllPlanesGameObjects = new List<GameObject>();
            for (int f = 0; f < 6; f++) pm.AllPlanesGameObjects.Add(Obj("Face" + f, cube.transform, typeof(PlaneProperties)));
            StandOn(pm, 0, 0);
            return pm;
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
    }
}
