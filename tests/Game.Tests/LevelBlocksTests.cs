using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

namespace Game.Tests
{
    // D5 walls and edge boxes from tilemaps, D6 switches, D7 gravity arrows, D8 grill, D11 glow hints,
    // D13 custom-level setup order.
    public class LevelBlocksTests : LevelScene
    {
        static Tile T() => ScriptableObject.CreateInstance<Tile>();
        static Tile[] Ts(int n) => Enumerable.Range(0, n).Select(_ => T()).ToArray();
        void Play(System.Action<Transform[]> fill)
        {
            BuildGame(Level("LevelA", fill), Level("LevelB"));
            Activate();
            Frames(0.1f);
        }
        T[] Under<T>(string name) where T : Component => LevelGO.GetComponentsInChildren<Transform>().Where(t => t.name == name).SelectMany(t => t.GetComponentsInChildren<T>()).ToArray();
        void StandAt(float x, float y) => Player.transform.localPosition = new Vector3(x, y, 0f);

        [Fact]
        public void TheFacesTilesBecomeWallsEdgeBoxesAndGlowingCopies()
        {
            Play(g => Walls(g[0], "Blocks", (-10, -3), (-10, -4), (0, 5), (9, 9)));
            var walls = Under<MeshCollider>("Blocks").Where(c => c.name == "MeshColliderObject").ToArray();
            Assert.Equal(3, walls.Length);
            Assert.True(Physics.Raycast(Player.transform.position, Vector3.right, out var hit, 1f, LayerMask.GetMask("Floor")));
            Assert.Contains(hit.collider, walls);
            Assert.Equal(0.075f, hit.distance, 3);

            // Cells just outside the face: the two bottom-row tiles share one box, the corner tile has two.
            var edges = Under<BoxCollider>("Blocks").Where(c => c.name == "BoxColliderEdgeObject").ToArray();
            Assert.Equal(3, edges.Length);
            Assert.All(edges, e => Assert.Equal(L("EdgeBlockExtension"), e.gameObject.layer));
            Assert.Contains(edges, e => e.size == new Vector3(0.97f, 1.97f, 0.5f));

            var bp = Object.FindObjectOfType<BlockProperties>();
            Assert.Equal(6, bp.SpawnedBoxEffectsTransform.Count);
            var deepest = bp.SpawnedBoxEffectsTransform[5].Find("Blocks").GetComponent<Tilemap>();
            Assert.Equal(0.03f, deepest.color.a, 3);
            Assert.NotNull(deepest.GetTile(new Vector3Int(0, 5, 0)));
            Assert.Single(Under<BoundaryHintCreator>("Grid").Where(h => h.transform.parent.parent == PM.AllPlanes[0].plane.transform));

            // In the 3D view the copies fold flat into the face.
            Host.Press("<Keyboard>/leftCtrl");
            Frames(0.6f);
            Assert.Equal(Vector3.zero, bp.SpawnedBoxEffectsTransform[0].localPosition);
            Assert.Equal(0f, deepest.color.a, 3);
        }

        [Fact]
        public void HubAndStartMapBlocksBuildWallsAndTheirEdgeBoxesOnlyOnce()
        {
            var grid = Obj("Grid", typeof(Grid)).transform;
            grid.position = new Vector3(1f, 0f, 0f);
            var effects = Obj("Effects", Assets);
            Obj("Blocks", effects.transform, typeof(Tilemap));
            var hub = Tiles(grid, "Blocks", Wall, (0, 0), (1, 0), (5, 5));
            Add<BlockPropertiesLevels>(hub.gameObject, ("BoxEffects", effects));
            var start = Tiles(grid, "StartBlocks", Wall, (9, 0), (9, 1), (-3, -3));
            var bps = start.gameObject.AddComponent<BlockPropertiesStart>();
            Activate();
            Frames();
            Assert.Equal(2, hub.GetComponentsInChildren<MeshCollider>().Length);
            Assert.Equal(2, start.GetComponentsInChildren<MeshCollider>().Length);
            Assert.All(hub.GetComponentsInChildren<MeshCollider>(), c => Assert.Equal(L("Floor"), c.gameObject.layer));
            Assert.Equal(new Color(0.7f, 0.7f, 1f), hub.GetComponent<TilemapRenderer>().material.GetColor("_BaseColor"));
            var copies = hub.GetComponent<BlockPropertiesLevels>().SpawnedBoxEffectsTransform;
            Assert.Equal(6, copies.Count);
            Assert.Equal(new Vector3(0f, 0f, 2f), copies[0].localPosition);

            BoxCollider[] Edges() => start.GetComponentsInChildren<BoxCollider>();
            Assert.Empty(Edges());
            bps.RecreateEdgeBlockExtensionColliders();
            bps.RecreateEdgeBlockExtensionColliders();
            Assert.Equal(new Vector3(0.97f, 1.97f, 0.5f), Edges().Single().size);
            bps.DestroyEdgeBlockExtensionColliders();
            Frames();
            Assert.Empty(Edges());
        }

