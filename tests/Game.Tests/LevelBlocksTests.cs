/*
 * Plays the level-block components in small scenes and checks the colliders, tiles, layers and
 * manager flags they leave behind. Each test builds a scene in one of two ways: with Start and a
 * callback that receives the grids, or by hand followed by Activate and Frames. Input and time
 * then move it forward through StandAt, Host.Press or Release, SendMessage and Frames. xUnit
 * creates a new class instance for each test, so the sw and blocks tile arrays are new each time.
 * Assert.Same can then tell exactly which of those tiles a component placed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

namespace Game.Tests
{
    // Walls and edge boxes from tilemaps, switches, gravity arrows, the grill, portals, glow hints and
    // the custom-level setup order.
    public class LevelBlocksTests : LevelScene
    {
        /// <summary>
        /// Each call creates n separate Tile assets, so every tile in a test can be told apart by
        /// reference.
        /// </summary>
        static Tile[] Ts(int n) => Enumerable.Range(0, n).Select(_ => ScriptableObject.CreateInstance<Tile>()).ToArray();
        /// <summary>
        /// Gathers T from every active descendant whose name matches exactly, c itself included. A
        /// matching object without a T adds a null entry rather than being skipped.
        /// </summary>
        static T[] Under<T>(Component c, string name) => c.GetComponentsInChildren<Transform>().Where(t => t.name == name).Select(t => t.GetComponent<T>()).ToArray();
        /// <summary>
        /// All over an empty set is true, so a block that has no MeshCollider at all counts as
        /// solid.
        /// </summary>
        static bool Solid(Component block) => block.GetComponentsInChildren<MeshCollider>().All(c => c.enabled);
        /// <summary>
        /// In Switches, sw is wired as green, red, held green and held red triggers, in that order.
        /// In Coloured, blocks is wired as greenOn, greenOff, redOn and redOff.
        /// </summary>
        Tile[] sw = Ts(4), blocks = Ts(4);

        [Fact]
        public void TheFacesTilesBecomeWallsEdgeBoxesAndGlowingCopies()
        {
            Start(g => Walls(g[0], "Blocks", (-10, -3), (-10, -4), (0, 5), (9, 9)));
            var bp = Object.FindObjectOfType<BlockProperties>();
            var walls = Under<MeshCollider>(bp, "MeshColliderObject");
            // Four tiles give three wall colliders, and the ray one unit to the right of the
            // player must hit one of them on the Floor layer.
            Assert.Equal(3, walls.Length);
            Assert.True(Physics.Raycast(Player.transform.position, Vector3.right, out var hit, 1f, LayerMask.GetMask("Floor")));
            Assert.Contains(hit.collider, walls);
            // The last argument is decimal precision, so the distance must round to 0.075 at three
            // places.
            Assert.Equal(0.075f, hit.distance, 3);

            // Cells just outside the face: the two bottom-row tiles share one box, the corner tile has two.
            var edges = Under<BoxCollider>(bp, "BoxColliderEdgeObject");
            // The size checked below, 0.97 × 1.97 × 0.5, is the box shared by the vertical pair at
            // (-10,-3) and (-10,-4).
            Assert.Equal(3, edges.Length);
            Assert.All(edges, e => Assert.Equal(L("EdgeBlockExtension"), e.gameObject.layer));
            Assert.Contains(edges, e => e.size == new Vector3(0.97f, 1.97f, 0.5f));
            Assert.Single(Under<BoundaryHintCreator>(bp.transform.parent, "BoundaryHintCreator(Clone)"));

            // The six copies are ordered from nearest to deepest. Index 5 is the faintest, at
            // alpha 0.03, and it still carries the (0,5) tile.
            Assert.Equal(6, bp.SpawnedBoxEffectsTransform.Count);
            var deepest = bp.SpawnedBoxEffectsTransform[5].Find("Blocks").GetComponent<Tilemap>();
            Assert.Equal(0.03f, deepest.color.a, 3);
            Assert.NotNull(deepest.GetTile(new Vector3Int(0, 5, 0)));
            // In the 3D view the copies fold flat into the face.
            Host.Press("<Keyboard>/leftCtrl");
            // After 0.6 s the first copy has folded to the face's origin and the deepest one has
            // faded out completely.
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
            C<Tilemap>("Blocks", effects.transform);
            // Both the hub block (Blocks) and the start-map block (StartBlocks) are given three
            // tiles, and each is expected to end with two Floor mesh colliders. The hub gets the
            // Effects template through its BoxEffects field to make its copies.
            var hub = Add<BlockPropertiesLevels>(Tiles(grid, "Blocks", Wall, (0, 0), (1, 0), (5, 5)).gameObject, ("BoxEffects", effects));
            var start = Tiles(grid, "StartBlocks", Wall, (9, 0), (9, 1), (-3, -3)).gameObject.AddComponent<BlockPropertiesStart>();
            Activate();
            Frames();
            Assert.All(new Component[] { hub, start }, b => Assert.Equal(2, b.GetComponentsInChildren<MeshCollider>().Count(c => c.gameObject.layer == L("Floor"))));
            // The hub tints its renderer's material through the _BaseColor property.
            Assert.Equal(new Color(0.7f, 0.7f, 1f), hub.GetComponent<TilemapRenderer>().material.GetColor("_BaseColor"));
            Assert.Equal(new Vector3(0f, 0f, 2f), hub.SpawnedBoxEffectsTransform[0].localPosition);
            // Back from the 3D view, the copies end where Start put them.
            hub.InterpolateEffects(false, 1f);
            Near(new Vector3(0f, 0f, 2f), hub.SpawnedBoxEffectsTransform[0].localPosition);
            Near(Vector3.one * 0.96f, hub.SpawnedBoxEffectsTransform[0].localScale);

            // The start-map block makes no edge boxes by itself; they appear only when asked for.
            Assert.Empty(start.GetComponentsInChildren<BoxCollider>());
            start.RecreateEdgeBlockExtensionColliders();
            // A second call must replace the boxes rather than add to them, so a single box
            // remains. It has the same 0.97 × 1.97 × 0.5 size as the pair in the first test, here
            // for the pair at (9,0) and (9,1).
            start.RecreateEdgeBlockExtensionColliders();
            Assert.Equal(new Vector3(0.97f, 1.97f, 0.5f), start.GetComponentsInChildren<BoxCollider>().Single().size);
            start.DestroyEdgeBlockExtensionColliders();
            // A frame runs before the check, so any removal Unity defers to the end of a frame has
            // taken place.
            Frames();
            Assert.Empty(start.GetComponentsInChildren<BoxCollider>());
        }

        [Fact]
        public void OneWayPlatformsLetThePlayerUpThroughAndHoldHimOnTop()
        {
            // The player is built by hand with the parts the one-way code touches. Its
            // PlayerStartMap script is disabled, so Unity does not run its Update.
            var player = Obj("PlayerStartMap", typeof(Rigidbody), typeof(BoxCollider), typeof(AudioSource));
            Obj("Sprite", player.transform, typeof(Animator), typeof(SpriteRenderer));
            player.AddComponent<PlayerStartMap>().enabled = false;
            // The three tiles in row 2 form one platform, and (5,-4) stands alone as a second one.
            var tm = Tiles(Obj("Grid", typeof(Grid)).transform, "OneWay", Wall, (0, 2), (1, 2), (2, 2), (5, -4));
            tm.gameObject.AddComponent<BlockPropertiesStartOneWay>();
            Activate();
            Frames();
            var ways = tm.GetComponentsInChildren<OneWayBehavior>();
            // With unit cells at the grid origin, a y of 2.5 is the centre of row 2.
            var row2 = ways.Single(w => w.transform.localPosition.y == 2.5f);
            // The three-tile platform blocks up and right, while the single tile blocks only up.
            Assert.Equal(new[] { Vector3.up, Vector3.right }, row2.blockedDirections);
            Assert.Equal(new[] { Vector3.up }, ways.Single(w => w != row2).blockedDirections);
            var boxes = row2.GetComponents<BoxCollider>();
            // The first box is the trigger, covering the three cells at 3 × 1 × 0.5. The second is
            // the solid box whose collision with the body is switched on and off.
            Assert.True(boxes[0].isTrigger && boxes[0].size == new Vector3(3f, 1f, 0.5f));
            var body = player.GetComponent<BoxCollider>();
            bool Passes() => Physics.GetIgnoreCollision(boxes[1], body);
            Assert.True(Passes());

            // Coming down onto it the solid box holds; leaving clears it; coming up from below passes.
            player.transform.position = new Vector3(2f, 3.2f, 0f);
            // The platform's top is at y = 3. At 3.2 the player is above it, so entering the
            // trigger makes the solid box collide. SendMessage calls the trigger handlers
            // directly, without a physics step.
            row2.SendMessage("OnTriggerEnter", body);
            Assert.False(Passes());
            row2.SendMessage("OnTriggerExit", body);
            Assert.True(Passes());
            // At 1.8 the player is below the platform, so entering the trigger leaves the
            // collision ignored and he can rise through.
            player.transform.position = new Vector3(2f, 1.8f, 0f);
            row2.SendMessage("OnTriggerEnter", body);
            Assert.True(Passes());
        }

        /// <summary>
        /// Builds a Switches tilemap whose SwitchToggleTiles has GreenOn set and all four sw tiles
        /// wired in. It gets two trigger prefabs that differ only in SwitchToggleHeld.isHeldSwitch:
        /// one for plain switches and one for held switches.
        /// </summary>
        SwitchToggleTiles Switches(Transform grid, TileBase tile, params (int, int)[] cells)
        {
            GameObject Trigger(bool held) { var t = Obj("Switch", Assets, typeof(AudioSource)); Add<SwitchToggleHeld>(t, ("isHeldSwitch", held)); return t; }
            return Add<SwitchToggleTiles>(Tiles(grid, "Switches", tile, cells).gameObject, ("GreenOn", true), ("SwitchTrigger", Trigger(false)), ("SwitchTriggerHeld", Trigger(true)),
                ("triggerGreen", sw[0]), ("triggerRed", sw[1]), ("heldTriggerGreen", sw[2]), ("heldTriggerRed", sw[3]));
        }
        /// <summary>
        /// Makes a walled tilemap with a SwitchState whose green flag and starting state are equal,
        /// so a green block starts on and a red block starts off.
        /// </summary>
        void Coloured(Transform grid, string name, bool green, params (int, int)[] cells) => Add<SwitchState>(Walls(grid, name, cells).gameObject,
            ("green", green), ("state", green), ("greenOn", blocks[0]), ("greenOff", blocks[1]), ("redOn", blocks[2]), ("redOff", blocks[3]));

        [Fact]
        public void SteppingOnASwitchFlipsTheRedAndGreenBlocks()
        {
            Start(g =>
            {
                // A plain green switch goes at (-10,-6) and a held green switch at (-10,4). Red
                // blocks start off: not solid and showing blocks[3], their off tile.
                Switches(g[0], sw[0], (-10, -6));
                Switches(g[0], sw[2], (-10, 4));
                Coloured(g[0], "Red", false, (-5, 2), (-5, 3));
                Coloured(g[0], "Green", true, (-3, 2), (9, 2));
            });
            var red = Object.FindObjectsOfType<SwitchState>().Single(s => !s.green);
            var green = Object.FindObjectsOfType<SwitchState>().Single(s => s.green);
            TileBase RedTile() => red.GetComponent<Tilemap>().GetTile(new Vector3Int(-5, 2, 0));
            int GreenEdges() => Under<BoxCollider>(green, "BoxColliderEdgeObject").Length;
            Assert.True(!Solid(red) && Solid(green));
            Assert.Same(blocks[3], RedTile());

            // Standing on the plain switch turns red on. Red becomes solid and shows redOn
            // (blocks[2]), green loses its colliders and edge boxes, and the switch tile turns
            // into the red trigger.
            StandAt(-9.52f, -4.5f);
            Frames(0.1f);
            Assert.True(SM.RedBlocksOn && Solid(red) && !Solid(green));
            Assert.Same(blocks[2], RedTile());
            Assert.Contains(sw[1], Object.FindObjectsOfType<Tilemap>().Select(t => t.GetTile(new Vector3Int(-10, -6, 0))));
            Assert.Equal(0, GreenEdges());

            // Standing on it does nothing more; stepping off and on again flips back.
            Frames(0.5f);
            Assert.True(SM.RedBlocksOn);
            StandAt(-9.52f, -0.5f);
            Frames(0.3f);
            StandAt(-9.52f, -4.5f);
            Frames(0.1f);
            Assert.False(SM.RedBlocksOn);
            Assert.Equal(1, GreenEdges());

            // A held switch is on only while someone stands on it.
            StandAt(-9.52f, 3.5f);
            Frames(0.1f);
            Assert.True(SM.RedBlocksOn);
            StandAt(-9.52f, -0.5f);
            Frames(0.1f);
            Assert.False(SM.RedBlocksOn);
        }

        [Fact]
        public void OnALightLevelSwitchTilesShowAndKeepTheirBlackVersions()
        {
            var black = Ts(4);
            // A plain and a held switch, both green.
            var level = Level("LevelA", g =>
            {
                // Both switch kinds share one tilemap, and the four black tiles are put into the
                // component's black fields.
                var st = Switches(g[0], sw[0], (-10, -6));
                st.GetComponent<Tilemap>().SetTile(new Vector3Int(-10, 4, 0), sw[2]);
                (st.triggerGreenBlack, st.triggerRedBlack, st.heldTriggerGreenBlack, st.heldTriggerRedBlack) = (black[0], black[1], black[2], black[3]);
            });
            // With blackVer set on the level's PlaneManager, the switch tiles are expected to show
            // their black versions from the first frames.
            level.levelObject.GetComponent<PlaneManager>().blackVer = true;
            BuildGame(level, Level("LevelB"));
            Activate();
            Frames(0.1f);
            // Reads the plain switch at y = -6 and the held switch at y = 4, in that order.
            TileBase[] Shown() => new[] { -6, 4 }.Select(y => Object.FindObjectOfType<SwitchToggleTiles>().GetComponent<Tilemap>().GetTile(new Vector3Int(-10, y, 0))).ToArray();
            Assert.Equal(new[] { black[0], black[2] }, Shown());
            StandAt(-9.52f, -4.5f);
            Frames(0.1f);
            // Stepping only on the plain switch swaps both cells to their red black tiles, so the
            // held switch's display follows the shared state too.
            Assert.Equal(new[] { black[1], black[3] }, Shown());
            StandAt(-9.52f, -0.5f);
            Frames(0.3f);
            StandAt(-9.52f, -4.5f);
            Frames(0.1f);
            Assert.Equal(new[] { black[0], black[2] }, Shown());
        }

        [Fact]
        public void AGravityTurnFlipsTurquoiseAndMagentaBlocksAndAStraySwitchTileGetsNoTrigger()
        {
            var g4 = Ts(4);
            Start(grid =>
            {
                // A red trigger tile, placed while GreenOn is set, is reported in the log and gets
                // no SwitchToggleHeld trigger object.
                Switches(grid[0], sw[1], (-10, 7));
                foreach (var (name, turquoise) in new[] { ("Turquoise", true), ("Magenta", false) })
                    Add<GravitySwitchState>(Walls(grid[0], name, (turquoise ? 2 : 4, 2)).gameObject, ("turquoise", turquoise),
                        ("turquoiseOn", g4[0]), ("turquoiseOff", g4[1]), ("magentaOn", g4[2]), ("magentaOff", g4[3]));
            });
            Assert.Contains("Error: Button Tile Not Recognised, is this tile meant to be a button?", Host.Log);
            Assert.Null(Object.FindObjectOfType<SwitchToggleHeld>());
            Frames(1f);
            var turquoise = Object.FindObjectsOfType<GravitySwitchState>().Single(s => s.turquoise);
            var magenta = Object.FindObjectsOfType<GravitySwitchState>().Single(s => !s.turquoise);
            Assert.True(Solid(turquoise) && !Solid(magenta));
            Assert.Same(g4[3], magenta.GetComponent<Tilemap>().GetTile(new Vector3Int(4, 2, 0)));

            // One gravity turn clears the level's turquoise flag and swaps which set is solid.
            // Turquoise then shows its off tile, g4[1].
            PM.RotateGravityEdge(1);
            Assert.False(SM.TurquoiseOnInLevel);
            Assert.True(!Solid(turquoise) && Solid(magenta));
            Assert.Same(g4[1], turquoise.GetComponent<Tilemap>().GetTile(new Vector3Int(2, 2, 0)));
        }

        [Fact]
        public void AGravityArrowTurnsGravityToItsEdgeOncePerTouch()
        {
            var arrows = Ts(4);
            Start(g =>
            {
                // The two arrow tiles, at (-10,-6) and the origin, are expected to spawn objects
                // named GravityBlockRight and GravityBlockUp; they are sorted by name before
                // comparing.
                var tm = Tiles(g[0], "GravityTiles", arrows[1], (-10, -6));
                tm.SetTile(Vector3Int.zero, arrows[2]);
                Add<GravityTilesScript>(tm.gameObject, ("GravityTilePrefab", Obj("GravityTile", Assets, typeof(GravityTile))), ("GravityTiles", arrows.Cast<TileBase>().ToList()));
                Carried(g[0]);
            });
            Assert.Equal(new[] { "GravityBlockRight", "GravityBlockUp" }, Object.FindObjectsOfType<GravityTile>().Select(t => t.name).OrderBy(n => n));
            Grab();
            // Carrying a block: a half turn keeps it, a quarter turn drops it.
            StandAt(1.48f, 0.5f);
            Frames(0.05f);
            Assert.Equal(2, PM.gravityEdge);
            Assert.True(Player.isGrabbing);
            StandAt(-9.52f, -4.5f);
            Frames(0.05f);
            Assert.False(Player.isGrabbing);
            Assert.Equal(1, PM.gravityEdge);
            Host.Release("<Keyboard>/leftShift");
            Near(Vector3.right, PM.gravityVector);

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

        /// <summary>
        /// Puts a grabbable block, tagged Objects and carrying an ObjectSprite child, at local
        /// (-9.5,-1.5) on the grid.
        /// </summary>
        void Carried(Transform grid)
        {
            var block = Obj("Block", grid, typeof(Rigidbody), typeof(RoundedBoxMesh));
            block.tag = "Objects";
            block.transform.localPosition = new Vector3(-9.5f, -1.5f, 0f);
            C<SpriteRenderer>("ObjectSprite", block.transform);
            block.AddComponent<ObjectScript>();
        }
        /// <summary>
        /// Presses d and left Shift, then releases only d. Shift stays down because later steps
        /// rely on it still being held, and the test releases it itself.
        /// </summary>
        void Grab()
        {
            Host.Press("<Keyboard>/d");
            Host.Press("<Keyboard>/leftShift");
            Frames(0.05f);
            Host.Release("<Keyboard>/d");
            Assert.True(Player.isGrabbing);
        }

        [Fact]
        public void AGrillTakesACarriedBlockAndPutsItBack()
        {
            Start(g =>
            {
                Carried(g[0]);
                var grill = Obj("Grill", Assets, typeof(GrillScript));
                grill.AddComponent<BoxCollider>().isTrigger = true;
                // The Grills tilemap gets the AudioSource that the grill is expected to play from,
                // through the grill's parent.
                var tm = Tiles(g[0], "Grills", Wall, (-10, -8));
                tm.gameObject.AddComponent<AudioSource>();
                Add<GrillTileScript>(tm.gameObject, ("GrillPrefab", grill));
            });
            var os = Object.FindObjectOfType<ObjectScript>();
            var start = os.transform.position;
            Grab();
            Assert.Same(Player.transform, os.transform.parent);

            // Carried onto the grill (the walk is the engine's part); the player alone is ignored.
            var grill = Object.FindObjectOfType<GrillScript>();
            // The player's own collider does nothing; only the carried block's collider sets off
            // the grill.
            grill.SendMessage("OnTriggerEnter", Player.GetComponent<Collider>());
            Assert.True(Player.isGrabbing);
            grill.SendMessage("OnTriggerEnter", os.GetComponent<Collider>());
            // The grill takes the block from the player, makes it non-interactible, puts it beside
            // the player under the same parent and returns it to its start position.
            Assert.False(Player.isGrabbing || os.isInteractible);
            Assert.Same(Player.transform.parent, os.transform.parent);
            Assert.Equal(start, os.transform.position);
            Assert.True(grill.transform.parent.GetComponent<AudioSource>().isPlaying);
            Host.Release("<Keyboard>/leftShift");
            // After the grab key is released and 1.1 s have passed, the block can be picked up
            // again.
            Frames(1.1f);
            Assert.True(os.isInteractible);
        }

        [Fact]
        public void APortalShrinksThePlayerAndGrowsHimAtItsTwinOnAnotherFace()
        {
            var portal = Obj("Portal", Assets, typeof(BoxCollider), typeof(PortalObjectScript));
            portal.GetComponent<PortalObjectScript>().changeSpeed = 1f;
            Start(g =>
            {
                // One portal tile at (-10,-7) is placed on each of the first two grids, so the
                // pair links across two faces.
                foreach (var grid in g.Take(2))
                    Add<Portals>(Tiles(grid, "Portals", sw[0], (-10, -7)).gameObject, ("PortalPrefab", portal), ("PortalTileBases", new List<TileBase> { sw[0] }));
            });
            // Sorting by the great-grandparent's name puts the first face's portal first.
            var ends = Object.FindObjectsOfType<PortalObjectScript>().OrderBy(p => p.transform.parent.parent.parent.name).ToArray();
            Frames();
            Assert.Same(ends[1], ends[0].Connected);
            ends[0].SendMessage("OnTriggerEnter", Player.GetComponent<Collider>());
            // Entering one end disables its twin for a while, so arriving there does not send the
            // player straight back.
            Assert.True(ends[1].isTempDisabled);
            Frames(0.3f);
            // At changeSpeed 1, after 0.3 s the player has shrunk to between 0.6 and 0.8 of full
            // size and his rigidbody is kinematic.
            Assert.InRange(Player.transform.localScale.x, 0.6f, 0.8f);
            Assert.True(Player.rb.isKinematic);

            // At half size he is moved to the twin's face, then grows back there with gravity and the flat view restored.
            Frames(1.7f);
            // After 2 s in all, he is on the second plane at the twin's position, full size and
            // dynamic again, the gnomonic view is off and physics gravity is the gravity vector
            // times 5.
            Assert.Same(PM.AllPlanes[1].plane, PM.currentPlane.plane);
            Near(ends[1].transform.position, Player.transform.position);
            Assert.Equal(Vector3.one, Player.transform.localScale);
            Assert.False(Player.rb.isKinematic || Cam.gnomonic);
            Assert.Equal(PM.gravityVector * 5f, Physics.gravity);
            ends[1].SendMessage("OnTriggerExit", Player.GetComponent<Collider>());
            // Leaving the twin's trigger re-enables it within 0.6 s.
            Frames(0.6f);
            Assert.False(ends[1].isTempDisabled);
        }

        [Fact]
        public void GlowHintsMarkTheOpenStretchesOfTheFacesEdgesInTheFlatView()
        {
            Start(g =>
            {
                Walls(g[0], "Blocks", (-10, 0), (-10, 1), (-10, 2), (-10, 3));
                Coloured(g[0], "Red", false, (9, 0), (9, 1));
            });
            var creator = PM.AllPlanes[0].plane.GetComponentInChildren<BoundaryHintCreator>();
            BoundaryHint[] Hints() => creator.GetComponentsInChildren<BoundaryHint>();
            // The five widths fit a 20-cell edge: the left edge splits into 6 and 10 around the
            // four wall cells, since 6 + 4 + 10 = 20, and the other edges stay whole at 20.
            Assert.Equal(new[] { 6f, 10f, 20f, 20f, 20f }, Hints().Select(h => h.transform.localScale.x).OrderBy(x => x));
            bool Shown() => Hints().All(h => h.transform.GetChild(0).GetComponent<SpriteRenderer>().enabled);
            Assert.True(Shown());
            // Holding left Ctrl, used here for the 3D view, hides every hint sprite.
            Hold("<Keyboard>/leftCtrl");
            Assert.False(Shown());

            // The red blocks on the top edge count once they are on.
            SM.ToggleSwitchStates();
            Frames();
            // Once red is on, its two cells at column 9 split another 20 into 8 and 10, since 8 +
            // 2 + 10 = 20, giving six hints.
            Assert.Equal(new[] { 6f, 8f, 10f, 10f, 20f, 20f }, Hints().Select(h => h.transform.localScale.x).OrderBy(x => x));
        }

        [Fact]
        public void ACustomLevelRunsItsBlockSetupThroughTheSequencerInOrder()
        {
            var (ice, door) = (sw[0], sw[1]);
            Tilemap doors = null;
            var level = Level("Custom", g =>
            {
                // Set returns its target, so calls can be chained. Blocks keeps its default order,
                // which the log expects to be 10, while Ledges is set to 20.
                Set(Walls(g[0], "Blocks", (0, 0)), "isCustomLevel", true);
                Set(Set(Walls(g[0], "Ledges", (3, 3)), "isCustomLevel", true), "functionOrder", 20);
                var bg = Tiles(g[0], "Background", ice, (1, 1), (2, 1), (2, 2));
                // The Wall tile at (5,5) is not the ice tile, so only the three ice cells get
                // slide triggers.
                bg.SetTile(new Vector3Int(5, 5, 0), Wall);
                Add<BackgroundTiles>(bg.gameObject, ("isCustomLevel", true), ("functionOrder", 15), ("iceTileBase", ice),
                    ("iceSlideTriggerPrefab", Obj("IceSlideTrigger", Assets, typeof(BoxCollider), typeof(IceSlideTrigger))));
                // The player starts at the entrance; of several, the last one scanned.
                doors = Tiles(g[0], "EntranceIndicators", door, (-4, 2), (6, -3));
                Add<EntranceIndicatorTiles>(doors.gameObject, ("isCustomLevel", true), ("pilo", g[0].Find("Player").gameObject),
                    ("EntranceIndicatorObjects", new List<GameObject> { Obj("Indicator", Assets) }), ("EntranceIndicatorTBs", new List<TileBase> { door }));
            }).levelObject;
            Root(level);
            Steam();
            Obj("Sequencer", typeof(FunctionSequencer));
            Activate();
            Frames();
            // The sequencer must run the AwakeFunction of order 10, then 15, then 20, whatever
            // order the components were added in.
            Assert.Equal(new[] { 10, 15, 20 }.Select(o => "Running Function: AwakeFunction with order " + o), Host.Log.Where(l => l.StartsWith("Running Function")));
            var triggers = level.GetComponentsInChildren<IceSlideTrigger>().Select(t => t.transform).ToArray();
            Assert.Equal(3, triggers.Length);
            // The trigger for ice cell (2,2) sits 0.05 in front of the cell centre along the
            // tilemap's forward axis and is scaled to 0.05.
            Near(doors.GetCellCenterWorld(new Vector3Int(2, 2, 0)) + doors.transform.forward * 0.05f, triggers[2].position);
            Assert.Equal(Vector3.one * 0.05f, triggers[2].lossyScale);
            // Of the two entrances, the player ends up at (6,-3), and each entrance gets one
            // indicator child.
            Near(doors.GetCellCenterWorld(new Vector3Int(6, -3, 0)), Player.transform.position);
            Assert.Equal(2, doors.transform.childCount);
            // Each block component ends with exactly one mesh collider, so running setup through
            // the sequencer does not build walls twice.
            Assert.All(level.GetComponentsInChildren<BlockProperties>(), bp => Assert.Single(bp.GetComponentsInChildren<MeshCollider>()));
        }
    }
}
