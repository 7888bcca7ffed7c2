using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

namespace Game.Tests
{
    // Switch and gravity block state (StateManager).
    public class StateTests : StateGame
    {
        static readonly Tile TurqOn = T("turqOn"), TurqOff = T("turqOff"), MagOn = T("magOn"), MagOff = T("magOff");
        static Tile T(string n) { var t = ScriptableObject.CreateInstance<Tile>(); t.name = n; return t; }

        /// <summary>GameManager and StateManager as the game scene holds them, with empty serialized lists, in the hub.</summary>
        void Managers()
        {
            gm = Obj("GameManager", typeof(GameManager)).GetComponent<GameManager>();
            sm = Obj("StateManager", typeof(StateManager)).GetComponent<StateManager>();
            Set(sm, "Moveableblocks", new List<ObjectScript>());
            Set(sm, "gravityBlocks", new List<GravitySwitchState>());
            gm.inHub = true;
            Story();
        }

        static Tilemap Map(GameObject go, TileBase tile)
        {
            var map = go.GetComponent<Tilemap>();
            map.SetTile(new Vector3Int(0, 0, 0), tile);
            map.SetTile(new Vector3Int(1, 0, 0), tile);
            return map;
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
        public void GravityFlipsFollowTheAreaAndResetsWaitForTheLoadToFinish()
        {
            Managers();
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
            Assert.True(sm.RedBlocksOn && !sm.RedBlocksOnInLevelHub);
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
