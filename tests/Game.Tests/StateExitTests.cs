using System.Collections.Generic;
using System.Linq;
using PixelCrushers.DialogueSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;

namespace Game.Tests
{
    // D9 leaving a ruin by its entrance and D10 the finale's credits, each all the way back to the lobby.
    public class StateExitTests : StateGame
    {
        static Transform Face0(GameObject levelObject) => levelObject.transform.GetChild(0).GetChild(0);

        [Fact]
        public void LeavingARuinByItsEntranceReturnsToTheLobbyWhereThePlayerEnteredIt()
        {
            BuildGame();
            var door = ScriptableObject.CreateInstance<Tile>();
            var indicator = Prefab("Indicator", typeof(BoxCollider), typeof(LevelEntrance));
            indicator.GetComponent<BoxCollider>().isTrigger = true;
            var tiles = Obj("EntranceIndicators", Face0(hubLevelA.levelObject), typeof(Tilemap));
            tiles.GetComponent<Tilemap>().SetTile(new Vector3Int(-10, 5, 0), door);
            var eit = tiles.AddComponent<EntranceIndicatorTiles>();
            eit.EntranceIndicatorObjects = new() { indicator };
            eit.EntranceIndicatorTBs = new() { door };
            // A switch on the lobby's first plane, turned red there. It registers on enable, so StateManager wakes first.
            sm.transform.SetSiblingIndex(0);
            var (green, red) = (ScriptableObject.CreateInstance<Tile>(), ScriptableObject.CreateInstance<Tile>());
            var hubSwitch = Obj("Switches", levelMap.transform.GetChild(0), typeof(Tilemap)).AddComponent<SwitchToggleTiles>();
            (hubSwitch.GreenOn, hubSwitch.triggerGreen, hubSwitch.triggerRed) = (true, green, red);
            hubSwitch.SwitchTrigger = Prefab("SwitchTrigger", typeof(SwitchToggleHeld), typeof(AudioSource));
            hubSwitch.GetComponent<Tilemap>().SetTile(new Vector3Int(3, 0, 0), green);
            ToLobby();
            sm.ToggleSwitchStates();
            Assert.False(hubSwitch.GreenOn);
            var at = plm.transform.position;
            portals[0].LoadScene();
            Frames(1.5f);
            // The ruin's own switches go red and back to green.
            sm.ToggleSwitchStates();
            sm.ToggleSwitchStates();
            var player = Object.FindObjectOfType<Player>();
            var entrance = level.GetComponentsInChildren<BoxCollider>().Single(c => c.GetComponent<LevelEntrance>());
            Assert.Null(level.GetComponentInChildren<EntranceIndicatorTiles>().GetComponent<Tilemap>().GetTile(new Vector3Int(-10, 5, 0)));

            // Stepping off the entrance before pressing leaves the player in the ruin.
            player.SendMessage("OnTriggerEnter", entrance);
            player.SendMessage("OnTriggerExit", entrance);
            Host.Press("<Keyboard>/e"); Frames(); Host.Release("<Keyboard>/e");
            Frames(0.6f);
            Assert.True(level.activeSelf && loader.levelLoaded);

            // This ruin asks for the lobby's biome to be rebuilt on leaving: a new floating skybox replaces the old.
            hubLevelA.refreshHubBiomeAfterExit = true;
            var sky = lm.spawnedSkybox;
            Assert.True(sky != null);
            player.SendMessage("OnTriggerEnter", entrance);
            Host.Press("<Keyboard>/e"); Frames(); Host.Release("<Keyboard>/e");
            Assert.True(player.rb.isKinematic && !gm.inHubLevel);
            Frames(1.2f);
            Assert.True(levelMap.activeSelf && !level.activeSelf && gm.inHub && gm.inGame);
            Assert.True(player == null && sky == null && lm.spawnedSkybox.transform.parent == levelMap.transform);
            Near(at, plm.transform.position);
            Assert.False(hubSwitch.GreenOn);
            Assert.Same(red, hubSwitch.GetComponent<Tilemap>().GetTile(new Vector3Int(3, 0, 0)));
            var save = SaveSystem.Load();
            Assert.False(save.inHubLevel);
            Assert.True(save.Levels.Single(l => l.levelTag == "1-1A").visited);
            Assert.False(save.Levels.Single(l => l.levelTag == "1-1A").completed);
            NoExceptions();
        }

