using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Rendering;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

namespace Game.Tests
{
    /// <summary>
    /// The game scene's level half, as the D jobs reach it: GameManager, LevelManager with the Level
    /// object (LevelLoader and the gnomonic camera), the level-map canvas, StateManager, and cube
    /// level prefabs kept under an inactive holder, as assets are.
    /// </summary>
    public abstract class LevelScene : Scene
    {
        protected GameManager GM;
        protected LevelManager LM;
        protected LevelLoader Loader;
        protected GnomonicCameraScript Cam;
        protected StateManager SM;
        protected LevelMapCanvas Canvas;
        protected GameObject LevelGO, FinaleTimerGO;
        protected readonly Transform Assets;
        protected readonly Tile Wall, Ice;

        protected LevelScene()
        {
            Assets = Obj("Assets").transform;
            Assets.gameObject.SetActive(false);
            Wall = ScriptableObject.CreateInstance<Tile>();
            Ice = ScriptableObject.CreateInstance<Tile>();
        }

        protected static int L(string name) => LayerMask.NameToLayer(name);
        protected static T Add<T>(GameObject go, params (string f, object v)[] fields) where T : Component
        {
            var c = go.AddComponent<T>();
            foreach (var (f, v) in fields) Set(c, f, v);
            return c;
        }

