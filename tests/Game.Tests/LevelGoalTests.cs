using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

namespace Game.Tests
{
    // D9 goal orb and leaving by an entrance, D10 finale (countdown, finale orb, crumbling level).
    public class LevelGoalTests : LevelScene
    {
        GoalOrb Orb(Transform grid, bool toHub, bool story = false)
        {
            var orb = Obj("GoalOrb", grid, typeof(MeshRenderer));
            orb.transform.localPosition = new Vector3(-9f, -6f, 0f);
            Obj("Spin", orb.transform, typeof(MeshRenderer));
            var box = orb.AddComponent<BoxCollider>();
            box.isTrigger = true;
            return Add<GoalOrb>(orb, ("goToHub", toHub), ("IsStoryTrigger", story), ("boxCollider", box),
                ("meshR1", orb.GetComponent<MeshRenderer>()), ("meshR2", orb.transform.GetChild(0).GetComponent<MeshRenderer>()));
        }
        static void Enter(Component trigger, Component other) => trigger.SendMessage("OnTriggerEnter", other.GetComponent<Collider>());
        static SaveData Saved() => SaveSystem.Load();

        /// <summary>A hub level entered as a ruin portal enters it.</summary>
        void EnterHubLevel(params LevelSO[] levels)
        {
            BuildGame();
            LM.hubs[0].planes[0].levels.AddRange(levels);
            Activate();
            Frames(0.1f);
            GM.currentLevelSO = levels[0];
            GM.SetLevelVisited("1-1A");
            LM.EnterLevel();
            Frames(0.1f);
        }

        [Fact]
        public void APrehubGoalOrbCompletesTheLevelAndLoadsTheNextOne()
        {
            BuildGame(Level("LevelA", g => Orb(g[0], false)), Level("LevelB"));
            Activate();
            Frames(0.1f);
            var orb = Object.FindObjectOfType<GoalOrb>();
            Enter(orb, LevelGO.GetComponentsInChildren<BoxCollider>().First(c => c.name == "BoundaryDown"));
            Frames();
            Assert.True(orb != null && GM.inGame);

            Enter(orb, Player);
            Frames();
            Assert.True(orb == null);
            Assert.True(Object.FindObjectOfType<SoundEffects>().audioSources[1].isPlaying);
            Assert.False(Loader.levelLoaded);
            Frames(0.6f);
            Assert.Equal("LevelB(Clone)", PM.name);
            Assert.True(Loader.levelLoaded && GM.inGame);
            var save = Saved();
            Assert.True(save.inPrehub);
            Assert.Equal("LevelB", save.LevelName);
            Assert.Equal(1, save.PrehubLevelsLeft);
        }

        [Fact]
        public void AStoryGoalOrbInAHubLevelTellsTheStoryAndHeadsBackToTheHub()
        {
            EnterHubLevel(Level("LevelA", g => Orb(g[0], true, story: true)));
            Assert.True(GM.inHubLevel && !GM.inLevel);
            Assert.Equal("1-1A LevelA", Get<TMP_Text>(Canvas, "tmp_levelName").text);

            Enter(Object.FindObjectOfType<GoalOrb>(), Player);
            Assert.Equal("1-1A", DialogueLua.GetVariable("LastLevelEnded").asString);
            Assert.False(GM.inHubLevel || GM.inGame);
            Assert.True(LM.forceBiomeCheck && LM.sceneTransitioning);
            Assert.False(Player.rb.useGravity);
            Frames(0.3f);
            var save = Saved();
            Assert.False(save.inHubLevel || save.inPrehub);
            Assert.True(save.Levels.Single(l => l.levelTag == "1-1A").completed);
            Assert.Equal("1-1A", save.Leveltag);
            // At 0.5 s LevelManager.ExitLevel swaps to the hub, which this scene does not hold.
            Assert.True(LM.IsInvoking("ExitLevel"));
        }

        [Fact]
        public void LeavingAPrehubLevelByItsEntranceMarksTheHubsFirstLoad()
        {
            var entranceTile = ScriptableObject.CreateInstance<Tile>();
            BuildGame(Level("LevelA", g =>
            {
                var indicator = Obj("Indicator", Assets);
                indicator.AddComponent<BoxCollider>().isTrigger = true;
                var tm = Tiles(g[0], "EntranceIndicators", entranceTile, (-10, 5));
                Add<EntranceIndicatorTiles>(tm.gameObject, ("EntranceIndicatorObjects", new List<GameObject> { indicator }), ("EntranceIndicatorTBs", new List<TileBase> { entranceTile }));
            }), Level("LevelB"));
            Activate();
            Frames(0.1f);
            var entrance = LevelGO.GetComponentsInChildren<BoxCollider>().Single(c => c.name == "Indicator(Clone)");
            Host.Press("<Keyboard>/e");
            Frames();
            Host.Release("<Keyboard>/e");
            Assert.True(Loader.levelLoaded && GM.inLevel);

            Player.SendMessage("OnTriggerEnter", entrance);
            Host.Press("<Keyboard>/e");
            Frames();
            Assert.True(GM.HubfirstLoaded);
            Assert.False(GM.inLevel || GM.inGame || Loader.levelLoaded);
            Assert.True(Player.rb.isKinematic && LM.sceneTransitioning);
            Assert.True(LM.IsInvoking("ExitLevel"));
        }

