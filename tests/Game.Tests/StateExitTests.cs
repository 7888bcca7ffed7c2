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
    // Leaving a ruin by its entrance and the finale's credits, each all the way back to the lobby.
    public class StateExitTests : StateGame
    {
        static Transform Face0(GameObject levelObject) => levelObject.transform.GetChild(0).GetChild(0);
        static Tile T() => ScriptableObject.CreateInstance<Tile>();
        static void Tap(string key) { Host.Press(key); Frames(); Host.Release(key); Frames(); }
        T Part<T>(string name, Transform parent) where T : Component => Obj(name, parent, typeof(T)).GetComponent<T>();

        [Fact]
        public void LeavingARuinByItsEntranceReturnsToTheLobbyWhereThePlayerEnteredIt()
        {
            BuildGame();
            var (door, green, red) = (T(), T(), T());
            var indicator = Prefab("Indicator", typeof(BoxCollider), typeof(LevelEntrance));
            indicator.GetComponent<BoxCollider>().isTrigger = true;
            var eit = Part<Tilemap>("EntranceIndicators", Face0(hubLevelA.levelObject)).gameObject.AddComponent<EntranceIndicatorTiles>();
            eit.GetComponent<Tilemap>().SetTile(new Vector3Int(-10, 5, 0), door);
            (eit.EntranceIndicatorObjects, eit.EntranceIndicatorTBs) = (new() { indicator }, new() { door });
            // A switch on the lobby's first plane, turned red there.
            var hubSwitch = Part<Tilemap>("Switches", levelMap.transform.GetChild(0));
            hubSwitch.SetTile(new Vector3Int(3, 0, 0), green);
            var st = hubSwitch.gameObject.AddComponent<SwitchToggleTiles>();
            (st.GreenOn, st.triggerGreen, st.triggerRed, st.SwitchTrigger) = (true, green, red, Prefab("SwitchTrigger", typeof(SwitchToggleHeld), typeof(AudioSource)));
            ToLobby();
            sm.ToggleSwitchStates();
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
            Tap("<Keyboard>/e");
            Frames(0.6f);
            Assert.True(level.activeSelf && loader.levelLoaded);

            // This ruin asks for the lobby's biome to be rebuilt on leaving: a new floating skybox replaces the old.
            hubLevelA.refreshHubBiomeAfterExit = true;
            var sky = lm.spawnedSkybox;
            Assert.True(sky != null);
            player.SendMessage("OnTriggerEnter", entrance);
            Tap("<Keyboard>/e");
            Assert.True(player.rb.isKinematic && !gm.inHubLevel);
            Frames(1.2f);
            Assert.True(levelMap.activeSelf && !level.activeSelf && gm.inHub && gm.inGame);
            Assert.True(player == null && sky == null && lm.spawnedSkybox.transform.parent == levelMap.transform);
            Near(at, plm.transform.position);
            Assert.Same(red, hubSwitch.GetTile(new Vector3Int(3, 0, 0)));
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
            // Ruin C is the finale; its orb plays the ending comic.
            Set(Finale(), "playFinaleComic", true);
            Obj("GlitchObjectManager", typeof(GlitchObjectManager)).GetComponent<GlitchObjectManager>().collectedItemsIndex = new List<int>();

            var credits = Get<GameObject>(Object.FindObjectOfType<LevelMapCanvas>(true), "ScrollingCredits");
            var roll = credits.AddComponent<ScrollingCredits>();
            var video = Part<VideoPlayer>("Video", credits.transform);
            video.gameObject.SetActive(false);
            video.clip = new VideoClip { length = 1.0 };
            Set(roll, "ScrollingPart", new GameObject("Part", typeof(RectTransform)).transform);
            Set(roll, "FadeFilter", Part<Image>("Fade", credits.transform));
            Set(Set(roll, "videoPlayer", video), "VideoPlayerGameObject", video.gameObject);
            Set(roll, "GoHomePhotos", new List<GameObject> { Obj("HomePhoto", credits.transform) });

            var story = Object.FindObjectOfType<StoryEvents>(true);
            var comicCanvas = Obj("ComicCanvas", typeof(Canvas)).GetComponent<Canvas>();
            Set(Set(story, "comicCanvas", comicCanvas), "comicCanvasObjectRef", comicCanvas.gameObject);
            var ending = Set(Set(Prefab("EndingComic", typeof(StoryComicDisplay)).GetComponent<StoryComicDisplay>(), "isEnding", true), "triggerComicEndEvent", true);
            ending.panelList.Add(new ComicPanels { panelObject = Obj("Panel", ending.transform) });
            story.comicStrips = new GameObject[8];
            story.comicStrips[7] = ending.gameObject;

            ToLobby();
            // A player who helped no one through act two.
            NPCManager.current.ActTwoComplete();
            DialogueLua.SetVariable("CurrentAqua", 2);
            portals[2].LoadScene();
            Frames(1.5f);
            Object.FindObjectOfType<FinaleGoalOrb>().SendMessage("OnTriggerEnter", Object.FindObjectOfType<Player>().GetComponent<Collider>());
            var steam = SteamWorksObjectScript.Instance;
            Assert.True(steam.GetAchievement("ACT_THREE") && steam.GetAchievement("OBLIVIOUS"));
            Assert.True(GlobalInputManager.Instance.clockEnded && Object.FindObjectOfType<Player>().creditsPlaying);
            Assert.Equal(Color.green, Get<TextMeshProUGUI>(clock, "SubTimerText").color);
            Assert.False(Object.FindObjectOfType<Crumbling>().enabled);

            // The ending comic: its one panel, a press at its end, then the press that closes it rolls the credits.
            Assert.Equal(new List<int> { 7 }, story.shownComics);
            Frames();
            Tap("<Keyboard>/space");
            Tap("<Keyboard>/space");
            // With no choice to go home the credits ascend: the go-home photos stay hidden and the video plays.
            Assert.True(credits.activeSelf && !timer.activeSelf && roll.choseToAscend);
            Assert.False(credits.transform.Find("HomePhoto").gameObject.activeSelf);
            Frames(2.5f);
            Assert.True(video.gameObject.activeSelf);
            Frames(3.5f);
            Assert.False(credits.activeSelf);
            Assert.InRange(Get<TextMeshProUGUI>(clock, "SubTimerText").color.a, 0.1f, 0.9f);
            Assert.True(levelMap.activeSelf && !level.activeSelf && gm.inHub);
            var save = SaveSystem.Load();
            Assert.False(save.inHubLevel);
            Assert.True(save.Levels.Single(l => l.levelTag == "1-2A").completed);

            // Back in the finale, a player who chose to go home gets the going-home comic instead.
            story.comicStrips[6] = ending.gameObject;
            DialogueLua.SetVariable("FinalChoiceGoHome", true);
            portals[2].LoadScene();
            Frames(1.5f);
            Object.FindObjectOfType<FinaleGoalOrb>().SendMessage("OnTriggerEnter", Object.FindObjectOfType<Player>().GetComponent<Collider>());
            Assert.Equal(new List<int> { 7, 6 }, story.shownComics);
            NoExceptions();
        }
    }
}
