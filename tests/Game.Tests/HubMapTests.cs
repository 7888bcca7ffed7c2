using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // C5 ruin portals, C6 hub change (minimap, orb), C8 hub canvas, C9 biomes, C10 barriers, C11 portals.
    public class HubMapTests : HubScene
    {
        static int Saves() => Host.Log.Count(l => l == "Warning: Saving");

        [Fact]
        public void MinimapPagesPreviewsByActKeyAndTeleportsToAReachedHub()
        {
            BuildHub(ui: true);
            GM.HubsReached = 2;
            Load();
            var header = Get<TextMeshProUGUI>(Minimap, "HeaderText");
            var prompt = Get<GameObject>(Minimap, "TeleportPrompt");
            Assert.Equal("Act 1", header.text);

            GM.paused = true;
            Tap("<Gamepad>/rightShoulder");
            Assert.True(prompt.activeSelf);
            Assert.Equal("Act 2", header.text);
            Assert.False(Minimap.transform.Find("Hub1").gameObject.activeSelf);
            Tap("<Keyboard>/backspace");
            Assert.False(prompt.activeSelf);
            Assert.True(Minimap.transform.Find("Hub1").gameObject.activeSelf);

            // After 15 s without input an Act key's preview still stays up; an Act key past the hubs does nothing.
            Frames(16f);
            Tap("<Keyboard>/2");
            Frames(0.1f);
            Assert.True(prompt.activeSelf);
            Tap("<Keyboard>/3");
            Assert.Equal("Act 2", header.text);

            Tap("<Keyboard>/enter");
            Frames(0.3f);
            Assert.False(prompt.activeSelf);
            Assert.Equal(2, Plm.currentHubIndex);
            Assert.Equal(new Vector3(0.025f, 10 + Floor, 0), Plm.transform.position);
            Assert.Equal(Vector3.left, Plm.gravityVector);
            Assert.True(Grids[6].activeSelf);
            Assert.False(Grids[0].activeSelf);
            Assert.Equal(2, SaveSystem.Load().currenthubIndex);
            Assert.Empty(Errors());
        }

        [Fact]
        public void HubOrbCompletesTheActAndSwitchesHubOnceWhileThePlayerStaysInIt()
        {
            BuildHub(ui: true);
            var orb = Obj("Orb", Grids[0].transform, typeof(SphereCollider));
            Obj("Core", orb.transform);
            orb.transform.position = new Vector3(0.225f, Floor, 0);
            Set(orb.AddComponent<HubOrb>(), "hubIndexToGo", 2);
            Set(orb.GetComponent<HubOrb>(), "hubCompleted", 1);
            var stone = Obj("Stone", typeof(BoxCollider));
            Load();

            orb.SendMessage("OnTriggerEnter", stone.GetComponent<Collider>());
            Assert.Equal(1, Plm.currentHubIndex);

            orb.SendMessage("OnTriggerEnter", Plm.GetComponent<Collider>());
            Assert.Equal(2, Plm.currentHubIndex);
            Assert.True(LM.sceneTransitioning);
            Assert.False(Root.transform.Find("NPCs/HubStrangers0").gameObject.activeSelf);
            Frames(0.3f);
            orb.SendMessage("OnTriggerEnter", Plm.GetComponent<Collider>());
            Frames(1.5f);
            Assert.Equal(1, Saves());
            Assert.False(LM.sceneTransitioning);
            var save = SaveSystem.Load();
            Assert.Equal(2, save.currenthubIndex);
            Assert.Equal(2, save.HubsReached);
            Assert.True(SteamWorksObjectScript.Instance.GetAchievement("ACT_ONE"));
            Assert.Empty(Errors());
        }
    }
}