        [Fact]
        public void OneWayPlatformsLetThePlayerUpThroughAndHoldHimOnTop()
        {
            var player = Obj("PlayerStartMap", typeof(Rigidbody), typeof(BoxCollider), typeof(AudioSource));
            Obj("Sprite", player.transform, typeof(Animator), typeof(SpriteRenderer));
            player.AddComponent<PlayerStartMap>().enabled = false;
            var tm = Tiles(Obj("Grid", typeof(Grid)).transform, "OneWay", Wall, (0, 2), (1, 2), (2, 2), (5, -4));
            tm.gameObject.AddComponent<BlockPropertiesStartOneWay>();
            Activate();
            Frames();
            var ways = tm.GetComponentsInChildren<OneWayBehavior>();
            var row2 = ways.Single(w => w.transform.localPosition.y == 2.5f);
            Assert.Equal(new[] { Vector3.up, Vector3.right }, row2.blockedDirections);
            Assert.Equal(new[] { Vector3.up }, ways.Single(w => w != row2).blockedDirections);
            var boxes = row2.GetComponents<BoxCollider>();
            Assert.True(boxes[0].isTrigger && boxes[0].size == new Vector3(3f, 1f, 0.5f));
            var body = player.GetComponent<BoxCollider>();
            Assert.True(Physics.GetIgnoreCollision(boxes[1], body));

            // Coming down onto it the solid box holds; leaving clears it; coming up from below passes.
            player.transform.position = new Vector3(2f, 3.2f, 0f);
            row2.SendMessage("OnTriggerEnter", body);
            Assert.False(Physics.GetIgnoreCollision(boxes[1], body));
            row2.SendMessage("OnTriggerExit", body);
            Assert.True(Physics.GetIgnoreCollision(boxes[1], body));
            player.transform.position = new Vector3(2f, 1.8f, 0f);
            row2.SendMessage("OnTriggerEnter", body);
            Assert.True(Physics.GetIgnoreCollision(boxes[1], body));
        }

        // ---------- switches ----------

        Tile[] sw = Ts(4), blocks = Ts(4);
        GameObject Trigger(bool held)
        {
            var t = Obj(held ? "HeldSwitch" : "Switch", Assets, typeof(AudioSource));
            Add<SwitchToggleHeld>(t, ("isHeldSwitch", held));
            return t;
        }
        void Switches(Transform grid, TileBase tile, params (int, int)[] cells)
        {
            var tm = Tiles(grid, "Switches", tile, cells);
            Add<SwitchToggleTiles>(tm.gameObject, ("GreenOn", true), ("SwitchTrigger", Trigger(false)), ("SwitchTriggerHeld", Trigger(true)),
                ("triggerGreen", sw[0]), ("triggerRed", sw[1]), ("heldTriggerGreen", sw[2]), ("heldTriggerRed", sw[3]));
        }
        SwitchState Coloured(Transform grid, string name, bool green, params (int, int)[] cells) =>
            Add<SwitchState>(Walls(grid, name, cells).gameObject, ("green", green), ("state", green),
                ("greenOn", blocks[0]), ("greenOff", blocks[1]), ("redOn", blocks[2]), ("redOff", blocks[3]));
        static bool Solid(Component block) => block.GetComponentsInChildren<MeshCollider>().All(c => c.enabled);

