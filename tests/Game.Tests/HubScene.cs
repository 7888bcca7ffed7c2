/*
 * Assembles the hub world for the hub tests and brings it into play. BuildHub creates, in a fixed
 * order ending with the UI canvas, every object the hub scripts look up, and keeps handles to them
 * in protected fields that derived tests read. Its optional plane11 callback runs once all twelve
 * planes exist and before anything is activated, so a test can put boxes or blocks on plane 1-1
 * first. Load must follow BuildHub: it activates the scene, waits through the loading, then fires
 * the prehub goal orb so the game moves into the lobby. Box, Block, Tap and Errors serve the tests
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using HeathenEngineering.SteamworksIntegration;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The hub part of the game scene, as far as the hub scripts look things up: the LevelMap with the
    /// player and the planes "h-p" (six per hub, one unit apart along x; hub 2 at y = 10), the map
    /// camera, the other planes' dissolve, LevelManager with its fades and biomes, StateManager, the
    /// story and NPC managers, Steam, the minimap and hub canvas, and the level view with the prehub
    /// level the game opens in. Cells are 0.05; Pilo (scale 0.05) starts on plane 1-1's bottom border.
    /// </summary>
    public abstract class HubScene : Scene
    {
        protected GameManager GM;
        protected GameObject LevelMap, Level, Prefabs;
        protected PlayerLevelMap Plm;
        protected Rigidbody Rb;
        protected Animator Anim;
        protected GnomonicCameraScriptLevelMap Cam;
        protected LevelManager LM;
        protected StateManager SM;
        protected HubMinimap Minimap;
        protected LevelMapCanvas Canvas;
        protected AudioSource Music;
        protected Material OtherPlanesMat;
        /// <summary>
        /// Planes in creation order, hub first: index (h-1)*6 + (p-1), so Grids[0] is 1-1, Grids[1]
        /// is 1-2 and Grids[6] is 2-1.
        /// </summary>
        protected readonly List<GameObject> Grids = new List<GameObject>();
        /// <summary>
        /// Four levels all built on the shared cube; BuildHub puts the first two on plane 1-1 and
        /// the last two on plane 1-2.
        /// </summary>
        protected readonly List<LevelSO> Levels = new List<LevelSO>();
        protected LevelSO Prehub;
        /// <summary>
        /// Start height on hub 1; hub 2's start point adds 10 to it, matching the y offset of hub
        /// 2's planes.
        /// </summary>
        protected const float Floor = -0.475f;

        /// <summary>
        /// Prefabs sit under the Prefabs root, which BuildHub creates through Hidden; calling this
        /// before BuildHub has set Prefabs fails with a null reference.
        /// </summary>
        protected GameObject Prefab(string name, params Type[] t) => Obj(name, Prefabs.transform, t);
        /// <summary>
        /// Returns the existing component or adds one, so it works whether or not Obj already
        /// attached that type.
        /// </summary>
        protected static T C<T>(GameObject go) where T : Component => go.GetComponent<T>() ?? go.AddComponent<T>();
        protected static GameObject UI(string name, Transform parent, params Type[] t)
        {
            // The RectTransform is given at creation so uGUI components can be added; SetParent
            // with false keeps local values instead of converting world ones.
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            foreach (var c in t) go.AddComponent(c);
            return go;
        }

        /// <summary>
        /// x is Pilo's start x on hub 1, with Floor as y; plane11 receives Grids[0], plane 1-1,
        /// once every plane exists.
        /// </summary>
        protected void BuildHub(float x = 0.225f, Action<GameObject> plane11 = null)
        {
            GM = GameManager.Instance;
            Prefabs = Hidden(Obj("Prefabs"));
            // The levels' cube. The game opens in its last prehub level, whose goal orb (the special one) leads to the lobby.
            var cube = StateGame.LevelPrefab(Prefabs.transform);
            Prehub = ScriptableObject.CreateInstance<LevelSO>();
            // The prehub level gets its own Instantiate copy of the cube, so the special flag set
            // next changes only that copy while the four levels below share the unchanged cube.
            Prehub.levelObject = UnityEngine.Object.Instantiate(cube, Prefabs.transform);
            Set(Prehub.levelObject.GetComponentInChildren<GoalOrb>(true), "isSpecialOrb", true);
            // Level0 to Level3, each with the same name and display name, all pointing at the same
            // cube object.
            for (int i = 0; i < 4; i++) { var so = ScriptableObject.CreateInstance<LevelSO>(); so.name = so.levelDisplayName = "Level" + i; so.levelObject = cube; Levels.Add(so); }

            var steam = Obj("Steam");
            // Kept inactive, so the Steam behaviour's Unity callbacks do not run while
            // SteamWorksObjectScript still holds a reference to it.
            var behaviour = Obj("Behaviour", steam.transform, typeof(SteamworksBehaviour)); behaviour.SetActive(false);
            Set(steam.AddComponent<SteamWorksObjectScript>(), "SteamBehaviour", behaviour.GetComponent<SteamworksBehaviour>());
            var audio = Obj("Audio");
            // Four silent mono clips of 44100 samples at 44100 Hz, one second each, so every
            // BG_MusicClipID the biomes use (1 to 3) has a clip; Music is the player's AudioSource
            // for tests to inspect.
            Music = Set(MusicPlayer(audio), "songs", Enumerable.Range(0, 4).Select(i => AudioClip.Create("song" + i, 44100, 1, 44100, false)).ToList()).GetAudioSource();

            LevelMap = Obj("LevelMap");
            var player = Obj("Player", LevelMap.transform, typeof(Rigidbody), typeof(RoundedBoxMesh), typeof(MeshFilter), typeof(AudioSource), typeof(AudioSource), typeof(AudioSource));
            player.tag = "Player";
            // Scale 0.05 makes Pilo one cell; Floor and the start points below use the same unit.
            player.transform.localScale = Vector3.one * 0.05f;
            Anim = Obj("Sprite", player.transform, typeof(Animator), typeof(SpriteRenderer)).GetComponent<Animator>();
            Plm = player.AddComponent<PlayerLevelMap>();
            Rb = C<Rigidbody>(player);
            Set(Plm, "grabLength", 0.05f);
            Set(Plm, "PiloRightHand", Obj("RightHand", player.transform));
            Set(Plm, "PiloLeftHand", Obj("LeftHand", player.transform));
            // Top and Bottom borders are 20 long and 0.152 thick along y, Left and Right the same
            // turned by 90 degrees; i < 2 picks the first two names, the horizontal pair.
            var sides = new[] { "Top", "Bottom", "Left", "Right" };
            for (int i = 0; i < 4; i++)
            {
                var b = Prefab(sides[i] + "Border", typeof(BoxCollider));
                C<BoxCollider>(b).size = i < 2 ? new Vector3(20, 0.152f, 1) : new Vector3(0.152f, 20, 1);
                Set(Plm, sides[i] + "BorderPrefab", b);
            }
            Plm.HubBoundaryGlow = Prefab("Glow", typeof(HubBoundaryGlow));
            Obj("GlowSprite", Plm.HubBoundaryGlow.transform, typeof(SpriteRenderer));
            Plm.Shadow = Prefab("Shadow", typeof(SpriteRenderer));
            // The three lists are read by hub index in parallel, 0 for hub 1 and 1 for hub 2, so
            // they keep the same length and order: hub 2 lies 10 up, starts Pilo at x 0.025 on its
            // floor, and pulls left.
            Set(Plm, "hubOffsets", new List<Vector3> { Vector3.zero, new Vector3(0, 10, 0) });
            Set(Plm, "hubPiloStartPoints", new List<Vector3> { new Vector3(x, Floor, 0), new Vector3(0.025f, 10 + Floor, 0) });
            Set(Plm, "hubStartGravityVectors", new List<Vector3> { Vector3.down, Vector3.left });
            // Planes named "h-p" and tagged LevelMap sit at x = p-1 and y = (h-1)*10: plane 1-3 at
            // (2, 0, 0), plane 2-1 at (0, 10, 0).
            for (int h = 1; h <= 2; h++)
                for (int p = 1; p <= 6; p++)
                {
                    var g = Obj(h + "-" + p, LevelMap.transform, typeof(HubPlane));
                    g.tag = "LevelMap";
                    g.transform.position = new Vector3(p - 1, (h - 1) * 10, 0);
                    Grids.Add(g);
                }
            // Runs after Grids is complete and before Load activates anything, so objects added
            // here are present from the first frame.
            plane11?.Invoke(Grids[0]);
            Obj("Skybox", LevelMap.transform, typeof(SkyboxScript));
            Level = Hidden(Obj("Level"));
            StateGame.LevelView(Level.transform);
            C<SoundEffects>(Obj("SoundEffects", typeof(AudioSource), typeof(AudioSource))).startingVolumes = new List<float>();

            var cam = Obj("LevelMapCamera", typeof(Camera), typeof(AudioSource));
            cam.transform.position = new Vector3(0, 0, -10);
            C<Camera>(cam).orthographic = true;
            Cam = cam.AddComponent<GnomonicCameraScriptLevelMap>();
            Cam.cameraTransformationSFX = C<AudioSource>(cam);
            var ope = Obj("OtherPlanes", typeof(OtherPlanesEffects));
            // Reading .material yields the renderer's own material instance; tests read
            // _DissolveAlpha from this same object.
            OtherPlanesMat = Obj("OtherPlanesMesh", ope.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>().material;

            var lm = Obj("LevelManager", typeof(AudioSource));
            LM = lm.AddComponent<LevelManager>();
            Set(LM, "LoadingFilterImage", Obj("LoadingFilter", lm.transform, typeof(Image)).GetComponent<Image>());
            Set(LM, "loadingText", Obj("LoadingText", lm.transform, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>());
            LM.loadingMessagesLoc = new[] { new LocalizedString(), new LocalizedString(), new LocalizedString() };
            // Field names are built by concatenation: "Out" fills SceneTransOut, transOutImage and
            // transMatDefault, "In" fills SceneTransIn, transInImage and transMatAlt, so a renamed
            // field in LevelManager only shows up when a test runs.
            foreach (var side in new[] { "Out", "In" })
            {
                var t = Obj("SceneTrans" + side, lm.transform, typeof(Image));
                t.AddComponent<SwitchMaterial>();
                Set(C<SwitchMaterial>(t), "imageRef", C<Image>(t));
                Set(LM, "SceneTrans" + side, t);
                Set(LM, "trans" + side + "Image", C<Image>(t));
                Set(LM, "transMat" + (side == "Out" ? "Default" : "Alt"), new Material((Shader)null));
            }
            LM.LevelMap = LevelMap;
            LM.Level = Level;
            // Prehub is the only prehub level, so it is also the last one, the level the game
            // opens in.
            LM.prehubLevels = new List<LevelSO> { Prehub };
            LM.hubs = new List<Hub>();
            // Two hubs, "Act 1" and "Act 2", with six planes each, the same shape as the twelve
            // plane objects above.
            for (int h = 0; h < 2; h++)
            {
                var hub = new Hub { hubName = "Act " + (h + 1) };
                for (int p = 0; p < 6; p++) hub.planes.Add(new global::Plane());
                LM.hubs.Add(hub);
            }
            // Plane 1-1 holds Level0 and Level1, plane 1-2 holds Level2 and Level3, and 1-2 gets
            // one boundary criterion with the value 2.
            LM.hubs[0].planes[0].levels.AddRange(Levels.Take(2));
            LM.hubs[0].planes[1].levels.AddRange(Levels.Skip(2));
            LM.hubs[0].planes[1].boundaryMinCriteriaList.Add(2);
            // Biome 0 Temple: plane 1-1; 1 Neon_Silent: 1-6; a third biome: 1-2 to 1-5, its music by 1-2's completion.
            LM.Biomes = new List<Biome>
            {
                new Biome { skyboxID = 0, BG_MusicClipID = 1, biomePlaneNames = { "1-1" } },
                new Biome { skyboxID = 1, BG_MusicClipID = 2, biomePlaneNames = { "1-6" } },
                new Biome { skyboxID = 1, BG_MusicClipID = 3, biomePlaneNames = { "1-2", "1-3", "1-4", "1-5" }, biomeCompletionPlaneNames = { "1-2" } },
            };
            // Two floating prefabs and two skybox materials, so both skyboxIDs the biomes use, 0
            // and 1, have an entry; the first is named for the temple, matching biome 0.
            LM.floatingPrefabs = new List<GameObject> { Prefab("TempleSky", typeof(SkyboxScript)), Prefab("OtherSky", typeof(SkyboxScript)) };
            LM.skyboxMaterials = new List<Material> { new Material((Shader)null) { name = "temple" }, new Material((Shader)null) { name = "other" } };

            SM = Obj("StateManager").AddComponent<StateManager>();
            // Empty lists give the StateManager nothing to track while keeping both lists
            // non-null.
            Set(SM, "Moveableblocks", new List<ObjectScript>());
            Set(SM, "gravityBlocks", new List<GravitySwitchState>());
            Obj("SpeedrunClock", typeof(SpeedrunClock));
            Obj("EventSystem", typeof(EventSystem));
            StateGame.Story();
            BuildUI();
        }

        /// <summary>
        /// Builds LevelMapCanvas as a root UI object, puts the minimap under it, and fills the
        /// canvas script's fields by name.
        /// </summary>
        void BuildUI()
        {
            var inputManager = ScriptableObject.CreateInstance<typography.InputManager>();
            var canvas = Root(UI("LevelMapCanvas", null));
            var mm = StateGame.Minimap(canvas.transform);
            Minimap = mm.GetComponent<HubMinimap>();

            Canvas = canvas.AddComponent<LevelMapCanvas>();
            Set(Canvas, "tmp_levelName", UI("LevelName", canvas.transform, typeof(TextMeshProUGUI), typeof(Animator)).GetComponent<TextMeshProUGUI>());
            // The LevelName child is found by its path under the canvas and given the LevelNameUI
            // tag.
            Canvas.transform.Find("LevelName").tag = "LevelNameUI";
            UI("TMP_NewHints IntroComic", canvas.transform, typeof(CustomHintScript)).SetActive(false);
            Set(Canvas, "HubMinimap", mm);
            Set(Canvas, "inputManager", inputManager);
            // Each object is created inactive and assigned to the canvas field of the same name.
            foreach (var f in new[] { "IntroComicGO", "TabNotif", "FinaleTimer" }) { var o = UI(f, canvas.transform); o.SetActive(false); Set(Canvas, f, o); }
            Set(Canvas, "settingsMenuScript", Set(MenuScene.ClosedSettings(canvas.transform), "MouseControlSensitivity", 4f));
        }

        /// <summary>
        /// Places a static box collider in world space; the layer is looked up by name, and an
        /// unknown name gives -1, outside the 0 to 31 range a layer must lie in.
        /// </summary>
        protected static GameObject Box(string name, Transform parent, Vector3 at, Vector3 size, string layer = "Default")
        {
            var b = Obj(name, parent, typeof(BoxCollider));
            b.transform.position = at;
            b.GetComponent<BoxCollider>().size = size;
            b.layer = LayerMask.NameToLayer(layer);
            return b;
        }

        /// <summary>
        /// A one-cell block (scale 0.05) at world (x, y), parented to the plane; its heldSprite is
        /// a separate 1 by 1 sprite, so a test can check the renderer switches to it on grab.
        /// </summary>
        protected static ObjectScript Block(Transform plane, float x, float y = Floor)
        {
            var b = Obj("Block", plane, typeof(Rigidbody), typeof(RoundedBoxMesh));
            b.transform.position = new Vector3(x, y, 0);
            b.transform.localScale = Vector3.one * 0.05f;
            Obj("ObjectSprite", b.transform, typeof(SpriteRenderer));
            var os = b.AddComponent<ObjectScript>();
            os.heldSprite = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
            return os;
        }

        // Activates the scene and runs the loading screen into the prehub level, whose goal orb the player touches:
        // after the special orb's fade-in the lobby opens, Pilo at hub 1's start.
        protected void Load(Action inPrehub = null)
        {
            Activate();
            // Gives the loading screen 0.7 s to open the prehub level before the optional callback
            // and the orb touch.
            Frames(0.7f);
            inPrehub?.Invoke();
            // Calls OnTriggerEnter on the first active GoalOrb with the Player's collider, in
            // place of a physics contact.
            UnityEngine.Object.FindObjectOfType<GoalOrb>().SendMessage("OnTriggerEnter", UnityEngine.Object.FindObjectOfType<Player>().GetComponent<Collider>());
            Frames(4f);
            // Both must hold after the lobby opens: the loading filter is gone and the game counts
            // as in the hub.
            Assert.True(LM.loadingFilterRemoved && GM.inHub);
        }

        /// <summary>
        /// Log lines beginning with "Exception" or "Error"; most tests finish by asserting this
        /// array is empty.
        /// </summary>
        protected static string[] Errors() => Host.Log.Where(l => l.StartsWith("Exception") || l.StartsWith("Error")).ToArray();

        /// <summary>
        /// Holds the control for hold seconds (one 60 Hz frame by default), releases it, then runs
        /// one more frame so the release is handled before the caller asserts.
        /// </summary>
        protected static void Tap(string path, float hold = 1f / 60f) { Host.Press(path); Frames(hold); Host.Release(path); Frames(); }
    }
}
