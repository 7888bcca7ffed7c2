/*
 * Tests the start-map player on its own, without the hub: walking, jumping, a gravity turn,
 * rewind, leaving through the right boundary into another scene, then the ice slide and one-way
 * platforms. Build creates a fresh scene for each test, activates it and runs one frame, so every
 * test begins with the player already initialised; the ice flag is set before activation because
 * the second test checks the slide right after Build returns.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    // The start map: PlayerStartMap on a floor 0.05 below it; one-way platforms.
    public class HubStartTests : Scene
    {
        PlayerStartMap player;
        Rigidbody rb;

        void Build(bool ice)
        {
            // Set true here so the first test can see the boundary contact turn it false.
            GameManager.Instance.inGame = true;
            var floor = Obj("Floor", typeof(BoxCollider));
            // Floor top at -0.101 + 0.05 = -0.051; the player box is 0.99 × 0.1 = 0.099 tall, so
            // with the player at the origin its bottom, -0.0495, sits just above.
            floor.transform.position = new Vector3(0, -0.101f, 0);
            floor.GetComponent<BoxCollider>().size = new Vector3(4, 0.1f, 1);
            var wall = Obj("BoundaryRight", typeof(BoxCollider));
            wall.transform.position = new Vector3(1.2f, 0, 0);
            wall.GetComponent<BoxCollider>().size = new Vector3(0.1f, 2, 1);
            var go = Obj("Player", typeof(Rigidbody), typeof(BoxCollider), typeof(AudioSource));
            go.GetComponent<BoxCollider>().size = Vector3.one * 0.99f;
            go.transform.localScale = Vector3.one * 0.1f;
            Obj("Sprite", go.transform, typeof(Animator), typeof(SpriteRenderer));
            player = go.AddComponent<PlayerStartMap>();
            rb = go.GetComponent<Rigidbody>();
            player.IceSlide = ice;
            player.Shadow = Hidden(Obj("Shadow", typeof(SpriteRenderer)));
            // A bare RectTransform not under any canvas; the first test reads its offsetMin during
            // the scene transition.
            player.SceneBlack = (RectTransform)new GameObject("Black", typeof(RectTransform)).transform;
            Set(player, "sceneTransitionSpeed", 0.5f);
            // Build index 2 is "Game" in the scene list the first test registers.
            Set(player, "templeSceneBuildIndex", 2);
            Activate();
            Frames();
        }

        [Fact]
        public void StartMapPlayerWalksJumpsTurnsRewindsAndLeavesAtTheRightBoundary()
        {
            // Registers three build scenes so that index 2 exists for the load at the end of this
            // test.
            SceneManager.BuildScenes.AddRange(new[] { "Intro", "MainMenu", "Game" });
            Build(false);
            Host.Press("<Keyboard>/d");
            Frames();
            // One frame with d held sets velocity.x to exactly moveSpeed.
            Assert.Equal(player.moveSpeed, rb.velocity.x);
            Host.Release("<Keyboard>/d");
            Host.Press("<Keyboard>/space");
            Frames();
            Host.Release("<Keyboard>/space");
            Assert.Equal(player.jumpForce, rb.velocity.y, 5);

            // The right arrow turns gravity right: Physics.gravity becomes (5, 0, 0), and the
            // sprite child's up faces left, away from the new floor.
            Host.Press("<Keyboard>/rightArrow");
            Frames();
            Host.Release("<Keyboard>/rightArrow");
            Frames();
            Assert.True(Vector3.right == player.gravityVector);
            Assert.True(new Vector3(5, 0, 0) == Physics.gravity);
            Assert.True(Vector3.left == player.transform.GetChild(0).up);

            // Rewind plays back the positions recorded every 0.1 s (the test moves the player as physics would).
            Frames(0.3f);
            // Moved to x 0.5 between recordings; holding z for 0.2 s plays back to the earlier x
            // of 0.
            player.transform.position = new Vector3(0.5f, 0, 0);
            Frames(0.3f);
            Host.Press("<Keyboard>/z");
            Frames(0.2f);
            Host.Release("<Keyboard>/z");
            Assert.Equal(0f, player.transform.position.x);

            // Touching BoundaryRight clears inGame at once; 0.3 s later SceneBlack's offsetMin.x
            // lies between -800 and 2199, and 0.3 s after that the active scene is build index 2.
            player.SendMessage("OnCollisionEnter", Host.Contact(GameObject.Find("BoundaryRight").GetComponent<Collider>()));
            Assert.False(GameManager.Instance.inGame);
            Frames(0.3f);
            Assert.InRange(player.SceneBlack.offsetMin.x, -800f, 2199f);
            Frames(0.3f);
            Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
        }

        [Fact]
        public void StartMapSlideShrinksTheBoxUntilAWallAndOneWayPlatformsBlockFromAboveOnly()
        {
            // With IceSlide on, the player slides from the start, to the right at twice moveSpeed.
            Build(true);
            var box = player.GetComponent<BoxCollider>();
            Assert.True(player.sliding);
            Assert.Equal(new Vector3(2 * player.moveSpeed, 0, 0), rb.velocity);
            // Moved up close to BoundaryRight (wall at x 1.2); one frame ends the slide and the
            // next restores the box width of 0.99.
            player.transform.position = new Vector3(1.07f, 0, 0);
            Frames();
            Assert.False(player.sliding);
            Frames();
            Assert.Equal(0.99f, box.size.x);
            // Pressing left while on ice starts a slide the other way: the box narrows to 0.4 at
            // once and the velocity becomes -2 × moveSpeed a frame later.
            Host.Press("<Keyboard>/a");
            Frames();
            Host.Release("<Keyboard>/a");
            Assert.True(player.sliding);
            Assert.Equal(0.4f, box.size.x);
            Frames();
            Assert.Equal(new Vector3(-2 * player.moveSpeed, 0, 0), rb.velocity);

            // Two colliders of 1 × 0.1 on one object: the first becomes the trigger, the second,
            // kept as solid, is the one whose collision with the player is switched.
            var platform = Obj("OneWay", typeof(BoxCollider), typeof(BoxCollider));
            platform.transform.position = new Vector3(-1, 0.3f, 0);
            var solid = platform.GetComponents<BoxCollider>()[1];
            foreach (var c in platform.GetComponents<BoxCollider>()) c.size = new Vector3(1, 0.1f, 1);
            platform.GetComponent<BoxCollider>().isTrigger = true;
            platform.AddComponent<OneWayBehavior>().findPlayerStartMap = true;
            // Activates again so the newly added platform initialises before its trigger is
            // exercised.
            Activate();
            Frames();
            var body = player.GetComponent<Collider>();
            // Starts out ignored; entering the trigger from above (player y 0.36 over platform y
            // 0.3) enables the collision, and entering from below (0.24) ignores it again.
            Assert.True(Physics.GetIgnoreCollision(solid, body));
            player.transform.position = new Vector3(-1, 0.36f, 0);
            platform.SendMessage("OnTriggerEnter", body);
            Assert.False(Physics.GetIgnoreCollision(solid, body));
            player.transform.position = new Vector3(-1, 0.24f, 0);
            platform.SendMessage("OnTriggerEnter", body);
            Assert.True(Physics.GetIgnoreCollision(solid, body));
        }
    }
}
