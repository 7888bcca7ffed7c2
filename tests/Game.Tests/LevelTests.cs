/*
 * Exercises a level built by LevelScene.Start: loading, restarting and moving on between the two
 * prehub levels, saving and resuming, walking, jumping and gravity turns, crossing an edge in the
 * gnomonic view, the camera's blend and look, the goal arrow, debug rewind and ice sliding.
 * Contacts are fed in by hand: Touch sends OnCollisionEnter with a contact Host builds for a
 * wall's collider, and StandAt moves the player within face 0's grid. Time only passes inside
 * Frames and Hold, so each wait covers the step it checks, mostly 0.6 s for level swaps and camera
 * blends.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // In a level: load, restart, next, remove, resume; walk, jump, gravity turns; edge crossing;
    // the level camera; rewind; ice slide.
    public class LevelTests : LevelScene
    {
        string Title => Get<TMP_Text>(Canvas, "tmp_levelName").text;
        /// <summary>
        /// Sends the player an OnCollisionEnter for the given wall's collider, so gravity turns can
        /// be checked without the physics flight.
        /// </summary>
        void Touch(GameObject wall) => Player.SendMessage("OnCollisionEnter", Host.Contact(wall.GetComponent<Collider>()));

        [Fact]
        public void GameOpensThePrehubLevelThenRestartsMovesOnAndRemovesIt()
        {
            Start();
            var first = PM;
            Assert.True(Loader.levelLoaded && GM.inLevel && !GM.inHub);
            Assert.Equal("LevelA(Clone)", first.name);
            // A prehub level has no tag before its name, so the title keeps the separating space;
            // a hub level reads like "1-1A LevelA".
            Assert.Equal(" LevelA", Title);
            Assert.Same(Player, GM.Player);

            // The flag is cleared by hand, so the later check shows that the restart set it again.
            Loader.levelLoaded = false;
            Loader.RestartLevelDelay(0.5f);
            Frames(0.6f);
            Assert.True(first == null && PM.name == "LevelA(Clone)");
            Assert.True(Loader.levelLoaded && LM.GetComponent<AudioSource>().isPlaying);

            // The first move succeeds from LevelA to LevelB; at LevelB, the last prehub level, the
            // next call fails and the current level stays LevelB.
            Assert.True(GM.TrySetNextPrehubLevel(true));
            Loader.NextLevelDelay(0.5f);
            Frames(0.6f);
            Assert.Equal(new[] { "LevelB(Clone)" }, Object.FindObjectsOfType<PlaneManager>().Select(p => p.name));
            Assert.Equal(" LevelB", Title);
            Assert.False(GM.TrySetNextPrehubLevel(true));
            Assert.Equal("LevelB", GM.currentLevelSO.name);

            // Removing the level leaves no PlaneManager and no skybox behind.
            Loader.RemoveLevel();
            Frames();
            Assert.Null(PM);
            Assert.Empty(Object.FindObjectsOfType<SkyboxScript>());
        }

        [Fact]
        public void ResumingFromTheSaveRestoresPlaceGravityAndViewAndKeepsTheFaceSolid()
        {
            Start(g => { Walls(g[0], "Blocks", (-10, 3)); Walls(g[0], "Ledges", (-5, 3), (-5, 4)); });
            StandAt(-9.52f, -3.5f);
            // Gravity edge 1 and the gnomonic view are set before saving, so the resume can be
            // told apart from the restart, which brings the edge back to 0.
            PM.RotateGravityEdge(1);
            Cam.SetGnomonic(true);
            Frames();
            var saved = Player.transform.position;
            GM.DebugFunctionSaveThis();

            Loader.RestartLevelDelay();
            Frames(0.1f);
            Assert.Equal(0, PM.gravityEdge);
            // Loading restores edge 1 with gravity pointing right, the gnomonic view, and the
            // player's position to within 0.01.
            GM.DebugFunctionLoadData();
            Frames(0.6f);
            Assert.Equal(1, PM.gravityEdge);
            Near(Vector3.right, PM.gravityVector);
            Assert.True(Cam.gnomonic);
            Assert.True(Vector3.Distance(saved, Player.transform.position) < 0.01f);
            // The saved face is the one the level starts on: its walls, ledges and block bounds stay on.
            var face = PM.AllPlanes[0].plane.transform;
            Assert.All(face.GetComponentsInChildren<Collider>().Where(c => c.gameObject.layer != L("EdgeBlockExtension")), c => Assert.True(c.enabled, c.name));
        }

        [Fact]
        public void ThePlayerWalksJumpsAndTurnsGravityAtTheCeiling()
        {
            Start();
            var p = Player; var pm = PM;
            Host.Press("<Keyboard>/d");
            Frames();
            // Holding D for one frame gives a speed of 0.5 along x; releasing stops the player
            // dead, and a 0.05 s jump gives 2 upward.
            Assert.Equal(0.5f, Vector3.Dot(p.rb.velocity, Vector3.right), 3);
            Host.Release("<Keyboard>/d");
            Frames();
            Near(Vector3.zero, p.rb.velocity);
            Hold("<Keyboard>/space", 0.05f);
            Assert.Equal(2f, Vector3.Dot(p.rb.velocity, Vector3.up), 3);

            // The flight is the engine's part: the player is put under the ceiling, still rising.
            StandAt(9.52f, -0.5f);
            // A rising player touching the ceiling turns gravity to edge 2: the gravity vector
            // points up, Physics.gravity becomes 5 upward, and the sprite child is turned 180°.
            Touch(pm.ceiling);
            Frames(0.05f);
            Assert.Equal(2, pm.gravityEdge);
            Near(Vector3.up, pm.gravityVector);
            Near(Vector3.up * 5f, Physics.gravity);
            Assert.Equal(180f, p.transform.GetChild(0).eulerAngles.z, 1);
        }

        [Fact]
        public void OnlyABoundaryWallTurnsGravityAndOnlyInTheFlatViewWithinCoyoteTime()
        {
            Start();
            var p = Player; var pm = PM;
            StandAt(-9.52f, -9.52f);
            // Touching the object boundary turns nothing; D stays pressed from here on, so each
            // later wall touch is made while walking into it.
            Touch(LevelGO.GetComponentsInChildren<BoxCollider>().First(c => c.name == "ObjectBoundaryDown").gameObject);
            Host.Press("<Keyboard>/d");
            Frames();
            Assert.Equal(0, pm.gravityEdge);
            // The right wall turns gravity only in the flat view: in the gnomonic view the edge
            // stays 0, and after switching back the same touch gives edge 1.
            Touch(pm.rightWall);
            Cam.SetGnomonic(true);
            Frames();
            Assert.Equal(0, pm.gravityEdge);
            Cam.SetGnomonic(false);
            Frames();
            Assert.Equal(1, pm.gravityEdge);
            Near(Vector3.right, pm.gravityVector);
            Host.Release("<Keyboard>/d");

            // The old floor is now the left wall: walking into it turns gravity back.
            Touch(pm.leftWall);
            Hold("<Keyboard>/a");
            Assert.Equal(0, pm.gravityEdge);

            // Off the ground the jump waits at most the coyote time (0.25 s).
            StandAt(0f, -0.5f);
            // The velocity is cleared, so a still player afterwards shows the jump was refused;
            // 0.3 s off the ground is past the coyote time.
            p.rb.velocity = Vector3.zero;
            Frames(0.3f);
            Hold("<Keyboard>/space", 0.05f);
            Near(Vector3.zero, p.rb.velocity);
        }

        [Fact]
        public void InTheGnomonicViewThePlayerCrossesAnEdgeUnlessABlockStandsThere()
        {
            // The block sits at cell (-10, 9) of face 2, the face that lies to the right of face
            // 0.
            Start(g => Walls(g[2], "Blocks", (-10, 9)));
            var pm = PM;
            Hold("<Keyboard>/leftCtrl");
            Assert.True(Cam.gnomonic && pm.rightWall.GetComponent<Collider>().isTrigger);

            // A block on the next face's edge: crossing into it is refused, and the trigger is spent
            // until the walls are set again, as by turning the view.
            StandAt(-9.52f, -10.1f);
            Frames(0.05f);
            Assert.Same(pm.AllPlanes[0], pm.currentPlane);
            Assert.False(pm.rightWall.GetComponent<Collider>().enabled);
            // Turning the view off and on sets the walls again; the second attempt at x -5.52 is
            // clear of the block and ends on face 2.
            Frames(0.6f);
            Hold("<Keyboard>/leftCtrl");
            StandAt(-5.52f, -10.1f);
            Frames(0.6f);
            Hold("<Keyboard>/leftCtrl");
            Frames(0.05f);
            var right = pm.AllPlanes[2];
            Assert.Same(right, pm.currentPlane);
            // Crossing reparents the player to face 2's grid, and gravity there is edge 0,
            // pointing down.
            Assert.Same(right.plane.transform.GetChild(0), Player.transform.parent);
            Assert.Equal(0, pm.gravityEdge);
            Near(Vector3.down, pm.gravityVector);
        }

        [Fact]
        public void TheCameraBlendsTo3DLooksAroundAndHoldsStillWhenFrozen()
        {
            // The sensitivity is saved before Start, so the game reads 2 when it opens.
            SaveSystem.SaveSettings(new SettingsData { MouseSensitivity = 2f });
            Start();
            var cam = Cam.GetComponent<Camera>();
            var flat = cam.projectionMatrix;
            Hold("<Keyboard>/leftCtrl");
            Assert.True(Cam.matrixTransforming && Cam.gnomonic);
            Frames(0.6f);
            Assert.False(Cam.matrixTransforming);
            // After the blend the matrix has m32 -3 and m33 0, and every child camera carries the
            // same matrix.
            Assert.Equal(-3f, cam.projectionMatrix.m32, 3);
            Assert.Equal(0f, cam.projectionMatrix.m33);
            Assert.All(cam.GetComponentsInChildren<Camera>(), c => Assert.Equal(cam.projectionMatrix, c.projectionMatrix));

            var still = Cam.transform.localRotation;
            float Turned() => Quaternion.Angle(still, Cam.transform.localRotation);
            void Look() { Host.Press("<Mouse>/middleButton"); Host.Set("<Mouse>/delta", new Vector2(40f, 0f)); Frames(0.1f); }
            Look();
            // A mouse delta of 40 with sensitivity 2 must turn the view by 40 × 2 / 60, about
            // 1.33°; within a second of letting go the view is back.
            Assert.Equal(40f * 2f / 60f, Turned(), 2);
            Host.Release("<Mouse>/middleButton");
            Frames(1f);
            Assert.True(Turned() < 0.1f);
            // Paused: the camera is frozen and looking around does nothing.
            Cam.TemporaryFreeze();
            Look();
            Assert.True(Turned() < 0.1f);
            Host.Release("<Mouse>/middleButton");

            Hold("<Keyboard>/leftCtrl");
            Frames(0.6f);
            Assert.False(Cam.gnomonic);
            // Going back to the flat view restores the original matrix exactly; with prevent3D
            // set, the view key no longer switches to 3D.
            Assert.Equal(flat, cam.projectionMatrix);
            GM.currentLevelSO.prevent3D = true;
            Hold("<Keyboard>/leftCtrl");
            Assert.False(Cam.gnomonic);
        }

        [Fact]
        public void AnArrowAtTheScreensEdgePointsToTheGoalUntilThePlayerReachesItsFace()
        {
            Start(g => Obj("GoalOrb", g[2]));
            // A scene holding the level with its camera and arrow, as the level design scene does.
            Cam.tag = "MainCamera";
            var image = Obj("ArrowImage", LevelGO.transform);
            var goal = PM.AllPlanes[2].plane.GetComponentsInChildren<Transform>().Single(t => t.name == "GoalOrb");
            Add<GnomonicArrowPointer>(Obj("ArrowPointer", LevelGO.transform), ("goal", goal), ("arrowImage", image),
                ("referenceCamera", Cam.GetComponent<Camera>()), ("playingCube", PM.gameObject));
            Frames();
            var toGoal = goal.position - Player.transform.position;
            Assert.True(image.activeSelf);
            // The arrow sits at 0.45 of the screen width and is turned by the player-to-goal
            // direction, atan2(y, x) in degrees.
            Assert.Equal(Screen.width * 0.45f, image.transform.localPosition.x, 1);
            Assert.Equal(Mathf.Atan2(toGoal.y, toGoal.x) * Mathf.Rad2Deg, image.transform.localEulerAngles.z, 1);

            // In 3D the goal is out of view, so the arrow stays; on the goal's face it goes.
            Hold("<Keyboard>/leftCtrl");
            Frames(0.6f);
            Assert.True(image.activeSelf);
            // The same edge crossing as the gnomonic edge test brings the player onto face 2, the
            // goal's face, where the arrow hides.
            StandAt(-5.52f, -10.1f);
            Frames(0.6f);
            Hold("<Keyboard>/leftCtrl");
            Frames(0.05f);
            Assert.Same(PM.AllPlanes[2], PM.currentPlane);
            Assert.False(image.activeSelf);
        }

        [Fact]
        public void InDebugModeRewindPlaysTheRecordBackAndUndoesAGravityTurn()
        {
            // Debug mode is saved before Start, so recording runs from the level's first frame.
            SaveSystem.SaveSettings(new SettingsData { IsDebugEnabled = true });
            Start();
            var p = Player;
            var start = p.transform.position;
            Frames(0.2f);
            StandAt(-9.52f, -4.5f);
            PM.RotateGravityEdge(1);
            Frames(0.2f);

            // While Z is held the collider is off and the body kinematic; within a second of
            // rewinding, gravity is back at edge 0 and the player at the start, and releasing Z
            // restores the collider and the physics.
            Host.Press("<Keyboard>/z");
            Frames(0.05f);
            Assert.False(p.GetComponent<MeshCollider>().enabled);
            Frames(1f);
            Assert.Equal(0, PM.gravityEdge);
            Near(start, p.transform.position);
            Assert.True(p.rb.isKinematic);
            Host.Release("<Keyboard>/z");
            Frames(0.05f);
            Assert.True(p.GetComponent<MeshCollider>().enabled && !p.rb.isKinematic);

            // With debug off nothing is recorded or rewound.
            p.UpdateDebugToggle(false);
            StandAt(-9.52f, -4.5f);
            var moved = p.transform.position;
            Frames(0.2f);
            Hold("<Keyboard>/z", 0.3f);
            Near(moved, p.transform.position);
        }

        [Fact]
        public void OnIceTheSlideShrinksThePlayersColliderAndStoppingRestoresIt()
        {
            Start(g =>
            {
                Walls(g[0], "Blocks", (-10, -5));
                // The background's ice tiles get trigger boxes on the Ice layer, just behind the face.
                var iceTile = ScriptableObject.CreateInstance<UnityEngine.Tilemaps.Tile>();
                // The ice cells run from y -1 down to -4 in the player's column, and a wall block
                // waits at (-10, -5) below them.
                var ice = Tiles(g[0], "Background", iceTile, (-10, -1), (-10, -2), (-10, -3), (-10, -4));
                var trigger = Obj("IceSlideTrigger", Assets, typeof(BoxCollider), typeof(IceSlideTrigger));
                trigger.layer = L("Ice");
                trigger.GetComponent<BoxCollider>().isTrigger = true;
                Add<BackgroundTiles>(ice.gameObject, ("iceTileBase", iceTile), ("iceSlideTriggerPrefab", trigger));
            });
            var p = Player;
            float Width() => p.GetComponent<MeshCollider>().sharedMesh.bounds.size.x;
            // The collider is 0.99 wide at rest and 0.4 while sliding, with a slide speed of 1 to
            // the right and gravity off.
            Assert.Equal(0.99f, Width(), 3);
            Hold("<Keyboard>/d", 0.05f);
            Assert.True(p.IceSlide && p.sliding && !p.rb.useGravity);
            Assert.Equal(0.4f, Width(), 3);
            Near(Vector3.right, p.rb.velocity);

            // The slide carries the player up to the block; there it ends and the full size is back.
            StandAt(-9.52f, -3.6f);
            Frames(0.05f);
            Assert.False(p.sliding);
            Assert.Equal(0.99f, Width(), 3);
        }
    }
}
