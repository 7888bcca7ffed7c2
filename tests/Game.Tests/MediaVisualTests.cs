/*
 * Checks the level's visual scripts by building a scene with LevelScene helpers, calling Activate,
 * advancing simulated time with Frames, and then reading back transforms, material floats, tilemap
 * colours and animator flags. The first three tests use a built level: the skybox cubes, the
 * special orb's fade overlays and the wall glow layers. The last test sets up the temple camera
 * and the prototype sprite on their own. Hue checks compare angles on the colour wheel, so a wrap
 * from 359° to 1° counts as a small shift.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // Visual scripts in the game scene: the level's skybox, the special orb's transition, the walls' glow layers;
    // the temple camera and the prototype hero sprite.
    public class MediaVisualTests : LevelScene
    {
        /// <summary>
        /// Returns the hue in 0..1 from Color.RGBToHSV and discards saturation and value.
        /// </summary>
        static float Hue(Color c) { Color.RGBToHSV(c, out var h, out _, out _); return h; }

        [Fact]
        public void TheLevelSkyboxCubesDriftOnOneAxisAndSwayInHueAroundTheirOwnColour()
        {
            BuildGame(Level("LevelA"));
            var sky = LM.floatingPrefabs[0].transform;
            for (int i = 0; i < 2; i++)
            {
                var m = C<MeshRenderer>("Cube" + i, sky).material;
                // Cube0 starts at (2,1,1) and Cube1 at (2,2,1), so each has a brightest channel of
                // 2 and a dimmest of 1, which the asserts below expect to survive the hue sway.
                m.SetFloat("_Red", 2f); m.SetFloat("_Green", 1f + i); m.SetFloat("_Blue", 1f);
            }
            C<MeshRenderer>("Glow", sky).material.SetFloat("_Red", 1f); // not a cube, though its colour shifts too
            Activate();
            Frames(0.1f);
            // More than one SkyboxScript can exist, so the test takes the one that has children,
            // because that one holds the cubes.
            var cubes = Object.FindObjectsOfType<SkyboxScript>().Single(s => s.transform.childCount > 0).transform;
            // Start positions are taken after 0.1 s so that the drift is measured from the running
            // state rather than from the build.
            var at = Enumerable.Range(0, 2).Select(i => cubes.GetChild(i).position).ToArray();
            Frames(5f);
            for (int i = 0; i < 2; i++)
            {
                var d = cubes.GetChild(i).position - at[i];
                Assert.True(d.magnitude > 0.01f);
                // Exactly two of the three displacement components must be near zero, so each cube
                // has moved along a single axis.
                Assert.Equal(2, new[] { d.x, d.y, d.z }.Count(v => Mathf.Abs(v) < 1e-4f)); // one axis each
                var m = cubes.GetChild(i).GetComponent<MeshRenderer>().material;
                var c = new Color(m.GetFloat("_Red"), m.GetFloat("_Green"), m.GetFloat("_Blue"));
                // DeltaAngle works in degrees and takes the short way round, so a start of 355°
                // and an end of 3° give 8°, which divides to a shift of about 0.022.
                float start = Hue(new Color(2f, 1f + i, 1f)), shift = Mathf.Abs(Mathf.DeltaAngle(start * 360, Hue(c) * 360)) / 360;
                // The lower bound requires some sway, and the upper bound of 0.08 (about 29°)
                // keeps it near the cube's own colour.
                Assert.InRange(shift, 1e-4f, 0.08f);
                Assert.Equal(2f, Mathf.Max(c.r, Mathf.Max(c.g, c.b)), 3); // brightest and dimmest channels stay
                Assert.Equal(1f, Mathf.Min(c.r, Mathf.Min(c.g, c.b)), 3);
            }
            // The Glow child is not a cube, so it is never moved from the origin.
            Assert.Equal(Vector3.zero, cubes.Find("Glow").position);
        }

        [Fact]
        public void ASpecialOrbTransitionTakesTheAltLookAndFadesItsOverlayOnce()
        {
            BuildGame(Level("LevelA"));
            var tOut = Get<GameObject>(LM, "SceneTransOut");
            // The material has a null shader and is only compared by identity with Assert.Same.
            var alt = new Material((Shader)null);
            Set(tOut.GetComponent<SwitchMaterial>(), "altMaterial", alt);
            // Adds an AlphaChange to an Image under SceneTransOut, pointing the component at that
            // Image, with a 0.1 s delay and the given in/out value.
            Image Overlay(string name, string inOrOut) =>
                Add<AlphaChange>(C<Image>(name, tOut.transform).gameObject, ("image", tOut.transform.Find(name).GetComponent<Image>()),
                    ("inOrOut", inOrOut), ("delayTime", 0.1f), ("levelManager", LM)).GetComponent<Image>();
            Image flash = Overlay("Flash", "In"), typo = Overlay("Typo", "in"); // a value the script does not know
            Activate();
            Frames(0.1f);
            // The special-orb flag is still false, so this transition leaves the Flash overlay
            // fully opaque.
            LM.SceneFadeOutAndInCoroutine(false); // a plain transition leaves it
            Frames(0.5f);
            Assert.Equal(1f, flash.color.a);
            LM.isSpecialOrbRef = true; // as a special goal orb is touched
            LM.SceneFadeOutAndInCoroutine(true);
            Frames();
            Assert.Same(alt, tOut.GetComponent<Image>().material);
            Assert.Equal(Get<Color>(LM, "altColour"), tOut.GetComponent<Image>().color);
            Frames(0.1f);
            // About 0.1 s after the transition the overlay is still at alpha 1, because delayTime
            // has not yet run out.
            Assert.Equal(1f, flash.color.a); // its delay
            Frames(0.15f);
            // At about 0.25 s the fade is under way, which the wide range allows for frame timing.
            Assert.InRange(flash.color.a, 0.15f, 0.95f);
            Frames(0.2f);
            Assert.Equal(0f, flash.color.a); // left part-faded at its end, a transition overlay is cleared
            Frames(0.2f);
            Assert.Equal(0f, flash.color.a);
            // The overlay with the lowercase "in" never changes, and the script logs an error for
            // it.
            Assert.Equal(1f, typo.color.a);
            Assert.Contains("Error: Invalid InOrOut value", Host.Log);
        }

        [Fact]
        public void WallGlowLayersRunARainbowHoldOrangeOrSwayFromGreenToPurple()
        {
            Start(g =>
            {
                var fx = Obj("RainbowEffects", Assets);
                Obj("Outline", fx.transform);
                Obj("Blocks", fx.transform, typeof(Tilemap), typeof(BlockEffectsProperties));
                // Builds three walls at x = 2, 4 and 6, each two cells tall, with the flags
                // (orange, limitToGreenPurple) set to none, orange only, and green-purple only.
                foreach (var (name, x, orange, greenPurple) in new[] { ("Rainbow", 2, false, false), ("Orange", 4, true, false), ("GreenPurple", 6, false, true) })
                    Set(Set(Set(Walls(g[0], name, (x, 0), (x, 1)), "BoxEffects", fx), "orange", orange), "limitToGreenPurple", greenPurple);
            });
            var walls = Object.FindObjectsOfType<BlockProperties>().ToDictionary(b => b.name);
            Color[] Colours(string wall, int x, int y) => walls[wall].SpawnedBoxEffectsTransform
                .Select(t => t.Find("Blocks").GetComponent<Tilemap>().GetColor(new Vector3Int(x, y, 0))).ToArray();
            Assert.Equal(6, Colours("Orange", 4, 0).Length);
            // The orange wall holds one fixed colour in every spawned effect layer.
            Assert.All(Colours("Orange", 4, 1), c => Assert.Equal(new Color(1f, 0.7f, 0f), c));

            var before = Hue(Colours("Rainbow", 2, 0)[0]);
            // Repeat folds a negative difference into 0..1, so a cell at 3° after one at 358°
            // gives -355/360, which becomes 5/360.
            Assert.Equal(5f / 360, Mathf.Repeat(Hue(Colours("Rainbow", 2, 1)[0]) - before, 1f), 3); // 5 degrees a cell
            Frames(1f);
            // One second later the same cell has moved a further 10°, so the rainbow scrolls in
            // time as well as along the cells.
            Assert.Equal(10f / 360, Mathf.Repeat(Hue(Colours("Rainbow", 2, 0)[0]) - before, 1f), 3); // 10 degrees a second
            for (int i = 0; i < 20; i++)
            {
                Frames(0.5f);
                // The cell is sampled every 0.5 s for 10 s, and its hue stays between 150° and
                // 280° with 0.1° of slack.
                Assert.All(Colours("GreenPurple", 6, 0), c => Assert.InRange(Hue(c) * 360, 149.9f, 280.1f));
            }
        }

        [Fact]
        public void TheTempleCameraEasesAfterTheHeroWithParallaxAndThePrototypeSpriteFollowsKeysAndGravity()
        {
            var hero = Obj("Pilo").transform;
            var far = Obj("FarTrees").transform;
            far.position = new Vector3(2, 1, 5);
            var cam = C<CameraFollowFollowTemple>("TempleCamera");
            cam.transform.position = new Vector3(0, 0, -10);
            cam.followTransform = hero; cam.minX = 0; cam.maxX = 10; cam.minY = -1; cam.maxY = 1;
            cam.ParallaxTransforms = new List<Transform> { far }; cam.ParallaxAmounts = new List<float> { 0.75f };
            var pm = C<PlaneManager>("PrototypeLevel");
            // The PlaneManager is disabled so that only the test sets gravityEdge, which the
            // sprite reads for its rotation.
            pm.enabled = false;
            var sprite = Add<PlayerAnimation>(Obj("PrototypeSprite", typeof(Animator)), ("PM", pm));
            var anim = sprite.GetComponent<Animator>();
            Activate();
            // The camera's y is clamped to maxY 1, and the camera's x lands at 5, midway between
            // minX and maxX.
            hero.position = new Vector3(0.975f, 3f, 0); // halfway along the temple path, above its top
            Frames();
            Near(new Vector3(5, 1, -10), cam.transform.position);
            // The asserts fit far.x = 2 + (1 − 0.75) × camera x, so with the camera at 5 this
            // gives 2 + 1.25 = 3.25.
            Assert.Equal(3.25f, far.position.x, 4);
            hero.position = new Vector3(-4f, 0.5f, 0);
            Frames();
            // A hero left of the path clamps the camera to minX 0, while y 0.5 lies inside the
            // range and is kept.
            Near(new Vector3(0, 0.5f, -10), cam.transform.position);
            Assert.Equal(2f, far.position.x, 4);

            // Holding A sets walking without flipping, and Space then flips while walking goes
            // off.
            Host.Press("<Keyboard>/a"); Frames();
            Assert.True(anim.GetBool("IsWalking") && !anim.GetBool("IsFlipping"));
            Host.Release("<Keyboard>/a"); Host.Press("<Keyboard>/space"); Frames();
            Assert.True(!anim.GetBool("IsWalking") && anim.GetBool("IsFlipping"));
            Host.Release("<Keyboard>/space");
            // Gravity edge 0 gives the sprite a z rotation of 270°, and edge 2 gives 90°.
            Assert.Equal(270f, sprite.transform.eulerAngles.z, 2); // gravity edge 0
            pm.gravityEdge = 2; Frames();
            Assert.Equal(90f, sprite.transform.eulerAngles.z, 2);
        }
    }
}
