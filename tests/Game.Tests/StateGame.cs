using System.Collections.Generic;
using System.Linq;
using HeathenEngineering.SteamworksIntegration;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Rendering;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The game scene (build scene 2) as far as saving, loading and restarting reach it: the
    /// managers, the lobby (level map with two hubs of six planes, Pilo, its camera and two wooden
    /// blocks), the level view with its loader, the hub canvas with the pause menu and the restart
    /// ring, and the UICamera that opens the pause menu.
    /// </summary>
    public abstract class StateGame : Scene
    {
        protected GameManager gm;
        protected StateManager sm;
        protected LevelManager lm;
        protected LevelLoader loader;
        protected PlayerLevelMap plm;
        protected GameObject levelMap, level;
        protected ObjectScript[] blocks;
        protected RuinLevelPortal[] portals;
        protected RestartUI ring;
        protected SpeedrunClock clock;
        protected SettingsMenuScript settings;
        protected GameObject timer;
        protected LevelSO[] prehub;
        protected LevelSO hubLevelA, hubLevelB, hubLevelC;
        /// <summary>
        /// Created once and inactive, so templates under it do not run Awake or Update while they
        /// wait to be copied.
        /// </summary>
        GameObject prefabs;

        // The story variables the dialogue database would hold (the stand-in has none).
        protected StateGame()
        {
            foreach (var name in new[] { "CurrentAqua", "CurrentMiner", "CurrentStranger", "CurrentArchaeologist" })
                PixelCrushers.DialogueSystem.DialogueLua.SetVariable(name, 0);
        }

        protected GameObject Prefab(string name, params System.Type[] components)
        {
            // Deactivated before any child is added, so no template wakes even for a moment.
            if (prefabs == null) { prefabs = new GameObject("Prefabs"); prefabs.SetActive(false); }
            return Obj(name, prefabs.transform, components);
        }

        protected static LevelSO Level(string name, GameObject levelObject)
        {
            var so = ScriptableObject.CreateInstance<LevelSO>();
            so.name = name; so.levelDisplayName = name; so.levelObject = levelObject;
            return so;
        }

        static Sprite Art() => Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
        protected static T With<T>(GameObject go) where T : Component => go.GetComponent<T>();
        protected Button PauseButton(string name) => Get<GameObject>(settings, name).GetComponent<Button>();

        /// <summary>Builds the scene in slot `slot`; the root stays inactive until Activate.</summary>
        protected void BuildGame(int slot = 2)
        {
            gm = With<GameManager>(Obj("GameManager", typeof(GameManager)));
            // Saves and loads in this scene go to this slot.
            With<GlobalInputManager>(Obj("GlobalInputManager", typeof(GlobalInputManager))).SaveNumber = slot;
            Obj("EventSystem", typeof(EventSystem));
            MusicPlayer(Obj("AudioManager"));
            clock = With<SpeedrunClock>(Obj("SpeedrunClock", typeof(SpeedrunClock)));
            foreach (var f in new[] { "OverallTimer", "SubTimer" }) Set(clock, f, Obj(f, clock.transform));
            foreach (var f in new[] { "OverallTimerText1", "OverallTimerText2", "SubTimerText" }) Set(clock, f, With<TextMeshProUGUI>(Obj(f, clock.transform, typeof(TextMeshProUGUI))));
            var sfx = Obj("SoundEffects", typeof(SoundEffects), typeof(AudioSource), typeof(AudioSource));
            // Empty, so SoundEffects has no starting volumes to restore.
            With<SoundEffects>(sfx).startingVolumes = new List<float>();

            Story();

            var steam = Obj("Steamworks", typeof(SteamWorksObjectScript));
            Set(With<SteamWorksObjectScript>(steam), "SteamBehaviour", With<SteamworksBehaviour>(Obj("SteamBehaviour", steam.transform, typeof(SteamworksBehaviour))));

            // Before the lobby: its switches register with StateManager as they wake.
            sm = With<StateManager>(Obj("StateManager", typeof(StateManager)));
            // Moveableblocks is set later, once the blocks exist.
            Set(sm, "gravityBlocks", new List<GravitySwitchState>());

            // The prehub levels' goal orbs lead on to the next level; the last one's, as the ruins', to the lobby.
            var levelPrefab = LevelPrefab(Prefab("Levels").transform);
            // The copy sits beside the original under the inactive root. Only the copy has goToHub
            // turned off.
            var onward = Object.Instantiate(levelPrefab, levelPrefab.transform.parent);
            Set(onward.GetComponentInChildren<GoalOrb>(true), "goToHub", false);
            // "Prehub 1" to "Prehub 4" share the onward copy and "Prehub 5" uses the original.
            prehub = Enumerable.Range(1, 5).Select(i => Level("Prehub " + i, i < 5 ? onward : levelPrefab)).ToArray();
            hubLevelA = Level("Ruin A", levelPrefab);
            hubLevelB = Level("Ruin B", levelPrefab);
            hubLevelC = Level("Ruin C", levelPrefab);

            // Lobby: two hubs of six planes in a row, hub 2 ten units up, named as the minimap expects.
            levelMap = Obj("LevelMap");
            for (int i = 0; i < 12; i++)
            {
                // Both sides of the first + are ints, so it adds before the string joins. For
                // example, i = 7 gives "2-2" at (1, 10, 0).
                var grid = Obj(1 + i / 6 + "-" + (i % 6 + 1), levelMap.transform, typeof(HubPlane));
                grid.tag = "LevelMap";
                grid.transform.position = new Vector3(i % 6, i / 6 * 10, 0);
            }
            var camera = Obj("LevelMapCamera", levelMap.transform, typeof(Camera), typeof(GnomonicCameraScriptLevelMap), typeof(AudioSource));
            With<GnomonicCameraScriptLevelMap>(camera).cameraTransformationSFX = With<AudioSource>(camera);
            var pilo = Obj("PlayerLevelMap", levelMap.transform, typeof(AudioSource), typeof(AudioSource), typeof(AudioSource),
                typeof(Rigidbody), typeof(RoundedBoxMesh), typeof(MeshFilter), typeof(PlayerLevelMap));
            Obj("Sprite", pilo.transform, typeof(SpriteRenderer), typeof(Animator));
            Obj("Shadow", pilo.transform);
            plm = With<PlayerLevelMap>(pilo);
            foreach (var border in new[] { "TopBorder", "BottomBorder", "LeftBorder", "RightBorder" })
                Set(plm, border + "Prefab", Prefab(border, typeof(BoxCollider)));
            plm.HubBoundaryGlow = Prefab("Glow");
            // These lists are indexed by hub. Each start point is the hub offset plus (0.2, -0.3,
            // 0), e.g. (0.2, 9.7, 0) for hub 2.
            Set(plm, "hubOffsets", new List<Vector3> { Vector3.zero, new Vector3(0, 10, 0) });
            Set(plm, "hubPiloStartPoints", new List<Vector3> { new Vector3(0.2f, -0.3f, 0), new Vector3(0.2f, 9.7f, 0) });
            Set(plm, "hubStartGravityVectors", new List<Vector3> { Vector3.down, Vector3.down });
            // Ruins A and B stand on plane 1-1 at x = ±0.3 and ruin C on plane 1-2, matching the
            // planes in lm.hubs.
            portals = new[] { Portal(hubLevelA, 0, 0.3f), Portal(hubLevelB, 0, -0.3f), Portal(hubLevelC, 1, 0) };
            blocks = new[] { Block(1, new Vector3(1.2f, 0.1f, 0)), Block(0, new Vector3(2.3f, -0.2f, 0)) };

            Set(sm, "Moveableblocks", blocks.ToList());

            // Level view, shown while in a level.
            level = Hidden(Obj("Level"));
            loader = LevelView(level.transform);

            var skyPrefab = Prefab("Skybox", typeof(SkyboxScript));
            Obj("Skybox", typeof(SkyboxScript));
            var lmGo = Obj("LevelManager", typeof(AudioSource));
            Obj("OtherPlanesEffects", typeof(OtherPlanesEffects));
            HubCanvas();
            lm = lmGo.AddComponent<LevelManager>();
            lm.prehubLevels = prehub.ToList();
            // Hub 1 has two planes (A and B, then C); hub 2 has one plane with no levels.
            lm.hubs = new List<Hub> { new Hub { hubName = "Hub 1", planes = new List<Plane> {
                new Plane { levels = new List<LevelSO> { hubLevelA, hubLevelB } }, new Plane { levels = new List<LevelSO> { hubLevelC } } } },
                new Hub { hubName = "Hub 2", planes = new List<Plane> { new Plane() } } };
            lm.Biomes = new List<Biome> { new Biome { biomeType = BiomeType.Temple } };
            lm.floatingPrefabs = new List<GameObject> { skyPrefab };
            lm.skyboxMaterials = new List<Material> { new Material((Shader)null) };
            lm.LevelMap = levelMap; lm.Level = level;
            // Three loading messages, each an empty localized string.
            lm.loadingMessagesLoc = Enumerable.Range(0, 3).Select(_ => new LocalizedString()).ToArray();
            Set(lm, "loadingText", With<TextMeshProUGUI>(Obj("LoadingText", typeof(TextMeshProUGUI))));
            Set(lm, "LoadingFilterImage", With<Image>(Obj("LoadingFilter", typeof(Image))));
            // The level manager and both switchers share the same two material instances.
            Material matDefault = new Material((Shader)null), matAlt = new Material((Shader)null);
            Set(lm, "transMatDefault", matDefault);
            Set(lm, "transMatAlt", matAlt);
            foreach (var side in new[] { "Out", "In" })
            {
                var trans = Obj("SceneTrans" + side, typeof(Image), typeof(SwitchMaterial));
                Set(lm, "SceneTrans" + side, trans);
                Set(lm, "trans" + side + "Image", With<Image>(trans));
                var switcher = With<SwitchMaterial>(trans);
                Set(switcher, "imageRef", With<Image>(trans));
                Set(switcher, "defaultMaterial", matDefault);
                Set(switcher, "altMaterial", matAlt);
            }
        }

        /// <summary>StoryEvents and NPCManager with three variants of each hub NPC, which GameManager shows on hub entry.</summary>
        internal static void Story()
        {
            Obj("StoryEvents", typeof(StoryEvents));
            var npcs = With<NPCManager>(Obj("NPCManager", typeof(NPCManager)));
            foreach (var kind in new[] { "HubArchaeologists", "HubAquas", "HubStrangers", "HubMiners" })
                Set(npcs, kind, Enumerable.Range(0, 3).Select(i => Obj(kind + i, npcs.transform)).ToArray());
            Set(npcs, "finalTextLog", Obj("FinalTextLog", npcs.transform));
        }

        /// <summary>The level view under `level`: the loader and its gnomonic camera, with the camera's four others.</summary>
        internal static LevelLoader LevelView(Transform level)
        {
            var loader = With<LevelLoader>(Obj("LevelLoader", level, typeof(LevelLoader), typeof(Volume)));
            Set(loader, "globalVolume", With<Volume>(loader.gameObject));
            var levelCamera = Obj("LevelCamera", level, typeof(Camera), typeof(AudioSource), typeof(GnomonicCameraScript));
            // The four extra cameras sit as children of the level camera.
            for (int i = 0; i < 4; i++) Obj("OtherCamera" + i, levelCamera.transform, typeof(Camera));
            loader.gnomonicCameraScript = With<GnomonicCameraScript>(levelCamera);
            loader.gnomonicCameraScript.cameraTransformationSFX = With<AudioSource>(levelCamera);
            return loader;
        }

        /// <summary>A level prefab under `prefabs`: a cube of six faces under a PlaneManager, Pilo (Player) and a goal orb on face 0.</summary>
        internal static GameObject LevelPrefab(Transform prefabs)
        {
            var root = Obj("LevelObject", prefabs, typeof(AudioSource), typeof(PlaneManager));
            var pm = With<PlaneManager>(root);
            // Four sides per face on a regular solid make a cube; sideDist 1 matches the faces
            // placed half a unit from the centre.
            pm.isPlatonicSolid = true; pm.regularSidesNum = 4; pm.sideDist = 1f;
            foreach (var kind in new[] { "boundaryPrefab", "objectBoundaryPrefab" })
            {
                var edge = Obj(kind, prefabs, typeof(BoxCollider), typeof(SpriteRenderer), typeof(BoundaryProperties));
                Obj("Glow", edge.transform, typeof(SpriteRenderer));
                Set(pm, kind, edge);
            }
            // Face i is Plane i at normal × 0.5, e.g. Plane1 at (0, -0.5, 0).
            var normals = new[] { Vector3.back, Vector3.down, Vector3.right, Vector3.up, Vector3.left, Vector3.forward };
            pm.AllPlanesGameObjects = normals.Select((n, i) =>
            {
                var face = Obj("Plane" + i, root.transform, typeof(PlaneProperties));
                Obj("Grid", face.transform);
                // Vertical faces use forward as their up vector, since an up vector parallel to
                // the look direction gives no defined rotation.
                face.transform.SetPositionAndRotation(n * 0.5f, Quaternion.LookRotation(-n, n.y == 0 ? Vector3.up : Vector3.forward));
                return face;
            }).ToList();
            // Child 0 of face 0 is its Grid; the orb and the player both sit on it.
            var orb = Obj("GoalOrb", pm.AllPlanesGameObjects[0].transform.GetChild(0), typeof(BoxCollider));
            orb.GetComponent<BoxCollider>().isTrigger = true;
            Obj("Inner", orb.transform);
            var goal = orb.AddComponent<GoalOrb>();
            Set(goal, "boxCollider", With<BoxCollider>(orb));
            Set(goal, "meshR1", With<MeshRenderer>(Obj("Mesh1", orb.transform, typeof(MeshRenderer))));
            Set(goal, "meshR2", With<MeshRenderer>(Obj("Mesh2", orb.transform, typeof(MeshRenderer))));
            var player = Obj("Player", pm.AllPlanesGameObjects[0].transform.GetChild(0),
                typeof(AudioSource), typeof(AudioSource), typeof(Rigidbody), typeof(RoundedBoxMesh), typeof(SphereCollider), typeof(Player));
            player.tag = "Player";
            player.layer = LayerMask.NameToLayer("Player");
            Obj("Sprite", player.transform, typeof(SpriteRenderer), typeof(Animator));
            return root;
        }

        /// <summary>A ruin portal to `so`, standing on hub plane `grid`.</summary>
        RuinLevelPortal Portal(LevelSO so, int grid, float x)
        {
            // The first 12 children of the level map are the planes, so grid is a plane index from
            // 0 to 11.
            var go = Obj("Portal " + so.name, levelMap.transform.GetChild(grid), typeof(MeshRenderer));
            go.transform.localPosition = new Vector3(x, 0.2f, 0);
            TextMeshPro Text(string n)
            {
                var t = new GameObject(n, typeof(RectTransform));
                t.transform.SetParent(go.transform, false);
                return t.AddComponent<TextMeshPro>();
            }
            var portal = go.AddComponent<RuinLevelPortal>();
            portal.levelSOLevel = so;
            portal.levelInfoText = Text("Tag"); portal.levelInfoSubtext = Text("Name"); portal.buttonPrompt = Text("Prompt");
            portal.tickObject = Obj("Tick", go.transform);
            return portal;
        }

        ObjectScript Block(int id, Vector3 position)
        {
            var go = Obj("MoveableBlock" + id, levelMap.transform, typeof(Rigidbody), typeof(RoundedBoxMesh), typeof(ObjectScript));
            go.transform.position = position;
            Obj("ObjectSprite", go.transform, typeof(SpriteRenderer));
            var block = With<ObjectScript>(go);
            Set(block, "BlockID", id);
            return block;
        }

        /// <summary>
        /// The hub canvas: the HUD (which Escape hides while paused), level title, hub minimap, the
        /// pause menu of MenuScene (closed), finale timer and credits (hidden), and the UICamera.
        /// </summary>
        void HubCanvas()
        {
            var canvas = Obj("LevelMapCanvas", typeof(Canvas), typeof(GraphicRaycaster), typeof(AudioSource));
            Obj("HUD", canvas.transform);
            var title = Obj("LevelName", canvas.transform, typeof(TextMeshProUGUI), typeof(Animator));
            title.tag = "LevelNameUI";
            Obj("TMP_NewHints IntroComic", canvas.transform, typeof(TextMeshProUGUI), typeof(CustomHintScript)).SetActive(false);
            settings = MenuScene.BuildSettings(canvas.transform, Art(), Art());
            timer = Obj("FinaleTimer", canvas.transform, typeof(FinaleTimer));
            Set(With<FinaleTimer>(timer), "timerText", With<TextMeshProUGUI>(Obj("Time", timer.transform, typeof(TextMeshProUGUI))));
            var credits = Obj("Credits", canvas.transform);
            credits.SetActive(false);
            var ui = With<UICamera>(Obj("UICamera", typeof(AudioSource), typeof(UICamera)));
            ui.Canvas = canvas;
            Set(ui, "settingsTransform", settings.transform);
            var restart = Obj("RestartUI", canvas.transform, typeof(RestartUI), typeof(AudioSource));
            ring = With<RestartUI>(restart);
            // Each part has its own maximum alpha: 0.9, 0.85, ... 0.5.
            var parts = new[] { "SmallCircle", "LargeCircle", "BlackCircle", "GreenLoop", "VioletLoop", "RestartProgress", "LeaveProgress", "RestartIcon", "LeaveIcon" };
            // Each field is named after its part plus "_MaxAlpha"; i = 0 gives 0.9 and i = 8 gives
            // 0.5.
            for (int i = 0; i < parts.Length; i++)
            {
                Set(ring, parts[i], With<Image>(Obj(parts[i], restart.transform, typeof(Image))));
                Set(ring, parts[i] + "_MaxAlpha", 0.9f - 0.05f * i);
            }
            foreach (var list in new[] { "RestartProgressSprites", "LeaveProgressSprites", "RestartIconSprites", "LeaveIconSprites" })
                Set(ring, list, new List<Sprite> { Art(), Art() });
            var lmc = canvas.AddComponent<LevelMapCanvas>();
            Set(lmc, "tmp_levelName", With<TextMeshProUGUI>(title));
            // Set returns its target, which lets the calls chain.
            Set(Set(Set(lmc, "settingsMenuScript", settings), "FinaleTimer", timer), "ScrollingCredits", credits);
            Set(lmc, "HubMinimap", Minimap(canvas.transform));
        }

        /// <summary>The minimap of hubs 1 and 2: six plane tiles each, each with its inner image.</summary>
        internal static GameObject Minimap(Transform canvas)
        {
            RectTransform Rect(string n, Transform p, System.Type t = null)
            {
                var r = new GameObject(n, typeof(RectTransform));
                r.transform.SetParent(p, false);
                r.AddComponent(t ?? typeof(Image));
                return (RectTransform)r.transform;
            }
            var go = Rect("HubMinimap", canvas, typeof(HubMinimap)).gameObject;
            var mini = With<HubMinimap>(go);
            // The nested type is not public. The list is built as List<HubUI> so it matches the
            // field's type.
            var uiType = typeof(HubMinimap).GetNestedType("HubUI", System.Reflection.BindingFlags.NonPublic);
            var uis = (System.Collections.IList)System.Activator.CreateInstance(typeof(List<>).MakeGenericType(uiType));
            for (int h = 1; h <= 2; h++)
            {
                // true allows the type's non-public constructor.
                var ui = System.Activator.CreateInstance(uiType, true);
                var hub = Rect("Hub" + h, go.transform);
                Set(ui, "hub", hub); Set(ui, "hubName", "Hub " + h);
                Set(ui, "GridBGRectTransform", Rect("GridBG", hub)); Set(ui, "RotationRectTransform", Rect("Rotation", hub));
                Set(ui, "PlaneRectTransforms", Enumerable.Range(1, 6).Select(i => { var r = Rect("Plane" + i, hub); Rect("Inner", r); return r; }).ToList());
                uis.Add(ui);
            }
            Set(mini, "hubUIs", uis);
            // The rects it resizes as the pause menu opens and closes.
            Set(Set(mini, "mapRT", go.transform.GetChild(0)), "headerRT", go.transform.GetChild(0).GetChild(0));
            Set(mini, "inputManager", ScriptableObject.CreateInstance<typography.InputManager>());
            foreach (var n in new[] { "HeaderText", "TeleportConfirmText", "TeleportCancelText" }) Set(mini, n, With<TextMeshProUGUI>(Obj(n, go.transform, typeof(TextMeshProUGUI))));
            foreach (var n in new[] { "KeyboardPrompts", "XBoxPrompts", "PlaystationPrompts" }) Set(mini, n, new List<string> { "Enter", "Esc" });
            foreach (var n in new[] { "Arrow_L_Prompt", "Arrow_R_Prompt" }) Set(mini, n, With<Image>(Rect(n, go.transform).gameObject));
            foreach (var n in new[] { "TeleportPrompt", "Lock", "TeleportButton", "CancelButton" }) Set(mini, n, Hidden(Obj(n, go.transform)));
            return go;
        }

        /// <summary>Ruin C becomes the finale: its own copy of the level, holding the finale orb, and the Crumbling the orb stops.</summary>
        protected FinaleGoalOrb Finale()
        {
            // Only ruin C's level object is replaced with a copy, so the shared prefab under the
            // other levels gets no finale orb.
            var finale = hubLevelC.levelObject = Object.Instantiate(hubLevelC.levelObject, hubLevelC.levelObject.transform.parent);
            // Child 0 of child 0 is Plane0's Grid, where the orb sits next to the level's goal
            // orb.
            var orb = Obj("FinaleGoalOrb", finale.transform.GetChild(0).GetChild(0), typeof(FinaleGoalOrb));
            Obj("Spin", orb.transform);
            Obj("Crumbling", typeof(Crumbling));
            return With<FinaleGoalOrb>(orb);
        }

        /// <summary>Starts the game in the first prehub level and plays through the prehub levels left, touching each goal orb.</summary>
        protected void ToLobby(System.Action inFirstLevel = null)
        {
            Activate();
            Frames(0.2f);
            inFirstLevel?.Invoke();
            // The count is read once, so the list shrinking as levels finish does not cut the loop
            // short. There is one touch per level unplayed when the loop begins.
            for (int i = gm.unplayedPrehubLevels.Count; i > 0; i--) TouchGoal();
            Frames(0.4f);
        }

        /// <summary>The player touches the level's goal orb; 0.6 s pass.</summary>
        protected void TouchGoal()
        {
            // SendMessage reaches OnTriggerEnter by name, whatever its access, and hands it the
            // player's collider as physics contact would.
            Object.FindObjectOfType<GoalOrb>().SendMessage("OnTriggerEnter", Object.FindObjectOfType<Player>().GetComponent<Collider>());
            Frames(0.6f);
        }

        protected static void Near(Vector3 expected, Vector3 actual) =>
            Assert.True(Vector3.Distance(expected, actual) < 1e-4f, $"expected {expected}, got {actual}");

        protected static void NoExceptions()
        {
            // Exceptions are logged with this prefix; all of them are reported together in one
            // failure.
            var thrown = Host.Log.Where(l => l.StartsWith("Exception: ")).ToList();
            if (thrown.Count > 0) Assert.Fail(string.Join("\n", thrown));
        }
    }
}