        [Fact]
        public void SteppingOnASwitchFlipsTheRedAndGreenBlocks()
        {
            Play(g =>
            {
                Switches(g[0], sw[0], (-10, -6));
                Switches(g[0], sw[2], (-10, 4));
                Coloured(g[0], "Red", false, (-5, 2), (-5, 3));
                Coloured(g[0], "Green", true, (-3, 2), (9, 2));
            });
            var red = Object.FindObjectsOfType<SwitchState>().Single(s => !s.green);
            var green = Object.FindObjectsOfType<SwitchState>().Single(s => s.green);
            var redTiles = red.GetComponent<Tilemap>();
            Assert.False(Solid(red));
            Assert.True(Solid(green));
            Assert.Same(blocks[3], redTiles.GetTile(new Vector3Int(-5, 2, 0)));

            StandAt(-9.52f, -4.5f);
            Frames(0.1f);
            Assert.True(SM.RedBlocksOn);
            Assert.True(Solid(red) && !Solid(green));
            Assert.Same(blocks[2], redTiles.GetTile(new Vector3Int(-5, 2, 0)));
            Assert.Same(sw[1], Under<Tilemap>("Switches")[0].GetTile(new Vector3Int(-10, -6, 0)));
            Assert.Empty(green.GetComponentsInChildren<BoxCollider>().Where(c => c.name == "BoxColliderEdgeObject"));

            // Standing on it does nothing more; stepping off and on again flips back.
            Frames(0.5f);
            Assert.True(SM.RedBlocksOn);
            StandAt(-9.52f, -0.5f);
            Frames(0.3f);
            StandAt(-9.52f, -4.5f);
            Frames(0.1f);
            Assert.False(SM.RedBlocksOn);
            Assert.Single(green.GetComponentsInChildren<BoxCollider>().Where(c => c.name == "BoxColliderEdgeObject"));

            // A held switch is on only while someone stands on it.
            StandAt(-9.52f, 3.5f);
            Frames(0.1f);
            Assert.True(SM.RedBlocksOn);
            StandAt(-9.52f, -0.5f);
            Frames(0.1f);
            Assert.False(SM.RedBlocksOn);
        }

        [Fact]
        public void AGravityTurnFlipsTurquoiseAndMagentaBlocksAndAStraySwitchTileGetsNoTrigger()
        {
            var g4 = Ts(4);
            Play(grid =>
            {
                Switches(grid[0], sw[1], (-10, 7));
                foreach (var (name, turquoise) in new[] { ("Turquoise", true), ("Magenta", false) })
                    Add<GravitySwitchState>(Walls(grid[0], name, (turquoise ? 2 : 4, 2)).gameObject, ("turquoise", turquoise),
                        ("turquoiseOn", g4[0]), ("turquoiseOff", g4[1]), ("magentaOn", g4[2]), ("magentaOff", g4[3]));
            });
            Assert.Contains("Button Tile Not Recognised, is this tile meant to be a button?", Host.Log.Select(l => l.Replace("Error: ", "")));
            Assert.Empty(Under<SwitchToggleHeld>("Switches"));
            Frames(1f);
            var turquoise = Object.FindObjectsOfType<GravitySwitchState>().Single(s => s.turquoise);
            var magenta = Object.FindObjectsOfType<GravitySwitchState>().Single(s => !s.turquoise);
            Assert.True(Solid(turquoise) && !Solid(magenta));
            Assert.Same(g4[3], magenta.GetComponent<Tilemap>().GetTile(new Vector3Int(4, 2, 0)));

            PM.RotateGravityEdge(1);
            Assert.False(SM.TurquoiseOnInLevel);
            Assert.True(!Solid(turquoise) && Solid(magenta));
            Assert.Same(g4[1], turquoise.GetComponent<Tilemap>().GetTile(new Vector3Int(2, 2, 0)));
        }

        [Fact]
        public void AGravityArrowTurnsGravityToItsEdgeOncePerTouch()
        {
            var arrows = Ts(4);
            Play(g =>
            {
                var tile = Obj("GravityTile", Assets);
                tile.AddComponent<GravityTile>();
                var tm = Tiles(g[0], "GravityTiles", arrows[1], (-10, -6));
                tm.SetTile(new Vector3Int(0, 0, 0), arrows[2]);
                Add<GravityTilesScript>(tm.gameObject, ("GravityTilePrefab", tile), ("GravityTiles", arrows.Cast<TileBase>().ToList()));
            });
            Assert.Equal(new[] { "GravityBlockRight", "GravityBlockUp" }, Object.FindObjectsOfType<GravityTile>().Select(t => t.name).OrderBy(n => n));
            StandAt(-9.52f, -4.5f);
            Frames(0.05f);
            Assert.Equal(1, PM.gravityEdge);
            Assert.True(Vector3.right == PM.gravityVector);

            // Still touching: turning gravity back by hand is not undone by the arrow.
            PM.RotateGravityEdge(-1);
            Frames(2f);
            Assert.Equal(0, PM.gravityEdge);
            StandAt(-9.52f, -0.5f);
            Frames(0.1f);
            StandAt(-9.52f, -4.5f);
            Frames(0.05f);
            Assert.Equal(1, PM.gravityEdge);
        }