        // ---------- finale ----------

        LevelSO Finale() => Level("Finale", g =>
        {
            var fin = Obj("FinaleLevel", g[0], typeof(AudioSource));
            Add<FinaleLevel>(fin, ("audioSource", fin.GetComponent<AudioSource>()), ("crumbleClips", Enumerable.Range(0, 4).Select(i => AudioClip.Create("crumble" + i, 100, 1, 100, false)).ToList()));
            var orb = Obj("FinaleGoalOrb", g[0]);
            Obj("Spin", orb.transform);
            orb.AddComponent<BoxCollider>().isTrigger = true;
            orb.AddComponent<FinaleGoalOrb>();
        });

        LevelSO Initiator(LevelSO finale, float countdown) => Level("LevelA", g =>
        {
            var orb = Obj("NewFinaleGoalOrb", g[0]);
            Obj("Spin", orb.transform, typeof(MeshRenderer));
            orb.AddComponent<BoxCollider>().isTrigger = true;
            Add<NewFinaleGoalOrb>(orb, ("levelSOLevel", finale), ("shouldCountdown", true), ("countdownTime", countdown));
        });

        void FinaleScene(LevelSO finale, LevelSO initiator)
        {
            BuildGame();
            GM.FinaleLevelSO = finale;
            Add<NPCManager>(Obj("NPCManager"), ("storyDataToSave", Enumerable.Repeat("x", 15).ToList()));
            var crumbling = Obj("Crumbling");
            var block = new GameObject("FallingBlock", typeof(RectTransform), typeof(UnityEngine.UI.Image));
            block.transform.SetParent(Assets, false);
            Add<FallingBlocks>(block, ("RT", block.transform), ("image", block.GetComponent<UnityEngine.UI.Image>()));
            Add<Crumbling>(crumbling, ("fallingBlockPrefab", block), ("fallingBlocksSprites", new List<Sprite> { null }));
            var credits = Obj("ScrollingCredits", Canvas.transform, typeof(ScrollingCredits));
            credits.SetActive(false);
            Set(Canvas, "ScrollingCredits", credits);
            LM.hubs[0].planes[0].levels.Add(initiator);
        }

        string TimerText => FinaleTimerGO.GetComponentInChildren<TMP_Text>(true).text;

        [Fact]
        public void WhenTheFinaleCountdownRunsOutThePlayerIsSentBackToTheLevelItStartedFrom()
        {
            var finale = Finale();
            var initiator = Initiator(finale, 2f);
            FinaleScene(finale, initiator);
            Activate();
            Frames(0.1f);
            GM.currentLevelSO = initiator;
            LM.EnterLevel();
            Frames(0.1f);

            Enter(Object.FindObjectOfType<NewFinaleGoalOrb>(), Player);
            Assert.True(FinaleTimerGO.activeSelf);
            Assert.Equal("0:02", TimerText);
            Assert.True(GM.isInFinaleLevel);
            Frames(0.6f);
            Assert.Equal("Finale(Clone)", PM.name);
            Assert.Equal(22, Get<int>(AudioManager.Instance, "currentSongID"));
            Assert.Equal("0:02", TimerText);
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
        public void ReachingTheFinaleOrbOrLeavingForTheLobbyStopsTheCountdownWithNoReturn()
        {
            var finale = Finale();
            var initiator = Initiator(finale, 2f);
            FinaleScene(finale, initiator);
            Activate();
            Frames(0.1f);
            GM.currentLevelSO = initiator;
            LM.EnterLevel();
            Frames(0.1f);
            Enter(Object.FindObjectOfType<NewFinaleGoalOrb>(), Player);
            Frames(0.6f);

            var crumbling = Object.FindObjectOfType<Crumbling>();
            Enter(Object.FindObjectOfType<FinaleGoalOrb>(), Player);
            Assert.False(crumbling.enabled);
            Assert.False(GM.inGame);
            Assert.True(GlobalInputManager.Instance.clockEnded);
            Assert.True(SteamWorksObjectScript.Instance.GetAchievement("ACT_THREE"));
            Frames(3f);
            Assert.Equal("Finale(Clone)", PM.name);
            Assert.True(FinaleTimerGO.activeSelf);
            Assert.Equal("0:02", TimerText);
            Assert.False(Saved().inHubLevel);

            // Back to the lobby from the pause menu while a countdown runs.
            Canvas.OpenFinaleTimer(2f, initiator);
            Object.FindObjectOfType<FinaleTimer>().StopCountdown();
            Assert.False(FinaleTimerGO.activeSelf);
            Frames(3f);
            Assert.Same(finale, GM.currentLevelSO);
            Assert.Equal("Finale(Clone)", PM.name);

            // The story's end (StoryEvents) rolls the credits.
            FinaleTimerGO.SetActive(true);
            Object.FindObjectOfType<FinaleGoalOrb>().PlayCredits();
            Assert.True(Canvas.IsScrollingCreditsActive());
            Assert.False(FinaleTimerGO.activeSelf);
        }
    }
}
