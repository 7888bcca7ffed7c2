/*
 * Checks that the game writes and reads its save slots. Each test either changes state through the
 * GameManager, StateManager, story events or dialogue variables and then reads the written slot
 * back, or writes a slot first and checks what the game restored once it started. SlotFile and
 * Saved map a slot number to its Save_Main_N.save file under DataDir and parse it with
 * JsonUtility. SeedLobbySave writes a slot before BuildGame and Activate, so that start-up finds
 * it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Saving and loading the game.
    public class StateSaveTests : StateGame
    {
        string SlotFile(int slot) => Path.Combine(DataDir, $"Save_Main_{slot}.save");
        /// <summary>
        /// Parses the whole file on each call, so each read after a save is a separate snapshot.
        /// Slot 2 is the default because most tests build the game with it.
        /// </summary>
        SaveData Saved(int slot = 2) => JsonUtility.FromJson<SaveData>(File.ReadAllText(SlotFile(slot)));

        static void Tap(string control)
        {
            Host.Press(control); Frames();
            Host.Release(control); Frames();
        }

        [Fact]
        public void SavingInTheLobbyWritesLevelsStorySwitchesBlocksHubAndPosition()
        {
            // Debug settings are saved before the game is built, so the arrow-key taps below act
            // as debug gravity turns.
            SaveSystem.SaveSettings(new SettingsData { IsDebugEnabled = true });
            // The story variables the dialogue database would hold (the stand-in has none).
            foreach (var (name, value) in new[] { ("CurrentAqua", 2), ("CurrentMiner", 3), ("CurrentStranger", 1), ("CurrentArchaeologist", 1) })
                DialogueLua.SetVariable(name, value);
            BuildGame(slot: 2);
            ToLobby();
            Frames(0.5f);

            gm.SetLevelVisited("1-1A");
            gm.SetLevelCompleted("1-1A");
            StoryEvents.current.CollectedTextLog(4);
            sm.ToggleSwitchStates();
            // Pushing blocks and walking need physics, which the stand-in does not run: they are placed.
            blocks[0].transform.position = new Vector3(3.4f, 0.2f, 0);
            plm.transform.position = new Vector3(1.5f, -0.3f, 0);
            // Two debug turns of gravity leave the sprite at 179.99998 degrees: two quarter turns.
            Tap("<Keyboard>/rightArrow");
            Tap("<Keyboard>/rightArrow");
            // The save waits 0.25 s, so 0.3 s of frames lets it run before Saved reads the file.
            gm.CreateSaveFileWithDelay(0.25f);
            Frames(0.3f);

            var save = Saved();
            Assert.False(save.inPrehub || save.inHubLevel);
            Assert.True(save.Levels.Single(l => l.levelTag == "1-1A").completed);
            Assert.Equal(new[] { 4 }, save.textsIndicies);
            // Entries 10 to 13 of the story data hold the Aqua, miner, stranger and archaeologist
            // values set above, in that order and as strings.
            Assert.Equal(new[] { "2", "3", "1", "1" }, save.storyData.GetRange(10, 4));
            Assert.True(save.isSwitchToggled);
            // The stored block positions list blocks[0], which was moved to (3.4, 0.2), second.
            // The first entry belongs to the other block.
            Assert.Equal(new[] { 2.3f, 3.4f }, save.EndPositionsX);
            Assert.Equal(new[] { -0.2f, 0.2f }, save.EndPositionsY);
            Assert.Equal(1, save.currenthubIndex);
            Assert.Equal(new[] { 1.5f, -0.3f, 0f }, save.PlayerLevelMapPos);
            // The two quarter turns are saved as a count of 2 and an angle of exactly 180, not the
            // sprite's 179.99998.
            Assert.Equal(2, save.RotationFromNormal);
            Assert.Equal(180f, save.RotationAngle);
            Assert.Equal(1, save.PrehubLevelsLeft);
            Assert.True(File.Exists(Path.Combine(DataDir, "SaveTime_Main_2.save")));
            // Only slot 2 was used, so no slot 1 file exists.
            Assert.False(File.Exists(SlotFile(1)));
            NoExceptions();
        }

        [Fact]
        public void SavesInALevelKeepTheLevelAndTheHubStateBehindIt()
        {
            BuildGame(slot: 3);
            SaveData first = null;
            // The callback runs while the player is still in the first prehub level, so this save
            // is made there, before the lobby is reached.
            ToLobby(() => { gm.CreateSaveFile(); first = Saved(3); });
            // In the first prehub level: the level name and the prehub count, and no hub state.
            Assert.True(first.inPrehub);
            Assert.Equal("Prehub 1", first.LevelName);
            Assert.Equal(5, first.PrehubLevelsLeft);
            Assert.Empty(first.EndPositionsX);

            // The player is put on the portal first, so the level-map position saved from inside
            // the ruin is the portal's: (-0.3, 0.2, 0).
            plm.transform.position = portals[1].transform.position;
            Frames();
            portals[1].LoadScene();
            Frames(0.6f);
            gm.CreateSaveFile();
            var inRuin = Saved(3);
            Assert.True(inRuin.inHubLevel && !inRuin.inPrehub);
            Assert.Equal("Ruin B", inRuin.LevelName);
            Assert.Equal("1-1B", inRuin.Leveltag);
            Assert.Equal(new[] { -0.3f, 0.2f, 0f }, inRuin.PlayerLevelMapPos);
            Assert.Equal(new[] { 2.3f, 1.2f }, inRuin.EndPositionsX);

            // A save forced into the hub, as on leaving a level, says so while the player is still in it.
            gm.CreateSaveFileWithDelay(0.25f, forceInHub: true);
            Frames(0.3f);
            var forced = Saved(3);
            Assert.False(forced.inHubLevel || forced.inPrehub);
            Assert.Equal("Ruin B", forced.LevelName);
            NoExceptions();
        }

        /// <summary>A lobby save as an earlier session would have left it in a slot.</summary>
        SaveData SeedLobbySave(int slot, string completedTag, int texts)
        {
            // Builds two levels, one comic, one text index, fifteen story entries with 2, 3, 1, 1
            // at indices 10 to 13, and hub state with two block positions. The given tag is then
            // marked completed and the save is written.
            var save = new SaveData
            {
                Levels = new List<LevelInfo.LevelData> { new LevelInfo.LevelData("1-1A"), new LevelInfo.LevelData("1-1B") },
                comicIndices = new List<int> { 0 }, textsIndicies = new List<int> { texts },
                storyData = new List<string> { "true", "false", "false", "1", "false", "false", "false", "false", "false", "GoOn", "2", "3", "1", "1", "" },
                isSwitchToggled = true, turquoiseOn = false, currenthubIndex = 1, HubsReached = 1,
                PlayerLevelMapPos = new[] { 1.5f, -0.3f, 0f }, RotationFromNormal = 2, RotationAngle = 180, LevelName = "Prehub 5", PrehubLevelsLeft = 1,
                EndPositionsX = new List<float> { 0.7f, 4.1f }, EndPositionsY = new List<float> { 0.25f, -0.15f },
            };
            // completedTag must be 1-1A or 1-1B. For any other tag, Find returns null and setting
            // completed throws a NullReferenceException.
            save.Levels.Find(l => l.levelTag == completedTag).completed = true;
            File.WriteAllText(SlotFile(slot), JsonUtility.ToJson(save));
            return save;
        }

        [Fact]
        public void StartingFromASlotRestoresItsSaveAndOpensTheLobby()
        {
            // Slot 1 gets different data (a completed 1-1B and text 9), so the asserts on 1-1A and
            // text 4 show that slot 2 is the one loaded.
            SeedLobbySave(1, "1-1B", texts: 9);
            SeedLobbySave(2, "1-1A", texts: 4);
            BuildGame(slot: 2);
            Activate();
            Frames(1f);

            Assert.True(levelMap.activeSelf);
            Assert.False(level.activeSelf);
            Assert.True(gm.inHub);
            Assert.Equal(1, gm.GetLevelsCompleted());
            Assert.True(gm.levelDatas.Single(l => l.levelTag == "1-1A").completed);
            // A PrehubLevelsLeft of 1 in the seed leaves only the last prehub level unplayed.
            Assert.Same(prehub[4], gm.unplayedPrehubLevels.Single());
            Assert.Equal(new[] { 4 }, StoryEvents.current.textsGathered);
            Assert.True(StoryEvents.current.playerHasTranslator);
            // Entry 11 of the seeded story data, 3, comes back as the miner's dialogue variable.
            Assert.Equal(3, DialogueLua.GetVariable("CurrentMiner").asInt);
            // The hub's NPCs follow the restored story: Aqua 2, miner 3 and stranger 1 show their variants.
            Assert.True(GameObject.Find("HubAquas1").activeSelf && GameObject.Find("HubMiners2").activeSelf && GameObject.Find("HubStrangers0").activeSelf);
            // GameObject.Find only finds active objects, so a null for HubAquas0 means that
            // variant is not showing.
            Assert.Null(GameObject.Find("HubAquas0"));
            // Hub switches survive the hub activation that runs during the load.
            Assert.True(sm.RedBlocksOnInLevelHub);
            Assert.False(sm.TurquoisOn);
            // As in the saving test, the first stored position belongs to blocks[1] and the second
            // to blocks[0].
            Near(new Vector3(4.1f, -0.15f, 0), blocks[0].transform.position);
            Near(new Vector3(0.7f, 0.25f, 0), blocks[1].transform.position);
            Near(new Vector3(1.5f, -0.3f, 0), plm.transform.position);
            // A RotationFromNormal of 2 is restored as gravity pointing up.
            Assert.Equal(Vector3.up, plm.gravityVector);
            NoExceptions();
        }

        [Fact]
        public void AHubLevelSaveReopensThatLevelWithTheHubRestoredBehindIt()
        {
            // The seed is turned into a save made inside Ruin B and written again, because
            // SeedLobbySave already wrote the lobby version.
            var save = SeedLobbySave(2, "1-1A", texts: 4);
            save.inHubLevel = true; save.LevelName = "Ruin B"; save.Leveltag = "1-1B";
            File.WriteAllText(SlotFile(2), JsonUtility.ToJson(save));
            BuildGame(slot: 2);
            Activate();
            Frames(0.5f);

            Assert.True(level.activeSelf);
            Assert.False(levelMap.activeSelf);
            Assert.Same(hubLevelB, gm.currentLevelSO);
            // A hub level counts as neither a plain level nor the hub.
            Assert.True(gm.inHubLevel && !gm.inLevel && !gm.inHub);
            Assert.Equal("1-1B Ruin B", GameObject.Find("LevelName").GetComponent<TMPro.TextMeshProUGUI>().text);
            Assert.Single(Object.FindObjectsOfType<Player>());
            // The seeded lobby position is loaded even though the player starts inside the ruin.
            Assert.Equal(new Vector3(1.5f, -0.3f, 0), gm.playerLevelMapPos);
            Assert.Equal("1-1B", gm.currentLevelTag);
            Assert.Equal(1, gm.GetLevelsCompleted());
            NoExceptions();
        }
    }
}
