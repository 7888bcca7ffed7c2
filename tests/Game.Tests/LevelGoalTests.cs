/*
 * Tests the goal orbs, leaving by an entrance and the finale, on top of the scene LevelScene
 * builds. Small helpers make trigger boxes with a spinning child, attach orb components with their
 * private fields set by name, and call OnTriggerEnter directly through SendMessage instead of
 * waiting for physics. Each test builds its scene with Start (a two-level prehub game) or with
 * BuildGame plus EnterHubLevel (a hub level). It then sends the player into an orb or an entrance,
 * advances time with Frames, and checks the game flags, the loaded level and the save. The two
 * finale tests share Finale(), which fills the fields finale and initiator and must run before any
 * of their checks.
 */
using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

namespace Game.Tests
{
    // The goal orb and leaving by an entrance; the finale (countdown, finale orb, crumbling level).
    public class LevelGoalTests : LevelScene
    {
        /// <summary>
        /// Builds a rendered trigger box with a rendered child named Spin; Orb hands that child to
        /// GoalOrb as meshR2 through GetChild(0), so Spin has to stay the first child.
        /// </summary>
        static GameObject Trigger(string name, Transform parent)
        {
            var go = Obj(name, parent, typeof(MeshRenderer));
            go.AddComponent<BoxCollider>().isTrigger = true;
            Obj("Spin", go.transform, typeof(MeshRenderer));
            return go;
        }
        /// <summary>
        /// Puts a GoalOrb on the given grid and wires its fields by name; toHub and story become
        /// goToHub and IsStoryTrigger, which the first test leaves false (the next prehub level
        /// loads) and the second sets true (the story is told and the game heads back to the hub).
        /// </summary>
        static void Orb(Transform grid, bool toHub, bool story = false)
        {
            var orb = Trigger("GoalOrb", grid);
            Add<GoalOrb>(orb, ("goToHub", toHub), ("IsStoryTrigger", story), ("boxCollider", orb.GetComponent<BoxCollider>()),
                ("meshR1", orb.GetComponent<MeshRenderer>()), ("meshR2", orb.transform.GetChild(0).GetComponent<MeshRenderer>()));
        }
        /// <summary>
        /// Delivers the other object's Collider to the trigger's OnTriggerEnter at once, so nothing
        /// depends on physics overlap or timing; the order matters, since the first argument
        /// receives the message.
        /// </summary>
        static void Enter(Component trigger, Component other) => trigger.SendMessage("OnTriggerEnter", other.GetComponent<Collider>());

        /// <summary>Enters a hub level as a ruin portal does.</summary>
        void EnterHubLevel(LevelSO level)
        {
            // The level is listed in the first hub's first plane before the scene starts; the tag
            // 1-1A marked visited here is the one the story test later expects in the level label,
            // in the dialogue variable LastLevelEnded and in the saved level list.
            LM.hubs[0].planes[0].levels.Add(level);
            Activate();
            Frames(0.1f);
            GM.currentLevelSO = level;
            GM.SetLevelVisited("1-1A");
            LM.EnterLevel();
            Frames(0.1f);
        }

        [Fact]
        public void APrehubGoalOrbCompletesTheLevelAndLoadsTheNextOne()
        {
            Start(g => Orb(g[0], false));
            var orb = Object.FindObjectOfType<GoalOrb>();
            // A touch from something other than the player, here the level's bottom floor, must
            // leave the orb in place and the game running.
            Enter(orb, PM.bottomFloor.transform);
            Frames();
            Assert.True(orb != null && GM.inGame);

            // The player's touch removes the orb and unloads the level in the same frame; LevelB
            // is only in place after the following 0.6 s, and the save then records it with one
            // prehub level left.
            Enter(orb, Player);
            Frames();
            Assert.True(orb == null && !Loader.levelLoaded);
            Assert.True(Object.FindObjectOfType<SoundEffects>().audioSources[1].isPlaying);
            Frames(0.6f);
            Assert.Equal("LevelB(Clone)", PM.name);
            Assert.True(Loader.levelLoaded && GM.inGame);
            var save = SaveSystem.Load();
            Assert.True(save.inPrehub && save.LevelName == "LevelB" && save.PrehubLevelsLeft == 1);
        }