        /// <summary>Builds the scene; the given levels are the prehub levels the game opens with.</summary>
        protected void BuildGame(params LevelSO[] prehub)
        {
            GM = Obj("GameManager").AddComponent<GameManager>();
            Obj("EventSystem", typeof(EventSystem));
            Obj("SpeedrunClock", typeof(SpeedrunClock));
            var sfx = Obj("SoundEffects");
            Obj("Win0", sfx.transform, typeof(AudioSource)); Obj("Win1", sfx.transform, typeof(AudioSource));
            Add<SoundEffects>(sfx, ("startingVolumes", new List<float>()));
            var steam = Obj("Steam");
            Add<SteamWorksObjectScript>(steam, ("SteamBehaviour", Obj("SteamBehaviour", steam.transform, typeof(HeathenEngineering.SteamworksIntegration.SteamworksBehaviour)).GetComponent<HeathenEngineering.SteamworksIntegration.SteamworksBehaviour>()));
            Obj("NPCEvents", typeof(NPCEvents));
            SM = Obj("StateManager").AddComponent<StateManager>();
            Set(SM, "Moveableblocks", new List<ObjectScript>());
            Set(SM, "gravityBlocks", new List<GravitySwitchState>());
            Obj("LevelNameUI", typeof(Animator)).tag = "LevelNameUI";
            var levelMap = Obj("LevelMap");
            Obj("HubSkybox", levelMap.transform, typeof(SkyboxScript));

            LevelGO = Obj("Level");
            LevelGO.SetActive(false);
            var camGO = Obj("LevelCamera", LevelGO.transform, typeof(Camera), typeof(AudioSource));
            for (int i = 0; i < 4; i++) Obj("Cam" + i, camGO.transform, typeof(Camera));
            Cam = Add<GnomonicCameraScript>(camGO, ("cameraTransformationSFX", camGO.GetComponent<AudioSource>()));
            Loader = Add<LevelLoader>(Obj("LevelLoader", LevelGO.transform), ("gnomonicCameraScript", Cam), ("globalVolume", Obj("Volume").AddComponent<Volume>()));

            var lmGO = Obj("LevelManager", typeof(AudioSource));
            var skybox = Obj("FloatingSkybox", Assets, typeof(SkyboxScript));
            Image Img(string n) => Obj(n, lmGO.transform, typeof(Image)).GetComponent<Image>();
            GameObject Trans(string n) { var img = Img(n); Add<SwitchMaterial>(img.gameObject, ("imageRef", img)); return img.gameObject; }
            LM = Add<LevelManager>(lmGO,
                ("LoadingFilterImage", Img("LoadingFilter")), ("SceneTransOut", Trans("TransOut")), ("SceneTransIn", Trans("TransIn")),
                ("transMatDefault", new Material((Shader)null)), ("transMatAlt", new Material((Shader)null)),
                ("loadingText", Obj("LoadingText", typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>()));
            Set(LM, "transInImage", LM.transform.Find("TransIn").GetComponent<Image>());
            Set(LM, "transOutImage", LM.transform.Find("TransOut").GetComponent<Image>());
            LM.loadingMessagesLoc = new[] { new LocalizedString(), new LocalizedString(), new LocalizedString() };
            LM.prehubLevels = prehub.ToList();
            LM.hubs = new List<Hub> { new Hub { planes = new List<Plane> { new Plane { levels = new List<LevelSO>() } } } };
            LM.Biomes = new List<Biome> { new Biome() };
            LM.floatingPrefabs = new List<GameObject> { skybox };
            LM.skyboxMaterials = new List<Material> { new Material((Shader)null) };
            LM.LevelMap = levelMap; LM.Level = LevelGO;

            var canvasGO = Obj("LevelMapCanvas");
            var hint = Obj("TMP_NewHints IntroComic", canvasGO.transform, typeof(CustomHintScript));
            hint.SetActive(false);
            var settings = Obj("Settings", canvasGO.transform);
            settings.SetActive(false);
            var sms = settings.AddComponent<SettingsMenuScript>();
            foreach (var b in new[] { "DebugButton", "RunInBackgroundButton", "FullScreenButton", "ScreenTiltButton", "VSyncButton" })
            {
                var button = Obj(b, settings.transform);
                Obj("Label", button.transform); Obj("State", button.transform, typeof(Image));
                Set(sms, b, button);
            }
            FinaleTimerGO = Obj("FinaleTimer", canvasGO.transform, typeof(FinaleTimer));
            Obj("Time", FinaleTimerGO.transform, typeof(TextMeshProUGUI));
            FinaleTimerGO.SetActive(false);
            Canvas = Add<LevelMapCanvas>(canvasGO, ("tmp_levelName", Obj("LevelName", canvasGO.transform, typeof(TextMeshProUGUI), typeof(Animator)).GetComponent<TextMeshProUGUI>()),
                ("settingsMenuScript", sms), ("HubMinimap", Obj("HubMinimap", canvasGO.transform)), ("FinaleTimer", FinaleTimerGO));
        }

        /// <summary>A cube level prefab: six faces of 20 x 20 cells, the player on face 0.</summary>
        protected LevelSO Level(string name, Action<Transform[]> fill = null)
        {
            var pm = Obj(name, Assets, typeof(AudioSource));
            var boundary = Obj("Boundary", Assets, typeof(SpriteRenderer), typeof(BoundaryProperties));
            boundary.AddComponent<BoxCollider>().size = new Vector3(22f, 1f, 2f);
            boundary.layer = L("Floor");
            boundary.transform.localScale = Vector3.one * 0.05f;
            Obj("Glow", boundary.transform, typeof(SpriteRenderer));
            var objectBoundary = Obj("ObjectBoundary", Assets);
            objectBoundary.AddComponent<BoxCollider>().size = new Vector3(22f, 1f, 2f);
            objectBoundary.layer = L("ObjectBoundary");
            objectBoundary.transform.localScale = Vector3.one * 0.05f;

            // Faces linked as PlaneManager links a cube: boundary i of each face (0 left, 1 down, 2 right,
            // 3 up in its grid) lies toward neighbour i, and each face looks outward along its forward.
            // The cube is turned a quarter about z so that edge 0 of face 0 is the world floor: in a
            // grid, -x is down and -y is right.
            var q = Quaternion.Euler(0, 0, 90);
            var rotations = new[] { q, q * Quaternion.Euler(0, -90, 0), q * Quaternion.Euler(90, 0, 0), q * Quaternion.Euler(0, 90, 0), q * Quaternion.Euler(-90, 0, 0), q * Quaternion.Euler(0, 180, 0) };
            var grids = new Transform[6];
            var planes = new List<GameObject>();
            for (int i = 0; i < 6; i++)
            {
                var plane = Obj("Plane" + i, pm.transform, typeof(PlaneProperties));
                plane.transform.localRotation = rotations[i];
                plane.transform.localPosition = rotations[i] * new Vector3(0, 0, 0.5f);
                var grid = Obj("Grid", plane.transform, typeof(Grid));
                grid.transform.localScale = Vector3.one * 0.05f;
                grids[i] = grid.transform;
                planes.Add(plane);
            }
            var player = Obj("Player", grids[0], typeof(Rigidbody), typeof(RoundedBoxMesh), typeof(AudioSource), typeof(AudioSource));
            player.layer = L("Player");
            var sprite = Obj("Sprite", player.transform, typeof(Animator), typeof(SpriteRenderer));
            Obj("RightHand", player.transform); Obj("LeftHand", player.transform);
            var shadow = Obj("Shadow", Assets, typeof(SpriteRenderer));
            var p = Add<Player>(player, ("Shadow", shadow), ("PiloRightHand", player.transform.Find("RightHand").gameObject), ("PiloLeftHand", player.transform.Find("LeftHand").gameObject),
                ("grabLength", 0.05f), ("iceSlideDelayThreshold", 0.1f), ("iceSlideGravityDelayThreshold", 0.1f), ("deactivateGravityHint", 99));
            p.transform.localPosition = new Vector3(-9.52f, -0.5f, 0f);
            fill?.Invoke(grids);

            Add<PlaneManager>(pm, ("isPlatonicSolid", true), ("regularSidesNum", 4), ("AllPlanesGameObjects", planes),
                ("boundaryPrefab", boundary), ("objectBoundaryPrefab", objectBoundary));
            var so = ScriptableObject.CreateInstance<LevelSO>();
            so.name = name; so.levelDisplayName = name; so.levelObject = pm;
            return so;
        }

        /// <summary>A tilemap on the Floor layer with these cells; with BlockProperties it builds walls.</summary>
        protected Tilemap Tiles(Transform grid, string name, TileBase tile, params (int x, int y)[] cells)
        {
            var go = Obj(name, grid, typeof(Tilemap), typeof(TilemapRenderer));
            go.layer = L("Floor");
            var tm = go.GetComponent<Tilemap>();
            foreach (var (x, y) in cells) tm.SetTile(new Vector3Int(x, y, 0), tile);
            return tm;
        }
        protected BlockProperties Walls(Transform grid, string name, params (int x, int y)[] cells)
        {
            var tm = Tiles(grid, name, Wall, cells);
            if (effects == null)
            {
                effects = Obj("BoxEffects", Assets);
                Obj("Blocks", effects.transform, typeof(Tilemap));
                hints = Obj("BoundaryHintCreator", Assets);
                var glow = Obj("GlowHint", Assets, typeof(BoundaryHint));
                Obj("Glow", glow.transform, typeof(SpriteRenderer));
                Set(hints.AddComponent<BoundaryHintCreator>(), "GlowHintPrefab", glow);
            }
            return Add<BlockProperties>(tm.gameObject, ("BoxEffects", effects), ("BoundaryHintCreatorObject", hints));
        }
        GameObject effects, hints;

        protected PlaneManager PM => UnityEngine.Object.FindObjectOfType<PlaneManager>();
        protected Player Player => UnityEngine.Object.FindObjectOfType<Player>();
    }
}
