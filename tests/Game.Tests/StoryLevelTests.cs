using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // In the finale level: the reunion cutscene, the ghost brother, collectables; the gravity tutorial's hint NPCs.
    public class StoryLevelTests : LevelScene
    {
        Collider Hero => Player.GetComponent<Collider>();
        bool InputsOn => Get<bool>(Player, "inputsEnabled");

        [Fact]
        public void TheReunionWaitsForAnUprightHeroRunsItToTheBrotherAndTheHugHandsControlBack()
        {
            Start(g =>
            {
                // The finale face's grid stands upright (its -y down), as the cutscene's local x and upright check expect.
                g[0].localRotation = Quaternion.Euler(0, 0, -90);
                g[0].Find("Player").localPosition = new Vector3(-6f, -9.52f, 0f);
                var brother = Obj("Brother", g[0]);
                Obj("Shadow", brother.transform); Obj("Prompt", brother.transform);
                var hug = Obj("Sprite", brother.transform, typeof(Animator), typeof(SpriteRenderer)).AddComponent<HugAnimationFinished>();
                hug.reunionTrigger = Add<ReunionTrigger>(Obj("Reunion", g[0], typeof(BoxCollider)));
                hug.reunionTrigger.brother = brother.transform;
            });
            var reunion = Object.FindObjectOfType<ReunionTrigger>();
            var brotherSprite = reunion.brother.GetChild(2);
            var anim = brotherSprite.GetComponent<Animator>();
            var heroSprite = Player.transform.GetChild(0);

            PM.RotateGravityEdge(1); // on a wall the hero is not upright: the cutscene waits
            reunion.SendMessage("OnTriggerEnter", Hero);
            Frames();
            Assert.False(anim.GetBool("Reunion"));
            reunion.SendMessage("OnTriggerExit", Hero);
            PM.RotateGravityEdge(-1);
            Frames();
            Assert.False(anim.GetBool("Reunion")); // it left before

            reunion.SendMessage("OnTriggerEnter", Hero);
            Frames();
            Assert.True(anim.GetBool("Reunion") && !brotherSprite.GetComponent<SpriteRenderer>().flipX); // the hero comes from the left
            Hold("<Keyboard>/d");
            Assert.False(InputsOn);
            Near(Vector3.zero, Player.rb.velocity);
            Frames(1f);
            GM.paused = true; // as the pause menu sets it: the wait stands still
            Frames(1f);
            GM.paused = false;
            Near(Vector3.zero, Player.rb.velocity);
            Frames(0.5f);
            Assert.Equal(0.75f, Vector3.Dot(Player.rb.velocity, PM.rightVector), 3); // the run, at 1.5 times the speed

            StandAt(-1.1f, -9.52f); // the run is the engine's part: the hero is put beside the brother
            Frames();
            Assert.True(anim.GetBool("Hug") && Player.moveSpeed == 0.5f);
            Assert.Equal(Color.clear, heroSprite.GetComponent<SpriteRenderer>().color);
            anim.ResetTrigger("Reunion");
            reunion.SendMessage("OnTriggerEnter", Hero);
            Frames();
            Assert.False(anim.GetBool("Reunion")); // once only

            brotherSprite.GetComponent<HugAnimationFinished>().OnHugAnimationFinished(); // the hug animation's last frame
            Near(new Vector3(-0.962f, 3.55f, 0f), Player.transform.localPosition);
            Assert.True(InputsOn && heroSprite.GetComponent<SpriteRenderer>().color == Color.white);
            Host.Press("<Keyboard>/a"); Frames();
            Assert.Equal(-0.5f, Vector3.Dot(Player.rb.velocity, PM.rightVector), 3);
        }

        [Fact]
        public void TheGhostBrotherReplaysTheHerosPathTwentyStatesBehindAndSkipsItsJumpsWhenTheHeroStops()
        {
            Start(g =>
            {
                Set(g[0].GetComponentInChildren<Player>(true), "isFinale", true);
                Obj("Sprite", Obj("Ghost", g[0], typeof(BrotherFollow)).transform, typeof(Animator), typeof(SpriteRenderer));
            });
            var ghost = Object.FindObjectOfType<BrotherFollow>().transform;
            var ghostAnim = ghost.GetChild(0).GetComponent<Animator>();
            var ghostSprite = ghost.GetChild(0).GetComponent<SpriteRenderer>();
            var heroAnim = Player.transform.GetChild(0).GetComponent<Animator>();
            var path = new List<Vector3>();
            void Step(float x, float y) { StandAt(x, y); Frames(); path.Add(Player.transform.position); }

            heroAnim.Play("PlayerWalk");
            for (int i = 0; i < 30; i++) Step(-9.52f, -0.5f + 0.1f * i);
            Near(path[10], ghost.position);
            Assert.Same(Player.transform.parent, ghost.parent);
            Assert.True(ghostAnim.GetBool("Walk") && !ghostAnim.GetBool("Jump"));

            heroAnim.Play("Jump"); // a jump of 25 states, landing further on
            for (int i = 0; i < 25; i++) Step(-9.52f + 4f * Mathf.Sin(Mathf.PI * (i + 1) / 26), 2.5f + 0.1f * i);
            Near(path[35], ghost.position);
            Assert.True(ghostAnim.GetBool("Jump"));

            heroAnim.Play("Idle"); // the hero stands: the airborne states are dropped, the ghost lands by it and idles
            StandAt(-9.52f, 5f);
            Frames(1.5f);
            Near(Player.transform.position, ghost.position);
            Assert.True(ghostAnim.GetBool("Idle"));
            Assert.InRange(ghostSprite.color.a, 0.75f, 0.8f);
            heroAnim.Play("Sit"); // not idle: the ghost fades
            Frames(1f);
            Assert.Equal(0.2f, ghostSprite.color.a, 3);
        }

        [Fact]
        public void ACollectableTakenByTheHeroTurnsToTheViewSoundsShowsItsTextAndGoes()
        {
            Start(g =>
            {
                foreach (var (name, goes) in new[] { ("Gem", true), ("Note", false) })
                {
                    var c = Obj(name, g[0], typeof(BoxCollider), typeof(AudioSource));
                    Obj("Pickup", c.transform); Obj("Glow", c.transform);
                    Obj("Text", c.transform, typeof(Animator)).SetActive(false);
                    Add<Collectables>(c, ("SFX", c.GetComponent<AudioSource>()), ("DestroyAfterText", goes), ("TimeOnScreen", 2f));
                }
            });
            Cam.tag = "MainCamera";
            PM.RotateGravityEdge(1); // the view turned with gravity
            Frames(0.5f);
            var items = Object.FindObjectsOfType<Collectables>().ToDictionary(c => c.name);
            var gem = items["Gem"].transform;
            gem.SendMessage("OnTriggerEnter", items["Note"].GetComponent<Collider>()); // not the hero
            Assert.True(gem.GetChild(0).gameObject.activeSelf && gem.GetComponent<Collider>().enabled);

            foreach (var c in items.Values) c.SendMessage("OnTriggerEnter", Hero);
            Assert.Equal(Cam.GetTargetRotation(), gem.rotation);
            Assert.NotEqual(Quaternion.identity, gem.rotation);
            Assert.True(gem.GetComponent<AudioSource>().isPlaying && !gem.GetComponent<Collider>().enabled);
            Assert.True(!gem.GetChild(0).gameObject.activeSelf && gem.GetChild(2).gameObject.activeSelf);
            Frames();
            Assert.True(gem.GetChild(2).GetComponent<Animator>().GetBool("isTriggered"));
            Frames(2f);
            Assert.True(gem == null && items["Note"] != null);
        }

        [Fact]
        public void TheGravityTutorialShowsTheNpcForTheNewEdgeAndTheSwitchState()
        {
            var names = new[] { "Left", "Down", "Right", "Up" };
            Start(g =>
            {
                var level = g[0].parent.parent.gameObject;
                Add<GravitySwitchState>(Walls(g[0], "Turquoise", (2, 2)).gameObject, ("turquoise", true), ("turquoiseOn", Wall), ("turquoiseOff", Wall));
                var npcs = names.Select(n => { var o = Obj("TutorialNPC_" + n, level.transform); o.SetActive(false); return (object)o; }).ToArray();
                Add<GravBlock3Hint>(level, names.Select((n, i) => ("TutorialNPC_" + n, npcs[i])).ToArray());
            });
            bool[] Shown() => names.Select(n => PM.transform.Find("TutorialNPC_" + n).gameObject.activeSelf).ToArray();

            // Back onto the first face through the 3D view: gravity edge 0 with the switch on shows the left one.
            Hold("<Keyboard>/leftCtrl");
            StandAt(-9.52f, -10.1f);
            Frames(0.05f);
            Assert.Same(PM.AllPlanes[2], PM.currentPlane);
            StandAt(-9.52f, 10.1f);
            Frames(0.05f);
            Assert.Same(PM.AllPlanes[0], PM.currentPlane);
            Assert.Equal(new[] { true, false, false, false }, Shown());

            PM.RotateGravityEdge(1); // a turn to edge 1 with the switch still on: the down one
            Assert.Equal(new[] { false, true, false, false }, Shown());
            PM.RotateGravityEdge(1); // the switch has flipped: edge 2 shows the right one
            Assert.Equal(new[] { false, false, true, false }, Shown());
        }
    }
}
