/*
 * Checks the save layer through the files it leaves in DataDir. SaveSystem keeps settings in
 * Settings.save and writes the debug flag only when it is on. Unreadable settings or save files
 * are deleted on load and answered with null. FileHandler writes a list or a single object as JSON
 * by file name and reads them back, turning a missing file or an empty object into an empty list
 * or null.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The settings file, FileHandler's JSON files, and broken settings and save files.
    public class FilesTests : Scene
    {
        [System.Serializable]
        public class Entry { public string name; public int score; }

        [Fact]
        public void SettingsAreSavedWithoutTheDebugFlagWhenOffAndLoadBack()
        {
            SaveSystem.SaveSettings(new SettingsData { MasterVolume = 0.3f, ResSelection = 2, IsDebugEnabled = false });
            string json = File.ReadAllText(Path.Combine(DataDir, "Settings.save"));
            // The raw file is read, so a false flag has to be left out of the text altogether
            // rather than written as false.
            Assert.DoesNotContain("IsDebugEnabled", json);
            var loaded = SaveSystem.LoadSettings();
            Assert.Equal(0.3f, loaded.MasterVolume);
            Assert.Equal(2, loaded.ResSelection);
            Assert.False(loaded.IsDebugEnabled);

            SaveSystem.SaveSettings(new SettingsData { IsDebugEnabled = true });
            // When the flag is on it is written as compact JSON, with no space after the colon.
            Assert.Contains("\"IsDebugEnabled\":true", File.ReadAllText(Path.Combine(DataDir, "Settings.save")));
            Assert.True(SaveSystem.LoadSettings().IsDebugEnabled);
        }

        [Fact]
        public void BrokenSettingsAndSaveFilesAreDeletedAndAnsweredWithNull()
        {
            string settings = Path.Combine(DataDir, "Settings.save");
            File.WriteAllText(settings, "{not json");
            Assert.Null(SaveSystem.LoadSettings());
            Assert.False(File.Exists(settings));

            // SaveSystem.path names the save file itself; the second Load finds no file at all and
            // still gives null rather than throwing.
            File.WriteAllText(SaveSystem.path, "][");
            Assert.Null(SaveSystem.Load());
            Assert.False(File.Exists(SaveSystem.path));
            Assert.Null(SaveSystem.Load());
        }

        [Fact]
        public void FileHandlerWritesAndReadsAListAndAnObject()
        {
            FileHandler.SaveToJSON(new List<Entry> { new Entry { name = "a", score = 1 }, new Entry { name = "b", score = 2 } }, "list.json");
            var list = FileHandler.ReadListFromJSON<Entry>("list.json");
            Assert.Equal(new[] { "a", "b" }, list.ConvertAll(e => e.name));
            Assert.Equal(2, list[1].score);

            FileHandler.SaveToJSON(new Entry { name = "one", score = 7 }, "one.json");
            Assert.Equal(7, FileHandler.ReadFromJSON<Entry>("one.json").score);

            // A missing file, or one holding an empty object, reads as nothing.
            Assert.Empty(FileHandler.ReadListFromJSON<Entry>("missing.json"));
            Assert.Null(FileHandler.ReadFromJSON<Entry>("missing.json"));
            // The file is written by hand under DataDir, so FileHandler has to read bare names
            // such as empty.json from that same folder.
            File.WriteAllText(Path.Combine(DataDir, "empty.json"), "{}");
            Assert.Empty(FileHandler.ReadListFromJSON<Entry>("empty.json"));
            Assert.Null(FileHandler.ReadFromJSON<Entry>("empty.json"));
        }
    }
}
