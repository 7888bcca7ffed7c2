using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

namespace Game.Tests
{
    // B7 switch and gravity block state (StateManager).
    public class StateTests : StateGame
    {
        static readonly Tile RedOn = T("redOn"), RedOff = T("redOff"), GreenOn = T("greenOn"), GreenOff = T("greenOff"),
            TrigGreen = T("trigGreen"), TrigRed = T("trigRed"), TurqOn = T("turqOn"), TurqOff = T("turqOff"), MagOn = T("magOn"), MagOff = T("magOff");
        static Tile T(string n) { var t = ScriptableObject.CreateInstance<Tile>(); t.name = n; return t; }

        /// <summary>GameManager and StateManager as the game scene holds them, with empty serialized lists.</summary>
        void Managers(bool inHub)
        {
            gm = Obj("GameManager", typeof(GameManager)).GetComponent<GameManager>();
            sm = Obj("StateManager", typeof(StateManager)).GetComponent<StateManager>();
            Set(sm, "Moveableblocks", new List<ObjectScript>());
            Set(sm, "gravityBlocks", new List<GravitySwitchState>());
            gm.inHub = inHub;
            Story();
        }

        static Tilemap Map(GameObject go, TileBase tile)
        {
            var map = go.GetComponent<Tilemap>();
            map.SetTile(new Vector3Int(0, 0, 0), tile);
            map.SetTile(new Vector3Int(1, 0, 0), tile);
            return map;
        }

        SwitchState Block(string name, bool green)
        {
            var go = Obj(name, Obj("Plane " + name).transform, typeof(Tilemap), typeof(SwitchState));
            var s = go.GetComponent<SwitchState>();
            s.green = green; s.state = green;
            s.greenOn = GreenOn; s.greenOff = GreenOff; s.redOn = RedOn; s.redOff = RedOff;
            Map(go, green ? GreenOn : RedOff);
            return s;
        }

        GravitySwitchState Gravity(string name, bool turquoise)
        {
            var go = Obj(name, Obj("Plane " + name).transform, typeof(Tilemap), typeof(GravitySwitchState));
            var g = go.GetComponent<GravitySwitchState>();
            g.turquoise = turquoise;
            g.turquoiseOn = TurqOn; g.turquoiseOff = TurqOff; g.magentaOn = MagOn; g.magentaOff = MagOff;
            Map(go, turquoise ? TurqOn : MagOff);
            return g;
        }

        static TileBase Tile0(Component c) => c.GetComponent<Tilemap>().GetTile(Vector3Int.zero);

        [Fact]
        public void SteppingOnASwitchInALevelTurnsEveryRegisteredBlockAndButton()
        {
            Managers(inHub: false);
            var red = Block("Red", green: false);
            var green = Block("Green", green: true);
            var trigger = Prefab("SwitchTrigger", typeof(SwitchToggleHeld), typeof(AudioSource));
            var buttonGo = Obj("Buttons", typeof(Tilemap), typeof(SwitchToggleTiles));
            var buttons = buttonGo.GetComponent<SwitchToggleTiles>();
            buttons.GreenOn = true; buttons.SwitchTrigger = trigger; buttons.triggerGreen = TrigGreen; buttons.triggerRed = TrigRed;
            buttonGo.GetComponent<Tilemap>().SetTile(new Vector3Int(3, 0, 0), TrigGreen);
            var player = Obj("Player", typeof(BoxCollider));
            player.layer = LayerMask.NameToLayer("Player");
            player.GetComponent<BoxCollider>().size = Vector3.one * 0.02f;
            player.transform.position = new Vector3(0, 5, 0);
            Activate();
            Frames(0.1f);

            var pad = buttonGo.GetComponentInChildren<SwitchToggleHeld>();
            Assert.NotNull(pad);
            player.transform.position = pad.transform.position + new Vector3(0, 0.035f, 0);
            Frames();

            Assert.True(sm.RedBlocksOn);
            Assert.False(sm.RedBlocksOnInLevelHub);
            Assert.True(red.state);
            Assert.Same(RedOn, Tile0(red));
            Assert.False(green.state);
            Assert.Same(GreenOff, Tile0(green));
            Assert.False(buttons.GreenOn);
            Assert.Same(TrigRed, buttonGo.GetComponent<Tilemap>().GetTile(new Vector3Int(3, 0, 0)));
            NoExceptions();
        }

        [Fact]
        public void GravityFlipsFollowTheAreaAndResetsWaitForTheLoadToFinish()
        {
            Managers(inHub: true);
            var turq = Gravity("Turquoise", turquoise: true);
            var mag = Gravity("Magenta", turquoise: false);
            Activate();
            Frames();
            Assert.True(turq.state);
            Assert.False(mag.state);

            // An edge rotation in the hub flips the hub's gravity colour only.
            sm.ToggleGravitySwitches();
            Assert.False(sm.TurquoisOn);
            Assert.True(sm.TurquoiseOnInLevel);
            Assert.Same(TurqOff, Tile0(turq));
            Assert.Same(MagOn, Tile0(mag));

            // While the hub is still loading, red toggles are ignored and a hub reset keeps the saved flags.
            sm.ToggleSwitchStates();
            Assert.False(sm.RedBlocksOnInLevelHub);
            sm.ResetBoolForHubs();
            Assert.False(sm.TurquoisOn);

            // Half a second after the blocks are placed, toggles work unless a transition runs.
            sm.SetPositions(new List<float>(), new List<float>());
            Frames(0.5f);
            sm.ToggleSwitchStates();
            Assert.True(sm.RedBlocksOnInLevelHub);
            sm.SetInTransition(true);
            sm.ToggleSwitchStates();
            Assert.True(sm.RedBlocksOnInLevelHub);
            sm.SetInTransition(false);

            // A new hub starts with red off and turquoise solid again, and the blocks show it.
            sm.ResetBoolForHubs();
            Assert.False(sm.RedBlocksOnInLevelHub);
            Assert.True(sm.TurquoisOn);
            Assert.True(turq.state);
            Assert.Same(TurqOn, Tile0(turq));
            Assert.Same(MagOff, Tile0(mag));

            // In a level the level's own flags change (not during a transition) and reset on entry.
            gm.inHub = false;
            sm.SetInTransition(true);
            sm.ToggleSwitchStates();
            Assert.False(sm.RedBlocksOn);
            sm.SetInTransition(false);
            sm.ToggleSwitchStates();
            sm.ToggleGravitySwitches();
            Assert.True(sm.RedBlocksOn);
            Assert.False(sm.TurquoiseOnInLevel);
            Assert.True(sm.TurquoisOn);
            Assert.Same(MagOn, Tile0(mag));
            sm.ResetBoolForLevel();
            Assert.False(sm.RedBlocksOn);
            Assert.True(sm.TurquoiseOnInLevel);
            NoExceptions();
        }
    }
}