        [Fact]
        public void AStoryGoalOrbInAHubLevelTellsTheStoryAndHeadsBackToTheHub()
        {
            BuildGame();
            EnterHubLevel(Level("LevelA", g => Orb(g[0], true, story: true)));
            Assert.True(GM.inHubLevel && !GM.inLevel);
            Assert.Equal("1-1A LevelA", Get<TMP_Text>(Canvas, "tmp_levelName").text);

            // The story orb acts at once, without a Frames call: the tag reaches the dialogue
            // variables, the hub-level and in-game flags and gravity are off, and a transition
            // with a forced biome check starts; within 0.3 s the save marks 1-1A completed and
            // leaves both hub-level and prehub off.
            Enter(Object.FindObjectOfType<GoalOrb>(), Player);
            Assert.Equal("1-1A", DialogueLua.GetVariable("LastLevelEnded").asString);
            Assert.False(GM.inHubLevel || GM.inGame || Player.rb.useGravity);
            Assert.True(LM.forceBiomeCheck && LM.sceneTransitioning);
            Frames(0.3f);
            var save = SaveSystem.Load();
            Assert.False(save.inHubLevel || save.inPrehub);
            Assert.True(save.Levels.Single(l => l.levelTag == "1-1A").completed);
            // At 0.5 s LevelManager.ExitLevel swaps to the hub, which this scene does not hold (StateExitTests goes on).
            Assert.True(LM.IsInvoking("ExitLevel"));
        }

        [Fact]
        public void LeavingAPrehubLevelByItsEntranceMarksTheHubsFirstLoad()
        {
            // The door tile at cell (-10, 5) is listed in EntranceIndicatorTBs next to the
            // Indicator trigger kept in the hidden Assets holder; the test later finds that
            // trigger's copy in the level as Indicator(Clone).
            var door = ScriptableObject.CreateInstance<Tile>();
            Start(g => Add<EntranceIndicatorTiles>(Tiles(g[0], "EntranceIndicators", door, (-10, 5)).gameObject,
                ("EntranceIndicatorObjects", new List<GameObject> { Trigger("Indicator", Assets) }), ("EntranceIndicatorTBs", new List<TileBase> { door })));
            // Pressing E away from the entrance must do nothing: the level stays loaded and the
            // player stays in it.
            Hold("<Keyboard>/e");
            Assert.True(Loader.levelLoaded && GM.inLevel);

            // Here the player receives OnTriggerEnter from the indicator's collider; with it
            // touched, E leaves the level, marks the hub's first load, makes the player kinematic
            // and queues ExitLevel.
            Enter(Player, LevelGO.GetComponentsInChildren<BoxCollider>().Single(c => c.name == "Indicator(Clone)"));
            Host.Press("<Keyboard>/e");
            Frames();
            Assert.True(GM.HubfirstLoaded);
            Assert.False(GM.inLevel || GM.inGame || Loader.levelLoaded);
            Assert.True(Player.rb.isKinematic && LM.sceneTransitioning && LM.IsInvoking("ExitLevel"));
        }

        // ---------- finale ----------

