/*
 * Drives the hub scene from HubScene with key taps, hand-sent trigger messages and simulated time,
 * and checks the hub's map features: minimap paging and teleport, the orb that changes hubs, ruin
 * portals into levels, biome sky and music, the hub canvas, counting barriers and paired portals.
 * Each test calls BuildHub, sometimes adding objects to a plane through the plane11 callback, then
 * adds components and fills private fields with Set, calls Load, and steps with Frames and Tap.
 * Contacts are sent with SendMessage because physics runs no simulation here. Saves are read back
 * with SaveSystem.Load or counted from Host.Log, and every test ends by asserting that Errors() is
 * empty.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

namespace Game.Tests
{
    // Ruin portals, changing hubs (minimap, orb), the hub canvas, biomes, barriers and portals.
    public class HubMapTests : HubScene
    {
        /// <summary>
        /// Counts the "Warning: Saving" lines logged so far; comparing the count before and after
        /// an action shows how many saves that action made.
        /// </summary>
        static int Saves() => Host.Log.Count(l => l == "Warning: Saving");

        [Fact]
        public void MinimapPagesPreviewsByActKeyAndTeleportsToAReachedHub()
        {
            BuildHub();
            // The hover script on the map's "Map" child is kept so the test can send pointer enter
            // and exit events to it later.
            var hover = UI("Map", Minimap.transform, typeof(MinimapHovered)).GetComponent<MinimapHovered>();
            // Two hubs are reached before Load, so paging to Hub 2 works, while the Act key 3
            // further down points past the reached hubs and changes nothing.
            GM.HubsReached = 2;
            Load();
            var header = Get<TextMeshProUGUI>(Minimap, "HeaderText");
            var prompt = Get<GameObject>(Minimap, "TeleportPrompt");
            Assert.Equal("Hub 1", header.text);

            GM.paused = true;
            // Right shoulder pages from Hub 1 to Hub 2: the teleport prompt appears and the Hub1
            // preview is hidden.
            Tap("<Gamepad>/rightShoulder");
            Assert.True(prompt.activeSelf);
            Assert.Equal("Hub 2", header.text);
            Assert.False(Minimap.transform.Find("Hub1").gameObject.activeSelf);
            // Backspace backs out of the preview, hiding the prompt and showing Hub1 again.
            Tap("<Keyboard>/backspace");
            Assert.False(prompt.activeSelf);
            Assert.True(Minimap.transform.Find("Hub1").gameObject.activeSelf);

            // After 15 s without input an Act key's preview still stays up; an Act key past the hubs does nothing.
            Frames(16f);
            Tap("<Keyboard>/2");
            Frames(0.1f);
            // The 16 s of idle time before the key press do not count, so 0.1 s after pressing 2
            // the preview is still up.
            Assert.True(prompt.activeSelf);
            Tap("<Keyboard>/3");
            Assert.Equal("Hub 2", header.text);
            // The pointer entering or leaving the map counts as input too: the preview lasts 15 s from the last.
            var pointer = new UnityEngine.EventSystems.PointerEventData(null);
            // Timing trace: the enter comes 10 s after the Act key, the exit 10 s later, and 10 s
            // after that the prompt is still up; 6 s more puts it 16 s past the exit, beyond 15 s,
            // so it closes.
            Frames(10f);
            hover.OnPointerEnter(pointer);
            Frames(10f);
            hover.OnPointerExit(pointer);
            Frames(10f);
            Assert.True(prompt.activeSelf);
            Frames(6f);
            Assert.False(prompt.activeSelf);
            // Opens Hub 2's preview again so that Enter has a hub to teleport to.
            Tap("<Keyboard>/2");

            Tap("<Keyboard>/enter");
            Frames(0.3f);
            Assert.False(prompt.activeSelf);
            // After the teleport the player is at hub index 2 with gravity along Vector3.left, the
            // first plane's grid is hidden, and the save records hub 2.
            Assert.Equal(2, Plm.currentHubIndex);
            Assert.Equal(Vector3.left, Plm.gravityVector);
            Assert.False(Grids[0].activeSelf);
            Assert.Equal(2, SaveSystem.Load().currenthubIndex);
            Assert.Empty(Errors());
        }

        [Fact]
        public void HubOrbCompletesTheActAndSwitchesHubOnceWhileThePlayerStaysInIt()
        {
            BuildHub();
            // A sphere-collider orb with a Core child sits on the floor of the first plane; its
            // private fields send it to hub 2 after completing hub 1.
            var orb = Obj("Orb", Grids[0].transform, typeof(SphereCollider));
            Obj("Core", orb.transform);
            orb.transform.position = new Vector3(0.225f, Floor, 0);
            Set(orb.AddComponent<HubOrb>(), "hubIndexToGo", 2);
            Set(orb.GetComponent<HubOrb>(), "hubCompleted", 1);
            // A collider that is not the player's, used to show that only the player sets the orb
            // off.
            var stone = Obj("Stone", typeof(BoxCollider));
            Load();
            // The baseline is taken after Load, so saves made while loading are not counted.
            int saves = Saves();

            orb.SendMessage("OnTriggerEnter", stone.GetComponent<Collider>());
            Assert.Equal(1, Plm.currentHubIndex);

            orb.SendMessage("OnTriggerEnter", Plm.GetComponent<Collider>());
            Assert.Equal(2, Plm.currentHubIndex);
            Assert.True(LM.sceneTransitioning);
            // Switching hubs hides the HubStrangers0 group under NPCManager.
            Assert.False(NPCManager.current.transform.Find("HubStrangers0").gameObject.activeSelf);
            Frames(0.3f);
            // A second entry 0.3 s later, while the transition is still running; the count of
            // exactly one new save shows that it was ignored.
            orb.SendMessage("OnTriggerEnter", Plm.GetComponent<Collider>());
            Frames(1.5f);
            Assert.Equal(saves + 1, Saves());
            Assert.False(LM.sceneTransitioning);
            var save = SaveSystem.Load();
            Assert.Equal(2, save.currenthubIndex);
            Assert.Equal(2, save.HubsReached);
            // Completing hub 1 through the orb is expected to unlock the ACT_ONE achievement.
            Assert.True(SteamWorksObjectScript.Instance.GetAchievement("ACT_ONE"));
            Assert.Empty(Errors());
        }

        /// <summary>
        /// Builds a trigger box named after the level at the given x on the floor, with a renderer,
        /// three TextMeshPro labels (tag, name, button prompt) and a tick object, all linked to the
        /// given LevelSO.
        /// </summary>
        static RuinLevelPortal Ruin(Transform plane, float x, LevelSO level)
        {
            var r = Obj("Ruin" + level.name, plane, typeof(BoxCollider), typeof(MeshRenderer));
            r.transform.position = new Vector3(x, Floor, 0);
            r.GetComponent<BoxCollider>().isTrigger = true;
            var p = r.AddComponent<RuinLevelPortal>();
            p.levelInfoText = UI("Tag", r.transform, typeof(TextMeshPro)).GetComponent<TextMeshPro>();
            p.levelInfoSubtext = UI("Name", r.transform, typeof(TextMeshPro)).GetComponent<TextMeshPro>();
            p.buttonPrompt = UI("Prompt", r.transform, typeof(TextMeshPro)).GetComponent<TextMeshPro>();
            p.tickObject = Obj("Tick", r.transform);
            p.levelSOLevel = level;
            return p;
        }

        [Fact]
        public void InteractingAtARuinEntersItsLevelAndSavesIt()
        {
            RuinLevelPortal done = null, ruin = null;
            // 0.325 is the x of the second ruin, which the test later enters; the first ruin, for
            // Levels[0], is the one marked completed below.
            BuildHub(0.325f, plane11: g => { done = Ruin(g.transform, 0.125f, Levels[0]); ruin = Ruin(g.transform, 0.325f, Levels[1]); });
            GM.levelDatas.Add(new LevelInfo.LevelData("1-1A") { visited = true, completed = true });
            Load();
            // Only the completed level's ruin shows its tick, and each ruin's tag label shows its
            // level tag.
            Assert.True(done.tickObject.activeSelf);
            Assert.False(ruin.tickObject.activeSelf);
            Assert.Equal("1-1B", ruin.levelInfoText.text);
            // A ruin that starts while no map player is about finds him once he is back.
            Plm.gameObject.SetActive(false);
            var late = Ruin(Grids[0].transform, 0.3f, Levels[2]);
            Frames();
            Plm.gameObject.SetActive(true);
            Frames(0.05f);
            // An anchored y of 2 on the late ruin's tag label is the sign checked that it acted on
            // the returned player.
            Assert.Equal(2f, late.levelInfoText.GetComponent<RectTransform>().anchoredPosition.y);

            // Pressing E before any contact has been sent does nothing, since the ruin learns of
            // the player only through a trigger message.
            Tap("<Keyboard>/e");
            Assert.False(LM.sceneTransitioning);

            // The contact is sent to the player object with the ruin's collider, the player's side
            // of the trigger.
            Plm.gameObject.SendMessage("OnTriggerEnter", ruin.GetComponent<Collider>());
            Frames();
            Tap("<Keyboard>/e");
            Assert.True(LM.sceneTransitioning);
            Assert.Same(Levels[1], GM.currentLevelSO);
            // Entering marks the level's LevelData as visited and makes Levels[1] the current
            // level.
            Assert.True(GM.levelDatas.Single(d => d.levelTag == "1-1B").visited);
            Frames(0.6f);
            // After 0.6 s the level map and the minimap are hidden and Level is shown; the save
            // records that a hub level is open, with its name and tag.
            Assert.False(LevelMap.activeSelf);
            Assert.True(Level.activeSelf);
            Assert.False(Minimap.gameObject.activeSelf);
            var save = SaveSystem.Load();
            Assert.True(save.inHubLevel);
            Assert.Equal("Level1", save.LevelName);
            Assert.Equal("1-1B", save.Leveltag);
            Assert.Empty(Errors());
        }

        [Fact]
        public void BiomeSkyboxAndMusicFollowThePlaneAndItsCompletion()
        {
            BuildHub();
            // One of 1-2's two levels is done before Load, which sets how many stems are heard
            // later.
            GM.levelDatas.Add(new LevelInfo.LevelData("1-2A") { completed = true });
            // The StemPlayer, and song 3's three stems: as much of the biome done, as many stems heard.
            var stems = Obj("Stems", typeof(AudioLowPassFilter), typeof(AudioSource), typeof(AudioSource), typeof(AudioSource), typeof(StemPlayer));
            var sources = stems.GetComponents<AudioSource>();
            Set(Set(stems.GetComponent<StemPlayer>(), "audioLPF", stems.GetComponent<AudioLowPassFilter>()), "additionalStemSources", sources.ToList());
            // Song 3 gets three one-second mono clips (44100 samples at 44100 Hz) named Drums,
            // Bass and Lead.
            Set(Music.GetComponent<AudioManager>(), "songStems", new List<AudioManager.SongStems> { new AudioManager.SongStems { songID = 3,
                stems = new[] { "Drums", "Bass", "Lead" }.Select(n => AudioClip.Create(n, 44100, 1, 44100, false)).ToList() } });
            // Volumes are rounded to two decimals so they can be compared exactly, for example
            // 0.49.
            float[] Heard() => sources.Select(s => Mathf.Round(s.volume * 100) / 100).ToArray();
            Load();
            // At the start the temple sky and song1 are on, and both low-pass filters stand at 600
            // Hz.
            Assert.Equal("temple", RenderSettings.skybox.name);
            Assert.Equal("song1", Music.clip.name);
            Assert.Equal(600f, Music.GetComponent<AudioLowPassFilter>().cutoffFrequency);
            Assert.Equal(600f, stems.GetComponent<AudioLowPassFilter>().cutoffFrequency);

            // Moving to x 1 and stepping once enters another biome: the OtherSky prefab is cloned,
            // its skybox is set, song3 plays and all three stem sources play.
            Plm.transform.position = new Vector3(1f, Floor, 0);
            Frames();
            var sky = Plm.skyboxScript;
            Assert.Equal("OtherSky(Clone)", sky.name);
            Assert.Equal("other", RenderSettings.skybox.name);
            Assert.Equal("song3", Music.clip.name);
            Assert.True(sources.All(s => s.isPlaying) && sources[2].clip.name == "Lead");
            Assert.Equal(new[] { 0.49f, 0f, 0f }, Heard()); // 1-2A of 1-2's two levels done: the first stem

            Plm.transform.position = new Vector3(2f, Floor, 0);
            Frames();
            // A move within the same biome, to x 2, keeps the same skybox object instead of
            // cloning a new one.
            Assert.Same(sky, Plm.skyboxScript);

            Plm.transform.position = new Vector3(5f, Floor, 0);
            Frames();
            Assert.Equal("song2", Music.clip.name);
            Assert.Equal(new[] { 0f, 0f, 0f }, Heard()); // the Neon Silent biome's song plays without stems
            Assert.Empty(Errors());
        }

        [Fact]
        public void HubCanvasShowsTitleTabNoteIntroComicFinaleTimerAndCredits()
        {
            BuildHub();
            // Three collect clips; Collect(1) below is expected to put collect1 on the player's
            // third AudioSource.
            Plm.CollectSFXs = Enumerable.Range(0, 3).Select(i => AudioClip.Create("collect" + i, 1, 1, 1, false)).ToList();
            // The finale timer and the scrolling credits are built inactive and wired into the
            // canvas through private fields.
            var timer = UI("Timer", Canvas.transform, typeof(FinaleTimer));
            Set(timer.GetComponent<FinaleTimer>(), "timerText", UI("Time", timer.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
            timer.SetActive(false);
            Set(Canvas, "FinaleTimer", timer);
            var credits = UI("Credits", Canvas.transform);
            credits.SetActive(false);
            var roll = credits.AddComponent<ScrollingCredits>();
            Set(roll, "FadeFilter", UI("Fade", credits.transform, typeof(UnityEngine.UI.Image)).GetComponent<UnityEngine.UI.Image>());
            Set(roll, "ScrollingPart", (RectTransform)UI("Roll", credits.transform).transform);
            var homePhoto = UI("Home", credits.transform);
            Set(roll, "GoHomePhotos", new List<GameObject> { homePhoto });
            Set(Canvas, "ScrollingCredits", credits);
            // The intro comic opens once, in the level named "Beginning", and holds the hero.
            Prehub.levelDisplayName = "Beginning";
            Load(() => Assert.True(Get<GameObject>(Canvas, "IntroComicGO").activeSelf && Object.FindObjectOfType<Player>().comicPlaying && Canvas.ControlsDisplayed));

            var title = Get<TMP_Text>(Canvas, "tmp_levelName");
            var titleAnim = title.GetComponent<Animator>();
            // Idle is played first, so the Activate flag checked next is shown to come from
            // ActivateDisplayLevelName.
            titleAnim.Play("Idle");
            Canvas.UpdateLevelNameText(Levels[1]);
            Canvas.ActivateDisplayLevelName();
            // The title joins the level's tag and name.
            Assert.Equal("1-1B Level1", title.text);
            Assert.True(titleAnim.GetBool("Activate"));
            Canvas.SetNotInLevel();
            Assert.Equal("", title.text);
            Assert.False(titleAnim.GetBool("Activate"));

            Plm.Collect(1);
            Assert.True(Get<GameObject>(Canvas, "TabNotif").activeSelf);
            Assert.True(Anim.GetBool("Collecting"));
            Assert.Equal("collect1", Plm.GetComponents<AudioSource>()[2].clip.name);
            // Collecting shows the tab notification, sets the Collecting animator flag and turns
            // the player's inputs off.
            Assert.False(Plm.inputsEnabled);

            Canvas.OpenFinaleTimer(65.2f, Levels[0]);
            // 65.2 s shows as 1:06: one minute, and the 5.2 remaining seconds shown as 6.
            Assert.Equal("1:06", timer.GetComponentInChildren<TextMeshProUGUI>().text);
            Canvas.CloseFinaleTimer();
            Assert.False(timer.activeSelf);

            Canvas.OpenScrollingCredits(true);
            Assert.True(Canvas.IsScrollingCreditsActive());
            // Opening the credits with true leaves the go-home photo hidden.
            Assert.False(homePhoto.activeSelf);
            Canvas.CloseScrollingCredits();
            Assert.False(Canvas.IsScrollingCreditsActive());
            Assert.Empty(Errors());
        }

        /// <summary>
        /// Builds a tilemap barrier with one tile, no rainbow effect and a Count text child,
        /// counting levels of 1-2; parent says whether it is the main barrier or one of its parts.
        /// </summary>
        static BoundaryBlocks Barrier(Transform plane, bool parent)
        {
            var b = Obj("Barrier", plane, typeof(Tilemap));
            b.GetComponent<Tilemap>().SetTile(Vector3Int.zero, ScriptableObject.CreateInstance<Tile>());
            b.AddComponent<BlockPropertiesLevels>().rainbowEffectStrength = 0;
            UI("Count", b.transform, typeof(TextMeshPro));
            var bb = b.AddComponent<BoundaryBlocks>();
            bb.hubAndPlaneCriteriaTag = "1-2";
            Set(bb, "isParent", parent);
            return bb;
        }

        /// <summary>
        /// Turns the level map off and on around the completion, as a return from a level would,
        /// then steps once so the map reacts to the new state.
        /// </summary>
        void ReturnFromLevel(string completed)
        {
            LevelMap.SetActive(false);
            if (completed != null) GM.SetLevelCompleted(completed);
            LevelMap.SetActive(true);
            Frames();
        }

        [Fact]
        public void BarrierCountsCompletedLevelsThenShowsItsComicAndFadesWithItsPart()
        {
            BoundaryBlocks barrier = null, part = null;
            // The parent barrier goes on the second plane and its part on the third, with no use
            // made of the callback's own plane.
            BuildHub(plane11: g => { barrier = Barrier(Grids[1].transform, true); part = Barrier(Grids[2].transform, false); });
            Obj("Comic", barrier.transform, typeof(ComicTrigger));
            Set(barrier, "childrenBoundaryBlocks", new List<BoundaryBlocks> { part });
            // A comic strip prefab with one hidden panel becomes StoryEvents' only comic, index 0,
            // shown on its own canvas.
            var comic = Prefab("ComicStrip", typeof(StoryComicDisplay));
            var panel = Obj("Panel", comic.transform);
            panel.SetActive(false);
            comic.GetComponent<StoryComicDisplay>().panelList.Add(new ComicPanels { panelObject = panel });
            var story = Object.FindObjectOfType<StoryEvents>(true);
            story.comicStrips = new[] { comic };
            var canvas = Obj("ComicCanvas", typeof(Canvas));
            Set(story, "comicCanvasObjectRef", canvas);
            Set(story, "comicCanvas", canvas.GetComponent<Canvas>());
            Load();
            var count = barrier.GetComponentInChildren<TextMeshPro>();

            ReturnFromLevel(null);
            // The count reads completed over the two levels of 1-2.
            Assert.Equal("0/2", count.text);
            ReturnFromLevel("1-2A");
            Assert.Equal("1/2", count.text);

            ReturnFromLevel("1-2B");
            Assert.Equal("2/2", count.text);
            // Reaching 2/2 opens comic 0 with its panel shown.
            Assert.True(story.comicOpen);
            Assert.Contains(0, story.shownComics);
            Assert.True(story.currentComic.transform.Find("Panel").gameObject.activeSelf);
            Frames(2f);
            // While the comic stays open, even 2 s later, the barrier remains in place.
            Assert.True(barrier.gameObject.activeSelf);

            Tap("<Keyboard>/space");
            Tap("<Keyboard>/space");
            // Right after the comic is closed the barrier is still there; 1.6 s later both it and
            // its part are inactive.
            Assert.True(barrier.gameObject.activeSelf);
            Frames(1.6f);
            Assert.False(barrier.gameObject.activeSelf);
            Assert.False(part.gameObject.activeSelf);
            Assert.Empty(Errors());
        }

        [Fact]
        public void PortalCarriesThePlayerAndTheHeldBlockToItsTwin()
        {
            ObjectScript block = null;
            var tile = ScriptableObject.CreateInstance<Tile>();
            BuildHub(0.125f, plane11: g =>
            {
                // The grid has 0.05 cells, and portal tiles sit at cells 2 and 18 of row -10,
                // which Portals turns into trigger portal objects.
                var grid = Obj("Grid", g.transform, typeof(Grid));
                grid.GetComponent<Grid>().cellSize = Vector3.one * 0.05f;
                var tiles = Obj("Portals", grid.transform, typeof(Tilemap)).GetComponent<Tilemap>();
                tiles.SetTile(new Vector3Int(2, -10, 0), tile);
                tiles.SetTile(new Vector3Int(18, -10, 0), tile);
                var portals = tiles.gameObject.AddComponent<Portals>();
                portals.PortalTileBases = new List<TileBase> { tile };
                portals.PortalPrefab = Prefab("Portal", typeof(BoxCollider), typeof(PortalObjectScript));
                portals.PortalPrefab.GetComponent<BoxCollider>().isTrigger = true;
                // The block sits 0.05 to the right of the player, who starts at 0.125, on the
                // first portal.
                block = Block(g.transform, 0.175f);
            });
            Load();
            var ends = Object.FindObjectsOfType<PortalObjectScript>().OrderBy(p => p.transform.position.x).ToArray();
            // Cell 18 is centred at 18 × 0.05 + 0.025 = 0.925, and the two ends are linked to each
            // other.
            Assert.Equal(new Vector3(0.925f, Floor, 0), ends[1].transform.position);
            Assert.Same(ends[1], ends[0].Connected);

            Host.Press("<Keyboard>/d");
            // Shift is never released, so it is still held when the portal carries the player.
            Host.Press("<Keyboard>/leftShift");
            Frames(0.05f);
            Host.Release("<Keyboard>/d");
            Assert.True(Plm.isGrabbing);
            ends[0].SendMessage("OnTriggerEnter", Plm.GetComponent<Collider>());
            Frames(1f);
            // One second in, the player has shrunk below his normal x scale of 0.05.
            Assert.True(Plm.transform.localScale.x < 0.05f);
            Frames(5f);
            // After the trip the player stands on the twin end at full scale with a non-kinematic
            // body, and the block is still his child.
            Assert.Equal(ends[1].transform.position, Plm.transform.position);
            Assert.Equal(0.05f, Plm.transform.localScale.x);
            Assert.False(Rb.isKinematic);
            Assert.Same(Plm.transform, block.transform.parent);
            // The block keeps its 0.05 lead: 0.925 + 0.05 = 0.975, inside the range.
            Assert.InRange(block.transform.position.x, 0.97f, 0.98f);
            Assert.Same(Grids[1], Plm.closestGrid);

            // The arriving end stays disabled until the player leaves it and 0.6 s pass.
            Assert.True(ends[1].isTempDisabled);
            ends[1].SendMessage("OnTriggerExit", Plm.GetComponent<Collider>());
            Frames(0.6f);
            Assert.False(ends[1].isTempDisabled);
            Assert.Empty(Errors());
        }
    }
}
