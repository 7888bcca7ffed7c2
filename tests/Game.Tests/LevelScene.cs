/*
 * Shared set-up for the level tests, laying out the game scene's level half as live objects.
 * BuildGame creates the managers, the Level object with loader and camera, and the map canvas,
 * storing each in a protected field the tests read. Level builds a six-face cube prefab with a
 * player under the hidden Assets holder and returns a LevelSO pointing at it; Tiles and Walls fill
 * a face's grid before the cube's PlaneManager is added. Start joins these into a two-level prehub
 * game and lets it open. PM and Player look the live objects up on every access, so they follow a
 * level that is reloaded or swapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HeathenEngineering.SteamworksIntegration;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Rendering;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The game scene's level half: GameManager, LevelManager with the Level object (LevelLoader,
    /// gnomonic camera), the level-map canvas, StateManager; cube level prefabs under an inactive holder.
    /// </summary>
    public abstract class LevelScene : Scene
    {
        protected GameManager GM;
        protected LevelManager LM;
        protected LevelLoader Loader;
        protected GnomonicCameraScript Cam;
        protected StateManager SM;
        protected LevelMapCanvas Canvas;
        /// <summary>
        /// LevelGO is the Level object, kept hidden while built; FinaleTimerGO is created inactive
        /// and only shown by the finale.
        /// </summary>
        protected GameObject LevelGO, FinaleTimerGO;
        /// <summary>
        /// Made hidden in the constructor, so every object parked under it as a prefab stays
        /// inactive and runs no scripts of its own.
        /// </summary>
        protected readonly Transform Assets;
        /// <summary>
        /// One tile asset that every Walls call shares.
        /// </summary>
        protected readonly Tile Wall = ScriptableObject.CreateInstance<Tile>();
        /// <summary>
        /// Made by the first Walls call and reused by every later one, so a level with several wall
        /// tilemaps gets a single BoxEffects and a single hint creator.
        /// </summary>
        GameObject effects, hints;

        protected LevelScene()
        {
            Assets = Hidden(Obj("Assets")).transform;
        }

        protected static int L(string name) => LayerMask.NameToLayer(name);
        /// <summary>
        /// Adds the component, then sets each (field, value) pair by name in the given order; on an
        /// active object Unity runs Awake inside AddComponent, before these fields are set, so
        /// components whose Awake needs them are added under hidden parents.
        /// </summary>
        protected static T Add<T>(GameObject go, params (string f, object v)[] fields) where T : Component
        {
            var c = go.AddComponent<T>();
            foreach (var (f, v) in fields) Set(c, f, v);
            return c;
        }
        /// <summary>
        /// Makes an object named name with one T component, at the root when parent is null, and
        /// returns that component.
        /// </summary>
        protected T C<T>(string name, Transform parent = null) where T : Component => (parent == null ? Obj(name, typeof(T)) : Obj(name, parent, typeof(T))).GetComponent<T>();

        /// <summary>Builds the scene; the given levels are the prehub levels the game opens with.</summary>
        protected void BuildGame(params LevelSO[] prehub)
        {
            GM = C<GameManager>("GameManager");
            Obj("EventSystem", typeof(EventSystem));
            MusicPlayer(Obj("AudioManager"));
            var clock = Obj("SpeedrunClock").transform;
            Add<SpeedrunClock>(clock.gameObject, ("OverallTimer", Obj("O", clock)), ("SubTimer", Obj("S", clock)), ("OverallTimerText1", C<TextMeshProUGUI>("1", clock)),
                ("OverallTimerText2", C<TextMeshProUGUI>("2", clock)), ("SubTimerText", C<TextMeshProUGUI>("3", clock)));
            var sfx = Obj("SoundEffects");
            C<AudioSource>("Win0", sfx.transform); C<AudioSource>("Win1", sfx.transform);
            Add<SoundEffects>(sfx, ("startingVolumes", new List<float>()));
            Steam();
            Obj("NPCEvents", typeof(NPCEvents));
            SM = Add<StateManager>(Obj("StateManager"), ("Moveableblocks", new List<ObjectScript>()), ("gravityBlocks", new List<GravitySwitchState>()));
            Obj("LevelNameUI", typeof(Animator)).tag = "LevelNameUI";
            var levelMap = Obj("LevelMap");
            C<SkyboxScript>("HubSkybox", levelMap.transform);

            // The Level object is built hidden, like Assets, so its loader and camera wait for the
            // scene to be started.
            LevelGO = Hidden(Obj("Level"));
            var camGO = Obj("LevelCamera", LevelGO.transform, typeof(Camera), typeof(AudioSource));
            // Four child cameras; the camera test checks that each child's projection matrix
            // follows the main camera's.
            for (int i = 0; i < 4; i++) C<Camera>("Cam" + i, camGO.transform);
            Cam = Add<GnomonicCameraScript>(camGO, ("cameraTransformationSFX", camGO.GetComponent<AudioSource>()));
            Loader = Add<LevelLoader>(Obj("LevelLoader", LevelGO.transform), ("gnomonicCameraScript", Cam), ("globalVolume", C<Volume>("Volume")));

            var lmGO = Obj("LevelManager", typeof(AudioSource));
            // Each transition image gets a SwitchMaterial pointing back at its own Image.
            GameObject Trans(string n) { var img = C<Image>(n, lmGO.transform); Add<SwitchMaterial>(img.gameObject, ("imageRef", img)); return img.gameObject; }
            var (tIn, tOut) = (Trans("TransIn"), Trans("TransOut"));
            LM = Add<LevelManager>(lmGO, ("LoadingFilterImage", C<Image>("LoadingFilter")), ("SceneTransOut", tOut), ("SceneTransIn", tIn),
                ("transInImage", tIn.GetComponent<Image>()), ("transOutImage", tOut.GetComponent<Image>()), ("transMatDefault", new Material((Shader)null)),
                ("transMatAlt", new Material((Shader)null)), ("loadingText", C<TextMeshProUGUI>("LoadingText")));
            LM.loadingMessagesLoc = new[] { new LocalizedString(), new LocalizedString(), new LocalizedString() };
            // The given levels become the prehub list in order; with none passed, the game has no
            // prehub levels, as in the hub and finale tests.
            LM.prehubLevels = prehub.ToList();
            // One hub with a single plane whose level list starts empty; LevelGoalTests adds hub
            // levels to hubs[0].planes[0].
            LM.hubs = new List<Hub> { new Hub { planes = new List<Plane> { new Plane() } } };
            LM.Biomes = new List<Biome> { new Biome() };
            LM.floatingPrefabs = new List<GameObject> { Obj("FloatingSkybox", Assets, typeof(SkyboxScript)) };
            LM.skyboxMaterials = new List<Material> { new Material((Shader)null) };
            LM.LevelMap = levelMap; LM.Level = LevelGO;

            // The hint and the settings page start closed, and the finale timer starts inactive
            // until a finale countdown shows it.
            var canvas = Obj("LevelMapCanvas").transform;
            Obj("TMP_NewHints IntroComic", canvas, typeof(CustomHintScript)).SetActive(false);
            var sms = MenuScene.ClosedSettings(canvas);
            FinaleTimerGO = Obj("FinaleTimer", canvas, typeof(FinaleTimer));
            Set(FinaleTimerGO.GetComponent<FinaleTimer>(), "timerText", C<TextMeshProUGUI>("Time", FinaleTimerGO.transform));
            FinaleTimerGO.SetActive(false);
            Canvas = Add<LevelMapCanvas>(canvas.gameObject, ("tmp_levelName", Obj("LevelName", canvas, typeof(TextMeshProUGUI), typeof(Animator)).GetComponent<TextMeshProUGUI>()),
                ("settingsMenuScript", sms), ("HubMinimap", Obj("HubMinimap", canvas)), ("FinaleTimer", FinaleTimerGO));
        }

        protected void Steam()
        {
            var steam = Obj("Steam");
            Add<SteamWorksObjectScript>(steam, ("SteamBehaviour", C<SteamworksBehaviour>("Behaviour", steam.transform)));
        }

        /// <summary>
        /// A boundary prefab: a box of 22 × 1 × 2 scaled by 0.05 on the given layer; only the Floor
        /// boundary gets BoundaryProperties and a Glow child.
        /// </summary>
        GameObject Edge(string name, int layer, bool script)
        {
            var go = Obj(name, Assets, typeof(SpriteRenderer));
            go.AddComponent<BoxCollider>().size = new Vector3(22f, 1f, 2f);
            go.layer = layer;
            go.transform.localScale = Vector3.one * 0.05f;
            if (script) { go.AddComponent<BoundaryProperties>(); C<SpriteRenderer>("Glow", go.transform); }
            return go;
        }

        /// <summary>
        /// A cube level prefab, its faces linked as PlaneManager links them (boundary i of a face lies
        /// toward neighbour i) and turned so that on face 0 a grid's -x is down and -y is right.
        /// The player stands on face 0's floor.
        /// </summary>
        protected LevelSO Level(string name, Action<Transform[]> fill = null)
        {
            var pm = Obj(name, Assets, typeof(AudioSource));
            // Every face turn is composed after the base turn q of 90° about z, so face 0 is q
            // alone and the other five are q times a quarter or half turn.
            var q = Quaternion.Euler(0, 0, 90);
            var rotations = new[] { q, q * Quaternion.Euler(0, -90, 0), q * Quaternion.Euler(90, 0, 0), q * Quaternion.Euler(0, 90, 0), q * Quaternion.Euler(-90, 0, 0), q * Quaternion.Euler(0, 180, 0) };
            var grids = new Transform[6];
            var planes = new List<GameObject>();
            for (int i = 0; i < 6; i++)
            {
                var plane = Obj("Plane" + i, pm.transform, typeof(PlaneProperties));
                plane.transform.localRotation = rotations[i];
                // Each face is pushed half a unit along its own rotated z, so the six faces close
                // a unit cube around the level's origin; face 0 sits at (0, 0, 0.5).
                plane.transform.localPosition = rotations[i] * new Vector3(0, 0, 0.5f);
                grids[i] = Obj("Grid", plane.transform, typeof(Grid)).transform;
                grids[i].localScale = Vector3.one * 0.05f;
                planes.Add(plane);
            }
            // The player lives in face 0's grid, so its local position, and later every StandAt,
            // is in that grid's scaled cell units.
            var player = Obj("Player", grids[0], typeof(Rigidbody), typeof(RoundedBoxMesh), typeof(AudioSource), typeof(AudioSource));
            player.layer = L("Player");
            player.tag = "Player";
            Obj("Sprite", player.transform, typeof(Animator), typeof(SpriteRenderer));
            var p = Add<Player>(player, ("Shadow", Obj("Shadow", Assets, typeof(SpriteRenderer))), ("PiloRightHand", Obj("RightHand", player.transform)),
                ("PiloLeftHand", Obj("LeftHand", player.transform)), ("grabLength", 0.05f), ("iceSlideDelayThreshold", 0.1f),
                ("iceSlideGravityDelayThreshold", 0.1f), ("deactivateGravityHint", 99));
            p.transform.localPosition = new Vector3(-9.52f, -0.5f, 0f);
            // fill runs after the player exists and before PlaneManager is added, so whatever it
            // places on the grids is already there when PlaneManager takes the faces.
            fill?.Invoke(grids);

            Add<PlaneManager>(pm, ("isPlatonicSolid", true), ("regularSidesNum", 4), ("AllPlanesGameObjects", planes),
                ("boundaryPrefab", Edge("Boundary", L("Floor"), true)), ("objectBoundaryPrefab", Edge("ObjectBoundary", L("ObjectBoundary"), false)));
            // The LevelSO uses the name both as its asset name and its display name; the loaded
            // copy shows up in the tests as name followed by "(Clone)".
            var so = ScriptableObject.CreateInstance<LevelSO>();
            so.name = name; so.levelDisplayName = name; so.levelObject = pm;
            return so;
        }

        /// <summary>A tilemap on the Floor layer with these cells.</summary>
        protected Tilemap Tiles(Transform grid, string name, TileBase tile, params (int x, int y)[] cells)
        {
            // Each cell goes in at z 0; a cell listed twice just holds the same tile.
            var tm = Obj(name, grid, typeof(Tilemap), typeof(TilemapRenderer)).GetComponent<Tilemap>();
            tm.gameObject.layer = L("Floor");
            foreach (var (x, y) in cells) tm.SetTile(new Vector3Int(x, y, 0), tile);
            return tm;
        }
        /// <summary>Wall tiles whose BlockProperties builds the colliders.</summary>
        protected BlockProperties Walls(Transform grid, string name, params (int x, int y)[] cells)
        {
            // The first call builds the shared BoxEffects holder and the hint creator with its
            // glow prefab, all under Assets.
            if (effects == null)
            {
                effects = Obj("BoxEffects", Assets);
                C<Tilemap>("Blocks", effects.transform);
                var glow = Obj("GlowHint", Assets, typeof(BoundaryHint));
                C<SpriteRenderer>("Glow", glow.transform);
                hints = Obj("BoundaryHintCreator", Assets);
                Add<BoundaryHintCreator>(hints, ("GlowHintPrefab", glow));
            }
            return Add<BlockProperties>(Tiles(grid, name, Wall, cells).gameObject, ("BoxEffects", effects), ("BoundaryHintCreatorObject", hints));
        }

        /// <summary>
        /// LevelA gets the fill and LevelB stays empty; the 0.1 s wait lets the game open the first
        /// prehub level before the test goes on.
        /// </summary>
        protected void Start(Action<Transform[]> fill = null)
        {
            BuildGame(Level("LevelA", fill), Level("LevelB"));
            Activate();
            Frames(0.1f);
        }
        protected void StandAt(float x, float y) => Player.transform.localPosition = new Vector3(x, y, 0f);
        /// <summary>
        /// Presses the key for the given time (one 60th by default), releases it, and runs one more
        /// frame so the release is seen before the caller checks.
        /// </summary>
        protected static void Hold(string key, float seconds = 1f / 60f) { Host.Press(key); Frames(seconds); Host.Release(key); Frames(); }
        /// <summary>
        /// Passes when the two points lie less than 0.001 apart and reports both vectors otherwise.
        /// </summary>
        protected static void Near(Vector3 expected, Vector3 actual) => Assert.True(Vector3.Distance(expected, actual) < 1e-3f, expected + " != " + actual);
        /// <summary>
        /// Looked up on each access, so it is null once the level has been removed.
        /// </summary>
        protected PlaneManager PM => UnityEngine.Object.FindObjectOfType<PlaneManager>();
        protected Player Player => UnityEngine.Object.FindObjectOfType<Player>();
    }
}
