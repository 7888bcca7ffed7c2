/*
 * Drives the hub built by HubScene through player, block and camera behaviour. Each test calls
 * BuildHub, optionally adding objects to plane 1-1 through its callback or to the planes
 * afterwards, then Load to reach the lobby, and then presses controls through Host and reads
 * velocities, animator parameters, gravity vectors, layers and camera values. Most tests end by
 * asserting that no log line begins with Exception or Error.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

namespace Game.Tests
{
    // In the hub: walk, jump, sit; edge rotation; grab; ice; the hub camera; gravity arrows.
    // Rigidbodies do not move here: movement is read as the velocity the code sets.
    public class HubTests : HubScene
    {
        [Fact]
        public void PlayerWalksJumpsAndSitsDownWhenIdle()
        {
            BuildHub();
            Load();
            Assert.Equal(new Vector3(0.225f, Floor, 0), Plm.transform.position); // hub 1's start

            Host.Press("<Keyboard>/d");
            Frames();
            // One frame with d held gives x velocity moveSpeed (to 5 places) and X_Input 1; one
            // frame after release the x velocity is 0.
            Assert.Equal(Plm.moveSpeed, Rb.velocity.x, 5);
            Assert.Equal(1f, Anim.GetFloat("X_Input"));
            Host.Release("<Keyboard>/d");
            Frames();
            Assert.Equal(0f, Rb.velocity.x);

            Host.Press("<Keyboard>/space");
            // Space held for 0.05 s sets the vertical velocity to jumpForce; either the Jump or
            // the Flip animator flag is accepted.
            Frames(0.05f);
            Host.Release("<Keyboard>/space");
            Assert.Equal(Plm.jumpForce, Rb.velocity.y, 5);
            Assert.True(Anim.GetBool("Jump") || Anim.GetBool("Flip"));

            // After 10.5 s without input Sit is on; the next move clears it and walks left at
            // -moveSpeed.
            Frames(10.5f);
            Assert.True(Anim.GetBool("Sit"));
            Host.Press("<Keyboard>/a");
            Frames();
            Assert.False(Anim.GetBool("Sit"));
            Assert.Equal(-Plm.moveSpeed, Rb.velocity.x, 5);

            // A position at the origin counts as unset: the player goes to the hub's spawn.
            Plm.transform.position = Vector3.zero;
            Frames();
            Assert.Equal(new Vector3(-1.3727f, -0.2715f, 0), Plm.transform.position);
            Assert.Empty(Errors());
        }

        /// <summary>
        /// Sends OnCollisionEnter to the player with a contact on the border instance that
        /// PlayerLevelMap keeps in the field named border + "BorderInstance", e.g.
        /// "rightBorderInstance" for "right".
        /// </summary>
        void Bump(string border) => Plm.gameObject.SendMessage("OnCollisionEnter", Host.Contact(Get<GameObject>(Plm, border + "BorderInstance").GetComponent<Collider>()));

        [Fact]
        public void InTwoDTheBorderHitOrTouchedBecomesTheFloor()
        {
            // The ledge's top, 0.4 + 0.051 = 0.451, meets Pilo's bottom at 0.475 - 0.025 = 0.45
            // once he is moved to y 0.475, so he stands on it just under the top border.
            BuildHub(0.475f, plane11: g => Box("Ledge", g.transform, new Vector3(0.475f, 0.4f, 0), new Vector3(0.3f, 0.102f, 1)));
            Load();
            Plm.transform.position = new Vector3(0.475f, 0.475f, 0); // jumped up under the top border
            // Switches to 2D, the mode these border rules are tested in.
            Tap("<Keyboard>/leftCtrl");
            Assert.False(Plm.viewMode3D);

            // Rising into the top border: gravity turns up.
            Host.Press("<Keyboard>/space");
            Frames(0.05f);
            Host.Release("<Keyboard>/space");
            // Gravity up turns the right vector to the left and the camera by 180 degrees, with
            // Physics.gravity at (0, 5, 0); TurquoisOn stays false until the next turn.
            Assert.Equal(Vector3.up, Plm.gravityVector);
            Assert.Equal(Vector3.left, Plm.rightVector);
            Assert.Equal(180f, Cam.currentRotationAngle);
            Assert.Equal(new Vector3(0, 5, 0), Physics.gravity);
            Assert.False(SM.TurquoisOn);

            // Walking at the right border turns gravity only once the player touches it.
            Host.Press("<Keyboard>/a");
            Frames(0.1f);
            Assert.Equal(Vector3.up, Plm.gravityVector);
            Bump("right");
            Frames();
            Host.Release("<Keyboard>/a");
            // After the bump gravity points right, the right vector up, the camera sits at 90
            // degrees and TurquoisOn is true.
            Assert.Equal(Vector3.right, Plm.gravityVector);
            Assert.Equal(Vector3.up, Plm.rightVector);
            Assert.Equal(90f, Cam.currentRotationAngle);
            Assert.True(SM.TurquoisOn);
            Assert.Empty(Errors());
        }

        /// <summary>
        /// Pilo starts at 0.225 and the block at 0.275: one cell to his right, exactly grabLength
        /// 0.05 away.
        /// </summary>
        [Fact]
        public void PlayerGrabsCarriesAndReleasesABlock()
        {
            ObjectScript block = null;
            BuildHub(plane11: g => block = Block(g.transform, 0.275f));
            Load();

            Host.Press("<Keyboard>/d");
            Host.Press("<Keyboard>/leftShift");
            Frames(0.05f);
            // Grabbing parents the block to Pilo, makes it kinematic and a trigger, gives Pilo a
            // second MeshCollider, moves him to the Objects layer and swaps in the block's
            // heldSprite.
            Assert.True(Plm.isGrabbing);
            Assert.Same(Plm.transform, block.transform.parent);
            Assert.True(block.GetComponent<Rigidbody>().isKinematic);
            Assert.True(block.GetComponent<Collider>().isTrigger);
            Assert.Equal(2, Plm.GetComponents<MeshCollider>().Length);
            Assert.Equal(LayerMask.NameToLayer("Objects"), Plm.gameObject.layer);
            Assert.Same(block.heldSprite, block.GetComponentInChildren<SpriteRenderer>().sprite);

            Host.Release("<Keyboard>/leftShift");
            Frames();
            Host.Release("<Keyboard>/d");
            // Release undoes each change, and the block goes back under plane 1-1, not to the
            // scene root.
            Assert.False(Plm.isGrabbing);
            Assert.Same(Grids[0].transform, block.transform.parent);
            Assert.False(block.GetComponent<Rigidbody>().isKinematic);
            Assert.False(block.GetComponent<Collider>().isTrigger);
            Assert.Single(Plm.GetComponents<MeshCollider>());
            Assert.Equal(LayerMask.NameToLayer("Player"), Plm.gameObject.layer);
            Assert.Empty(Errors());
        }

        /// <summary>
        /// With Pilo at 0.475 the block at 0.525 lies past the seam between plane 1-1 (x 0) and 1-2
        /// (x 1), so after Load it belongs to 1-2 on the OffPlaneObjects layer.
        /// </summary>
        [Fact]
        public void ABlockOnTheNextPlaneIsGrabbedIn3DOnly()
        {
            ObjectScript block = null;
            BuildHub(0.475f, plane11: g => block = Block(g.transform, 0.525f));
            Load();
            Assert.Same(Grids[1].transform, block.transform.parent);
            Assert.Equal(LayerMask.NameToLayer("OffPlaneObjects"), block.gameObject.layer);

            Tap("<Keyboard>/leftCtrl");
            Host.Press("<Keyboard>/d");
            Host.Press("<Keyboard>/leftShift");
            Frames(0.05f);
            // In 2D the same grab input fails; after 0.6 s and a switch back to 3D it succeeds.
            Assert.False(Plm.isGrabbing);
            Host.Release("<Keyboard>/leftShift");
            Frames(0.6f);
            Tap("<Keyboard>/leftCtrl");
            Host.Press("<Keyboard>/leftShift");
            Frames(0.05f);
            Assert.True(Plm.isGrabbing);
            Assert.Same(Plm.transform, block.transform.parent);
        }

        [Fact]
        public void IceSlideShrinksTheColliderAndHandsItsMomentumToABlock()
        {
            ObjectScript block = null;
            BuildHub(plane11: g =>
            {
                Box("Ice", g.transform, new Vector3(0.35f, -0.45f, 0.045f), new Vector3(0.5f, 0.1f, 0.03f), "Ice");
                block = Block(g.transform, 0.175f);
            });
            Load();
            var mesh = Plm.GetComponent<MeshCollider>();
            // Mesh collider width is 0.99 before any slide.
            Assert.Equal(0.99f, mesh.sharedMesh.bounds.size.x, 4);

            Host.Press("<Keyboard>/d");
            Frames(0.1f);
            Host.Release("<Keyboard>/d");
            Frames(0.1f);
            // Walking right 0.1 s and releasing on ice starts a slide at 2 × moveSpeed, narrows
            // the mesh to 0.4 and adds a Shadow clone under Pilo.
            Assert.True(Plm.IceSlide);
            Assert.True(Plm.sliding);
            Assert.Equal(new Vector3(2 * Plm.moveSpeed, 0, 0), Rb.velocity);
            Assert.Equal(0.4f, mesh.sharedMesh.bounds.size.x, 4);
            Assert.Contains(Plm.GetComponentsInChildren<Transform>(true), t => t.name == "Shadow(Clone)");

            // The slide reaches the border: it ends and the collider comes back.
            Bump("right");
            Frames(0.05f);
            Assert.False(Plm.sliding);
            Assert.Equal(0.99f, mesh.sharedMesh.bounds.size.x, 4);

            // Sliding left into the block next to the player: the block takes the slide.
            Tap("<Keyboard>/a");
            Frames(0.05f);
            Assert.False(Plm.sliding);
            // Pilo stops dead and the block moves left at 1 unit per second; his collider is back
            // to 0.99.
            Assert.Equal(Vector3.zero, Rb.velocity);
            Assert.True(block.sliding);
            Assert.Equal(Vector3.left, block.GetComponent<Rigidbody>().velocity);
            Assert.Equal(0.99f, mesh.sharedMesh.bounds.size.x, 4);
            Assert.Empty(Errors());
        }

        [Fact]
        public void AGravityArrowTurnsTheHubsGravityOnlyOnThePlayersPlaneAndAQuarterTurnDropsTheBlock()
        {
            var arrows = Enumerable.Range(0, 4).Select(_ => ScriptableObject.CreateInstance<Tile>()).ToList<TileBase>();
            ObjectScript block = null;
            BuildHub(plane11: g => block = Block(g.transform, 0.175f));
            var prefab = Prefab("GravityTile", typeof(GravityTile));
            // Each tuple is (grid, cell, arrow): plane 1-1 gets arrow tile 1 at cell (-6, -10),
            // plane 1-2 gets arrow tile 2 at (-10, -10); with 0.05 cells, column -10 on 1-2 starts
            // at world x 1 - 0.5 = 0.5, the seam.
            foreach (var (grid, cell, arrow) in new[] { (0, -6, 1), (1, -10, 2) })
            {
                // The Tilemap needs a Grid parent; its cell size matches the 0.05 unit used
                // everywhere else.
                Grids[grid].AddComponent<Grid>().cellSize = Vector3.one * 0.05f;
                var tm = Obj("GravityTiles", Grids[grid].transform, typeof(Tilemap)).GetComponent<Tilemap>();
                tm.SetTile(new Vector3Int(cell, -10, 0), arrows[arrow]);
                var gts = tm.gameObject.AddComponent<GravityTilesScript>();
                Set(Set(gts, "GravityTilePrefab", prefab), "GravityTiles", arrows);
            }
            Load();
            // Pressing a with shift grabs the block one cell to Pilo's left.
            Host.Press("<Keyboard>/a");
            Host.Press("<Keyboard>/leftShift");
            Frames(0.05f);
            Host.Release("<Keyboard>/a");
            Assert.True(Plm.isGrabbing);

            // At the seam, touching the next plane's arrow does nothing.
            Plm.transform.position = new Vector3(0.475f, Floor, 0);
            Frames(0.1f);
            Assert.Equal(Vector3.down, Plm.gravityVector);
            // The 1-2 tile does register as triggered, yet gravity stays down because 1-2 is not
            // Pilo's plane.
            Assert.True(Get<bool>(Grids[1].GetComponentInChildren<GravityTile>(), "IsAlreadyTriggered"));
            Plm.transform.position = new Vector3(-0.175f, Floor, 0);
            Frames(0.1f);
            // Back on 1-1 by its own arrow, gravity turns right; that quarter turn ends the grab
            // and leaves the block under plane 1-1.
            Assert.Equal(Vector3.right, Plm.gravityVector);
            Assert.False(Plm.isGrabbing);
            Assert.Same(Grids[0].transform, block.transform.parent);
            Assert.Empty(Errors());
        }

        [Fact]
        public void CameraSwitches3DAnd2DWithTheOtherPlanesTheirCollisionAndTheFollow()
        {
            BuildHub();
            // Planes 1-1 and 1-2 have glow hints along their open edges.
            var hint = Prefab("GlowHint", typeof(BoundaryHint));
            Obj("Glow", hint.transform, typeof(SpriteRenderer));
            foreach (var g in Grids.Take(2))
                Set(Obj("BoundaryHintCreator", g.transform, typeof(BoundaryHintCreator)).GetComponent<BoundaryHintCreator>(), "isLevelMap", true).GlowHintPrefab = hint;
            Load();
            // Distinct enabled states of every hint sprite on one plane: { false } means all off,
            // { true } all on.
            bool[] Hints(int grid) => Grids[grid].GetComponentsInChildren<BoundaryHint>().Select(h => h.GetComponentInChildren<SpriteRenderer>().enabled).Distinct().ToArray();
            Assert.Equal(new[] { false }, Hints(0));
            // The edge glows around the player's run of planes pulse.
            var glow = Plm.ActiveHubBoundaryGlows[0].GetComponentInChildren<SpriteRenderer>();
            // Alpha follows 0.5 + 0.5 × sin(Time.time), staying between 0 and 1.
            Assert.Equal(0.5f + 0.5f * Mathf.Sin(Time.time), glow.color.a, 3);
            int player = LayerMask.NameToLayer("Player"), offPlane = LayerMask.NameToLayer("OffPlaneObjects");
            Assert.False(Physics.GetIgnoreLayerCollision(player, offPlane));
            // In 3D the camera's x is 0.2 of Pilo's: 0.2 × 0.225 = 0.045.
            Assert.Equal(0.2f * 0.225f, Cam.transform.localPosition.x, 4);
            // Turned to a quarter while a turn to 180 degrees still blends, the camera ends at that quarter.
            Cam.LoadRotation(2);
            Frames(0.05f);
            Cam.RotateToTarget(0);
            Frames(0.3f);
            Assert.Equal(0f, Cam.transform.eulerAngles.z, 3);

            Tap("<Keyboard>/leftCtrl");
            Assert.False(Plm.viewMode3D);
            // In 2D, collisions between the Player and OffPlaneObjects layers are ignored.
            Assert.True(Physics.GetIgnoreLayerCollision(player, offPlane));
            // In 2D the hints show on the player's plane only.
            Assert.Equal(new[] { true }, Hints(0));
            Assert.Equal(new[] { false }, Hints(1));
            Tap("<Keyboard>/leftCtrl");
            Assert.False(Cam.viewMode3D);
            // After 0.8 s the other planes are dissolved (_DissolveAlpha -0.1), 1-2 sits on
            // OtherPlanesBG while its BoundaryHintCreator child stays on layer 0, and the camera's
            // x has returned to 0.
            Frames(0.8f);
            Assert.Equal(-0.1f, OtherPlanesMat.GetFloat("_DissolveAlpha"), 4);
            Assert.Equal(LayerMask.NameToLayer("OtherPlanesBG"), Grids[1].layer);
            Assert.Equal(0, Grids[1].transform.Find("BoundaryHintCreator").gameObject.layer);
            Assert.Equal(0, Grids[0].layer);
            Assert.Equal(0f, Cam.transform.localPosition.x, 4);

            Tap("<Keyboard>/leftCtrl");
            Assert.True(Plm.viewMode3D);
            Assert.False(Physics.GetIgnoreLayerCollision(player, offPlane));
            // Back in 3D the dissolve reads 1.1 and 1-2 returns to layer 0.
            Frames(0.8f);
            Assert.Equal(1.1f, OtherPlanesMat.GetFloat("_DissolveAlpha"), 4);
            Assert.Equal(0, Grids[1].layer);
            Assert.Empty(Errors());
        }

        [Fact]
        public void ScrollZoomsWithinLimitsMiddleDragPansAndAMiddleClickResetsTheZoom()
        {
            BuildHub();
            Load();
            var lens = Cam.GetComponent<Camera>();
            // Starting size 0.7; one scroll of -120 raises it to 0.78, and five scrolls of 600
            // stop at 0.6.
            Assert.Equal(0.7f, lens.orthographicSize, 4);
            Host.Set("<Mouse>/scroll", new Vector2(0, -120));
            Frames(0.05f);
            Assert.Equal(0.78f, lens.orthographicSize, 4);
            for (int i = 0; i < 5; i++) { Host.Set("<Mouse>/scroll", new Vector2(0, 600)); Frames(); }
            Assert.Equal(0.6f, lens.orthographicSize, 4);

            Host.Press("<Mouse>/middleButton");
            Frames();
            Host.Set("<Mouse>/delta", new Vector2(300, 0));
            Frames();
            // A 300-pixel drag with the middle button held moves the camera 0.1 past its follow
            // position of 0.045.
            Assert.Equal(0.045f + 0.1f, Cam.transform.localPosition.x, 4);
            Host.Release("<Mouse>/middleButton");
            Frames(0.3f);
            // After release and 0.3 s, the zoom is back at 0.7 and x at the follow position.
            Assert.Equal(0.7f, lens.orthographicSize, 4);
            Assert.Equal(0.045f, Cam.transform.localPosition.x, 4);
        }
    }
}