        LevelSO finale, initiator;
        /// <summary>
        /// Builds the finale level, holding FinaleLevel with four short crumble clips, a
        /// FinaleGoalOrb and a NewFinaleGoalOrb with no target level. It then builds an initiator
        /// level whose orb leads to the finale with a 2-second countdown. GM.FinaleLevelSO can only
        /// be set after BuildGame has made GM, and the managers the finale reaches for are added
        /// before the initiator's orb is entered last.
        /// </summary>
        void Finale()
        {
            finale = Level("Finale", g =>
            {
                var fin = Obj("FinaleLevel", g[0], typeof(AudioSource));
                Add<FinaleLevel>(fin, ("audioSource", fin.GetComponent<AudioSource>()), ("crumbleClips", Enumerable.Range(0, 4).Select(i => AudioClip.Create("c" + i, 9, 1, 9, false)).ToList()));
                Trigger("FinaleGoalOrb", g[0]).AddComponent<FinaleGoalOrb>();
                Trigger("LastOrb", g[0]).AddComponent<NewFinaleGoalOrb>();
            });
            initiator = Level("LevelA", g => Add<NewFinaleGoalOrb>(Trigger("NewFinaleGoalOrb", g[0]), ("levelSOLevel", finale), ("shouldCountdown", true), ("countdownTime", 2f)));
            BuildGame();
            GM.FinaleLevelSO = finale;
            Add<NPCManager>(Obj("NPCManager"), ("storyDataToSave", Enumerable.Repeat("x", 15).ToList()));
            // Twenty-three songs are needed so that Song22, which the countdown test expects once
            // the finale is in, exists.
            Set(Object.FindObjectOfType<AudioManager>(true), "songs", Enumerable.Range(0, 23).Select(i => AudioClip.Create("Song" + i, 1, 1, 1, false)).ToList());
            // The falling block is parked under the hidden Assets holder, so only the copies
            // Crumbling makes from it are shown.
            var block = new GameObject("FallingBlock", typeof(RectTransform), typeof(UnityEngine.UI.Image));
            block.transform.SetParent(Assets, false);
            Add<FallingBlocks>(block, ("RT", block.transform), ("image", block.GetComponent<UnityEngine.UI.Image>()));
            Add<Crumbling>(Obj("Crumbling"), ("fallingBlockPrefab", block), ("fallingBlocksSprites", new List<Sprite> { null }));
            var credits = Obj("ScrollingCredits", Canvas.transform, typeof(ScrollingCredits));
            credits.SetActive(false);
            Set(Canvas, "ScrollingCredits", credits);
            EnterHubLevel(initiator);
            Enter(Object.FindObjectOfType<NewFinaleGoalOrb>(), Player);
        }
        /// <summary>
        /// Reads the timer text including inactive children, so it still works while the timer is
        /// hidden.
        /// </summary>
        string TimerText => FinaleTimerGO.GetComponentInChildren<TMP_Text>(true).text;

        [Fact]
        public void WhenTheFinaleCountdownRunsOutThePlayerIsSentBackToTheLevelItStartedFrom()
        {
            Finale();
            Assert.True(FinaleTimerGO.activeSelf && GM.isInFinaleLevel);
            // With a 2-second countdown the timer shows 0:02 at once; the swap to the finale takes
            // about 0.6 s, the clock reads 0:01 at about 1.1 s, and after one more second it has
            // run out: the timer is hidden and the current level is the initiator again, reloaded
            // within 0.6 s and kept for the 3 s after.
            Assert.Equal("0:02", TimerText);
            Frames(0.6f);
            Assert.Equal("Finale(Clone)", PM.name);
            Assert.Equal("Song22", AudioManager.Instance.GetAudioSource().clip.name); // the finale's song
            Frames(0.5f);
            Assert.Equal("0:01", TimerText);

            Frames(1f);
            Assert.False(FinaleTimerGO.activeSelf);
            Assert.Same(initiator, GM.currentLevelSO);
            Frames(0.6f);
            Assert.Equal("LevelA(Clone)", PM.name);
            Frames(3f);
            Assert.Equal("LevelA(Clone)", PM.name);
        }

        [Fact]
        public void ReachingTheFinaleOrbStopsTheCountdownWithNoReturn()
        {
            Finale();
            Frames(0.6f);
            var crumbling = Object.FindObjectOfType<Crumbling>();
            // The finale orb stops the crumbling and the game at once, ends the clock and grants
            // ACT_THREE; over the next 3 s the finale stays loaded, the timer stays visible at
            // 0:02 and the save is not put back into a hub level.
            Enter(Object.FindObjectOfType<FinaleGoalOrb>(), Player);
            Assert.False(crumbling.enabled || GM.inGame);
            Assert.True(GlobalInputManager.Instance.clockEnded && SteamWorksObjectScript.Instance.GetAchievement("ACT_THREE"));
            Frames(3f);
            Assert.Equal("Finale(Clone)", PM.name);
            Assert.True(FinaleTimerGO.activeSelf);
            Assert.Equal("0:02", TimerText);
            Assert.False(SaveSystem.Load().inHubLevel);

            // The story's end (StoryEvents) rolls the credits.
            FinaleTimerGO.SetActive(true);
            Object.FindObjectOfType<FinaleGoalOrb>().PlayCredits();
            Assert.True(Canvas.IsScrollingCreditsActive() && !FinaleTimerGO.activeSelf);

            // An orb with no level to lead to ends the game at the main menu.
            UnityEngine.SceneManagement.SceneManager.BuildScenes.AddRange(new[] { "Intro", "MainMenu", "Game" });
            Enter(Object.FindObjectsOfType<NewFinaleGoalOrb>().Single(o => o.levelSOLevel == null), Player);
            Frames();
            Assert.Equal("MainMenu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        }
    }
}