        [Fact]
        public void AGrillTakesACarriedBlockAndPutsItBack()
        {
            Play(g =>
            {
                var block = Obj("Block", g[0], typeof(Rigidbody), typeof(RoundedBoxMesh));
                block.tag = "Objects";
                block.transform.localPosition = new Vector3(-9.5f, -1.5f, 0f);
                Obj("ObjectSprite", block.transform, typeof(SpriteRenderer));
                block.AddComponent<ObjectScript>();
                var grill = Obj("Grill", Assets);
                grill.AddComponent<BoxCollider>().isTrigger = true;
                grill.AddComponent<GrillScript>();
                var tm = Tiles(g[0], "Grills", Wall, (-10, -8));
                tm.gameObject.AddComponent<AudioSource>();
                Add<GrillTileScript>(tm.gameObject, ("GrillPrefab", grill), ("GrillTile", Wall));
            });
            var os = Object.FindObjectOfType<ObjectScript>();
            var start = os.transform.position;
            Host.Press("<Keyboard>/d");
            Host.Press("<Keyboard>/leftShift");
            Frames(0.05f);
            Host.Release("<Keyboard>/d");
            Assert.True(Player.isGrabbing);
            Assert.Same(Player.transform, os.transform.parent);

            // Carried onto the grill (the walk is the engine's part).
            var grill = Object.FindObjectOfType<GrillScript>();
            grill.SendMessage("OnTriggerEnter", Player.GetComponent<Collider>());
            Assert.True(Player.isGrabbing);
            grill.SendMessage("OnTriggerEnter", os.GetComponent<Collider>());
            Assert.False(Player.isGrabbing || os.isInteractible);
            Assert.Same(Player.transform.parent, os.transform.parent);
            Assert.Equal(start, os.transform.position);
            Assert.True(grill.transform.parent.GetComponent<AudioSource>().isPlaying);
            Host.Release("<Keyboard>/leftShift");
            Frames(1.1f);
            Assert.True(os.isInteractible);
        }

        [Fact]
        public void GlowHintsMarkTheOpenStretchesOfTheFacesEdgesInTheFlatView()
        {
            Play(g =>
            {
                Walls(g[0], "Blocks", (-10, 0), (-10, 1), (-10, 2), (-10, 3));
                Coloured(g[0], "Red", false, (9, 0), (9, 1));
            });
            var creator = Under<BoundaryHintCreator>("Grid").Single(h => h.transform.parent.parent == PM.AllPlanes[0].plane.transform);
            BoundaryHint[] Hints() => creator.GetComponentsInChildren<BoundaryHint>();
            Assert.Equal(new[] { 6f, 10f, 20f, 20f, 20f }, Hints().Select(h => h.transform.localScale.x).OrderBy(x => x));
            Assert.Contains(Hints(), h => h.transform.localPosition == new Vector3(-10.5f, -5f, 0f));
            Assert.All(Hints(), h => Assert.True(h.transform.GetChild(0).GetComponent<SpriteRenderer>().enabled));

            Host.Press("<Keyboard>/leftCtrl");
            Frames();
            Assert.All(Hints(), h => Assert.False(h.transform.GetChild(0).GetComponent<SpriteRenderer>().enabled));
            Host.Release("<Keyboard>/leftCtrl");

            // The red blocks on the top edge count once they are on.
            SM.ToggleSwitchStates();
            Frames();
            Assert.Equal(new[] { 6f, 8f, 10f, 10f, 20f, 20f }, Hints().Select(h => h.transform.localScale.x).OrderBy(x => x));
        }

        [Fact]
        public void ACustomLevelRunsItsBlockSetupThroughTheSequencerInOrder()
        {
            var level = Level("Custom", g =>
            {
                Set(Walls(g[0], "Blocks", (0, 0)), "isCustomLevel", true);
                var late = Walls(g[0], "Ledges", (3, 3));
                Set(Set(late, "isCustomLevel", true), "functionOrder", 20);
            }).levelObject;
            level.transform.SetParent(Root.transform, false);
            Steam();
            Obj("Sequencer", typeof(FunctionSequencer));
            Activate();
            Frames();
            var runs = Host.Log.Where(l => l.StartsWith("Running Function")).ToList();
            Assert.Equal(new[] { "Running Function: AwakeFunction with order 10", "Running Function: AwakeFunction with order 20" }, runs);
            Assert.All(level.GetComponentsInChildren<BlockProperties>(), bp => Assert.Single(bp.GetComponentsInChildren<MeshCollider>()));
        }
    }
}