        [Fact]
        public void TheFinaleOrbsEndingComicRollsTheCreditsWhoseEndLeavesTheFinaleForTheLobby()
        {
            BuildGame();
            // Ruin C is the finale here: its own copy of the level, holding the finale orb that plays the ending comic.
            var finale = hubLevelC.levelObject = Object.Instantiate(hubLevelC.levelObject, hubLevelC.levelObject.transform.parent);
            var orbGo = Obj("FinaleGoalOrb", Face0(finale), typeof(BoxCollider));
            Obj("Spin", orbGo.transform);
            Set(orbGo.AddComponent<FinaleGoalOrb>(), "playFinaleComic", true);
            Obj("Crumbling", typeof(Crumbling));
            Obj("GlitchObjectManager", typeof(GlitchObjectManager)).GetComponent<GlitchObjectManager>().collectedItemsIndex = new List<int>();

            var clock = Root.GetComponentInChildren<SpeedrunClock>(true);
            foreach (var f in new[] { "OverallTimer", "SubTimer" }) Set(clock, f, Obj(f, clock.transform));
            foreach (var f in new[] { "OverallTimerText1", "OverallTimerText2", "SubTimerText" }) Set(clock, f, Obj(f, clock.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
            var canvas = Root.GetComponentInChildren<LevelMapCanvas>(true);
            var timer = Obj("FinaleTimer", canvas.transform, typeof(FinaleTimer));
            Set(canvas, "FinaleTimer", timer);
            var credits = Obj("ScrollingCredits", canvas.transform);
            credits.SetActive(false);
            var roll = credits.AddComponent<ScrollingCredits>();
            Set(roll, "ScrollingPart", new GameObject("Part", typeof(RectTransform)).transform);
            Set(roll, "FadeFilter", Obj("Fade", credits.transform, typeof(Image)).GetComponent<Image>());
            var video = Obj("Video", credits.transform, typeof(VideoPlayer));
            video.SetActive(false);
            video.GetComponent<VideoPlayer>().clip = new VideoClip { length = 1.0 };
            Set(roll, "videoPlayer", video.GetComponent<VideoPlayer>());
            Set(roll, "VideoPlayerGameObject", video);
            Set(roll, "GoHomePhotos", new List<GameObject> { Obj("HomePhoto", credits.transform) });
            Set(canvas, "ScrollingCredits", credits);

            var story = Root.GetComponentInChildren<StoryEvents>(true);
            var comicCanvas = Obj("ComicCanvas", typeof(Canvas));
            Set(story, "comicCanvas", comicCanvas.GetComponent<Canvas>());
            Set(story, "comicCanvasObjectRef", comicCanvas);
            var ending = Prefab("EndingComic", typeof(StoryComicDisplay)).GetComponent<StoryComicDisplay>();
            Set(Set(ending, "isEnding", true), "triggerComicEndEvent", true);
            ending.panelList.Add(new ComicPanels { panelObject = Obj("Panel", ending.transform) });
            story.comicStrips = new GameObject[8];
            story.comicStrips[7] = ending.gameObject;

            ToLobby();
            // A player who helped no one through act two.
            NPCManager.current.ActTwoComplete();
            DialogueLua.SetVariable("CurrentAqua", 2);
            foreach (var who in new[] { "CurrentMiner", "CurrentStranger", "CurrentArchaeologist" }) DialogueLua.SetVariable(who, 0);
            portals[2].LoadScene();
            Frames(1.5f);
            var orb = Object.FindObjectOfType<FinaleGoalOrb>();
            orb.SendMessage("OnTriggerEnter", Object.FindObjectOfType<Player>().GetComponent<Collider>());
            var steam = SteamWorksObjectScript.Instance;
            Assert.True(steam.GetAchievement("ACT_THREE") && steam.GetAchievement("OBLIVIOUS"));
            Assert.True(GlobalInputManager.Instance.clockEnded && Object.FindObjectOfType<Player>().creditsPlaying);
            Assert.Equal(Color.green, Get<TextMeshProUGUI>(clock, "SubTimerText").color);
            Assert.False(Object.FindObjectOfType<Crumbling>().enabled);

            // The ending comic: its one panel, a press at its end, then the press that closes it rolls the credits.
            Assert.Equal(new List<int> { 7 }, story.shownComics);
            Frames();
            for (int i = 0; i < 2; i++) { Host.Press("<Keyboard>/space"); Frames(); Host.Release("<Keyboard>/space"); Frames(); }
            // With no choice to go home the credits ascend: the go-home photos stay hidden and the video plays.
            Assert.True(credits.activeSelf && !timer.activeSelf && roll.choseToAscend);
            Assert.False(credits.transform.Find("HomePhoto").gameObject.activeSelf);
            Frames(2.5f);
            Assert.True(video.activeSelf);
            Frames(3.5f);
            Assert.False(credits.activeSelf);
            Assert.InRange(Get<TextMeshProUGUI>(clock, "SubTimerText").color.a, 0.1f, 0.9f);
            Assert.True(levelMap.activeSelf && !level.activeSelf && gm.inHub);
            var save = SaveSystem.Load();
            Assert.False(save.inHubLevel);
            Assert.True(save.Levels.Single(l => l.levelTag == "1-2A").completed);
            NoExceptions();
        }
    }
}
