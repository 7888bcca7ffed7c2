/*
 * Switches the scene between the hub level map and a single level, and keeps the hub's skybox and
 * music in step with the player's current plane. After Start, level data is filled through the
 * GameManager. Update then fades out a black loading filter, starts the speedrun clocks and sets
 * forceBiomeCheck. That flag makes Update find the current plane and pass it to TryChangeBiome,
 * which swaps the floating skybox prefab, the skybox material and the background song. EnterLevel
 * and ExitLevel toggle the LevelMap and Level objects along with the GameManager's inLevel,
 * inHubLevel and inHub flags. Screen wipes run in one coroutine slot over two shader materials
 * whose _Alpha sweeps between -0.4 and 1.4.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;
using UnityEngine.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Rendering.Universal;

public class LevelManager : MonoBehaviour
{
    public List<LevelSO> prehubLevels;
    /// <summary>
    /// Tree of hub, then plane, then level; its index order defines both the tags built by
    /// GetLevelTag and the previous and next order used by the Fetch methods.
    /// </summary>
    public List<Hub> hubs = new List<Hub>();
    /// <summary>
    /// Indexed by casting BiomeType to int, and TryChangeBiome casts indices back, so list order
    /// must match the enum order.
    /// </summary>
    public List<Biome> Biomes = new List<Biome>();
    /// <summary>
    /// Indexed by a biome's skyboxID, like skyboxMaterials, so the two lists must line up entry for
    /// entry.
    /// </summary>
    public List<GameObject> floatingPrefabs;
    public List<Material> skyboxMaterials;
    public GameObject LevelMap, Level;
    public BiomeType currentBiome;
    /// <summary>
    /// Set by PopulateLevelDatas; Update fades the loading filter over the 0.5 s after
    /// levelsLoadedTime.
    /// </summary>
    private bool levelsLoaded;
    private float levelsLoadedTime;
    private GameObject levelMapObj;
    /// <summary>
    /// While true, Update resolves the current plane each frame until it succeeds. TryChangeBiome
    /// then applies the biome even if it has not changed.
    /// </summary>
    public bool forceBiomeCheck = false;
    /// <summary>
    /// Set by RefreshHubBiome in place of wiring the PlayerLevelMap's skybox reference at once;
    /// this class never reads or clears it.
    /// </summary>
    [HideInInspector] public bool delayedPlmSkyboxRef;
    private PlayerLevelMap plm;
    private LevelMapCanvas levelMapCanvas;
    private HubMinimap hubMinimap;
    private List<CustomHintScript> Allhints;
    private SpeedrunClock speedrunClock;

    [Header("UI")]
    [SerializeField] private Image LoadingFilterImage;
    /// <summary>
    /// Cycled by UpdateLoadingText; it must not be empty, since the modulo there would divide by
    /// zero.
    /// </summary>
    public LocalizedString[] loadingMessagesLoc = new LocalizedString[3];
    [SerializeField] private TextMeshProUGUI loadingText;
    [SerializeField] private GameObject SceneTransOut, SceneTransIn;
    [SerializeField] private Image transInImage, transOutImage;
    [SerializeField] private Color defaultColour, altColour;
    [SerializeField] private Material transMatDefault, transMatAlt;
    /// <summary>
    /// Start as the transition Images' own materials; after setTransition both point to the same
    /// shared default or alt material.
    /// </summary>
    private Material SceneTransOutMat, SceneTransInMat;
    private float startTime;
    public bool loadingFilterRemoved, sceneTransitioning;

    SwitchMaterial outSwitcher, inSwitcher;

    // Shader
    [Header("Shader")]
    private int _alphaAmount = Shader.PropertyToID("_Alpha");
    /// <summary>
    /// One slot for all three wipes, so starting any wipe stops the one still running.
    /// </summary>
    private Coroutine SceneTransitionCoroutine;
    private float _transitionTime = 0.4f;
    /// <summary>
    /// Picks the alt colour and material in setTransition.
    /// </summary>
    public bool isSpecialOrbRef = false;

    [HideInInspector] public GameObject spawnedSkybox;

    // Audio
    [Header("Audio")]
    private AudioSource audioSource;
    [SerializeField] private AudioClip EnterLevelSFX, ExitLevelSFX, CompleteLevelSFX;
    /// <summary>
    /// Base volume captured once in Awake, so each play scales the same base by the AudioManager
    /// multiplier rather than compounding.
    /// </summary>
    private float originalSFXVolume;

    /// <summary>
    /// Caches scene references and shows the loading filter at once; the scene must contain a
    /// SkyboxScript or reading its gameObject throws.
    /// </summary>
    void Awake()
    {
        LoadingFilterImage.gameObject.SetActive(true);
        SceneTransOutMat = SceneTransOut.GetComponent<Image>().material;
        SceneTransInMat = SceneTransIn.GetComponent<Image>().material;
        Allhints = new List<CustomHintScript>();
        levelMapCanvas = FindObjectOfType<LevelMapCanvas>();
        hubMinimap = FindObjectOfType<HubMinimap>();
        spawnedSkybox = FindObjectOfType<SkyboxScript>().gameObject;
        levelMapObj = GameObject.Find("LevelMap");
        plm = FindObjectOfType<PlayerLevelMap>();
        // Passing true includes inactive objects, so the clock is found even while it is disabled.
        speedrunClock = FindObjectOfType<SpeedrunClock>(true);

        audioSource = GetComponent<AudioSource>();
        originalSFXVolume = audioSource.volume;
    }

    private void Start()
    {
        // Delayed 0.05 s; until it runs, levelsLoaded stays false and Update keeps cycling the
        // loading text.
        Invoke("PopulateLevelDatas", 0.05f);
        outSwitcher = SceneTransOut.GetComponent<SwitchMaterial>();
        inSwitcher = SceneTransIn.GetComponent<SwitchMaterial>();
        Singleton<GameManager>.Instance.AssignLevelManager(this);
        // Reference point for the loading-text cycle in UpdateLoadingText.
        startTime = Time.time;
    }

    /// <summary>
    /// Unity calls this after Awake and before Start, so the references Awake cached are already
    /// set when EnterLevel runs here.
    /// </summary>
    private void OnEnable()
    {
        if (Singleton<GameManager>.Instance.TrySetNextPrehubLevel(false))
        {
            EnterLevel();
        }
    }

    /// <summary>
    /// Calls GameManager.GetLevelsCompleted; nothing it returns is used here.
    /// </summary>
    public void ChangeSongAccordingToLevelsCompleted()
    {
        Singleton<GameManager>.Instance.GetLevelsCompleted();
    }

    /// <summary>
    /// Runs in phases: loading text until data is loaded, a 0.5 s fade, then a single teardown.
    /// After that, any pending biome check runs every frame until it gets its values.
    /// </summary>
    private void Update()
    {
        if (!loadingFilterRemoved)
        {
            if (!levelsLoaded)
            {
                UpdateLoadingText();
            }
            else if (Time.time - levelsLoadedTime < 0.5f)
            {
                // Alpha runs from 1 to 0; for example, 0.25 s after loading the filter is at alpha
                // 0.5.
                LoadingFilterImage.color = Color.Lerp(Color.black, new Color(0f, 0f, 0f, 0f), (Time.time - levelsLoadedTime) / 0.5f);
            }
            else
            {
                // The clocks start and the first biome check is forced only once the filter is
                // fully gone, guarded by loadingFilterRemoved.
                RemoveLoadingFilter();
                loadingFilterRemoved = true;

                speedrunClock.ClockStart();
                Singleton<GlobalInputManager>.Instance.ClockStart();

                Debug.Log("forceBiomeCheck True 1");
                forceBiomeCheck = true;
            }
        }

        if (forceBiomeCheck)
        {
            // oldPlaneName stays empty, so the old biome falls back to Temple; the forced flag
            // still makes TryChangeBiome apply the new biome.
            string oldPlaneName = "", newPlaneName = "";
            bool updateSkybox = true, gotValues = true;

            if (Singleton<GameManager>.Instance.inHub)
            {
                PlayerLevelMap levelMap = FindObjectOfType<PlayerLevelMap>();
                // Without a PlayerLevelMap, gotValues is false, forceBiomeCheck stays set, and the
                // check retries next frame.
                if (levelMap != null) { newPlaneName = levelMap.closestGrid.name; updateSkybox = true; }
                else { gotValues = false; }
            }
            else if (Singleton<GameManager>.Instance.inHubLevel)
            {
                // Keeps the leading characters before the first capital letter, which drops the
                // level letter from a GetLevelTag-style tag: "1-2B" gives "1-2". A tag starting
                // with a capital gives "".
                newPlaneName = Regex.Match(Singleton<GameManager>.Instance.currentLevelTag, @"^[^A-Z]+").Value;
                updateSkybox = false;
            }
            else
            {
                // Neither hub nor hub level means a prehub level, which is mapped to plane "0-1".
                newPlaneName = "0-1";
                updateSkybox = false;
            }

            if (gotValues)
            {
                TryChangeBiome(oldPlaneName, newPlaneName, updateSkybox);
                forceBiomeCheck = false;
            }
        }
    }

    /// <summary>
    /// Called by the Invoke in Start; setting levelsLoaded at the end lets Update begin the filter
    /// fade.
    /// </summary>
    void PopulateLevelDatas()
    {
        Singleton<GameManager>.Instance.PopulateLevelDatas(hubs);

        // When the GameManager reports a prehub level to play, the level view is opened straight
        // away instead of the map.
        if (Singleton<GameManager>.Instance.PopulatePrehubLevelDatas(prehubLevels))
        {
            EnterLevel();
            Singleton<AudioManager>.Instance.ChangeSong(1, 0);    // 프리허브 시작 -> normal music
        }

        levelsLoaded = true;
        levelsLoadedTime = Time.time;
    }

    void RemoveLoadingFilter()
    {
        LoadingFilterImage.gameObject.SetActive(false);
    }

    void UpdateLoadingText()
    {
        // Advances one message slot every 0.01 s, so with three messages the shown text cycles
        // about every 0.03 s; the modulo keeps the index inside the array for any elapsed time.
        // The handler is taken off the chosen entry before it is added again, so each entry holds
        // one StringChanged handler however many frames the levels take to load.
        int i = (int)((Time.time - startTime) / 0.01f) % loadingMessagesLoc.Length;

        loadingMessagesLoc[i].StringChanged -= OnLocalizedStringChanged;
        loadingMessagesLoc[i].StringChanged += OnLocalizedStringChanged;
        loadingMessagesLoc[i].RefreshString();
    }

    void OnLocalizedStringChanged(string localizedText)
    {
        loadingText.text = localizedText;
    }

    /// <summary>
    /// Builds a tag from 1-based hub and plane numbers plus a letter for the level index, so index
    /// 0 is A. For example, hubs[0].planes[1].levels[2] gives "1-2C". A level not in the tree gives
    /// "".
    /// </summary>
    public string GetLevelTag(LevelSO levelSO)
    {
        for (int h = 0; h < hubs.Count; h++)
        {
            for (int p = 0; p < hubs[h].planes.Count; p++)
            {
                for (int l = 0; l < hubs[h].planes[p].levels.Count; l++)
                {
                    if (hubs[h].planes[p].levels[l] == levelSO)
                    {
                        return (h + 1) + "-" + (p + 1) + (((char)(65 + l)).ToString());
                    }
                }
            }
        }

        return "";
    }

    /// <summary>
    /// Hides the map and its minimap, shows the Level object and resets level state; the caller is
    /// expected to have set GameManager.currentLevelSO first.
    /// </summary>
    public void EnterLevel()
    {
        hubMinimap?.CancelTeleport(-1);

        // Entering an unplayed prehub level, the last one included, marks a plain level; otherwise
        // the entered level counts as a hub level. The two flags are always set opposite.
        if (Singleton<GameManager>.Instance.unplayedPrehubLevels.Contains(Singleton<GameManager>.Instance.currentLevelSO))
        {
            Singleton<GameManager>.Instance.inLevel = true;
            Singleton<GameManager>.Instance.inHubLevel = false;
        }
        else
        {
            Singleton<GameManager>.Instance.inHubLevel = true;
            Singleton<GameManager>.Instance.inLevel = false;
        }

        // Each hint is paused for 0.25 s so the switch does not trigger it; the list is dropped
        // once done.
        Allhints = FindObjectsOfType<CustomHintScript>().ToList();
        foreach (var hint in Allhints) { hint.TemporarilyDisableDuringTransition(0.25f); }
        Allhints = null;

        LevelMap.SetActive(false);
        levelMapCanvas.ToggleHubMinimap(false);
        Level.SetActive(true);
        FindObjectOfType<StateManager>().ResetBoolForLevel();
        EventSystem.current.SetSelectedGameObject(null);
        // Frees assets left without references after the view switch.
        Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Plays the enter sound at the base volume times the AudioManager's current SFX multiplier.
    /// </summary>
    public void EnterLevelMusic()
    {
        audioSource.clip = EnterLevelSFX;
        audioSource.volume = originalSFXVolume * Singleton<AudioManager>.Instance.GetSFXMultipliedVolume();
        audioSource.Play();
    }

    /// <summary>
    /// Clears the in-level flags at once, so other code sees the exit right away; the view switch
    /// and the exit sound follow after delay seconds.
    /// </summary>
    public void ExitLevelDelay(float delay)
    {
        Singleton<GameManager>.Instance.inGame = false;
        Singleton<GameManager>.Instance.inLevel = false;
        Singleton<GameManager>.Instance.inHubLevel = false;
        Invoke("ExitLevel", delay);
        Invoke("ExitLevelMusic", delay);
    }

    /// <summary>
    /// Parameterless form that always requests a music refresh.
    /// </summary>
    public void ExitLevel() { ExitLevel(true); }

    /// <summary>
    /// A level flagged refreshHubBiomeAfterExit rebuilds the whole biome; otherwise only the music
    /// is refreshed, and not while a forced biome check is pending, since that check refreshes it
    /// anyway.
    /// </summary>
    public void ExitLevel(bool refreshMusic = true)
    {
        if (Singleton<GameManager>.Instance.currentLevelSO.refreshHubBiomeAfterExit)
        {
            RefreshHubBiome(true, true, true);
        }
        else if (refreshMusic && !forceBiomeCheck)
        {
            RefreshHubMusic();
        }

        // The map-restoring steps run only if the map is hidden; saving, pausing hints and ending
        // the transition happen either way.
        if (!LevelMap.activeSelf)
        {
            plm = FindObjectOfType<PlayerLevelMap>();
            if (plm != null) { plm.MakeBlocksInteractable(); }

            ChangeSongAccordingToLevelsCompleted();
            Singleton<GameManager>.Instance.inGame = true;
            Singleton<GameManager>.Instance.inHub = true;
            var levelNameUIAnimator = GameObject.FindWithTag("LevelNameUI").GetComponent<Animator>();
            levelNameUIAnimator.SetTrigger("Activate");
            // The loaded level is removed through the LevelLoader found as a child of Level.
            Level.transform.Find("LevelLoader").GetComponent<LevelLoader>().RemoveLevel();


            FindObjectOfType<GnomonicCameraScript>().gnomonic = false;
            LevelMap.SetActive(true);
            levelMapCanvas.ToggleHubMinimap(true);
            Level.SetActive(false);
            // Reapplies the lobby state from the save file after the map is active again.
            Singleton<GameManager>.Instance.ApplyLoadedLobbyDataFromSaveFile();
            levelMapCanvas.SetNotInLevel();

            // Closes an open settings menu so the hub does not come back behind it.
            if (FindObjectOfType<SettingsMenuScript>()) { FindObjectOfType<SettingsMenuScript>().Back(); }
            FindObjectOfType<StateManager>().ResetBoolForLevel();
            EventSystem.current.SetSelectedGameObject(null);
        }

        // Schedules a save 0.5 s later.
        Singleton<GameManager>.Instance.CreateSaveFileWithDelay(0.5f, false);
        Allhints = FindObjectsOfType<CustomHintScript>().ToList();
        foreach (var hint in Allhints) { hint.TemporarilyDisableDuringTransition(0.25f); }

        Allhints = null;
        FindObjectOfType<StateManager>().SetInTransition(false);
        Singleton<GameManager>.Instance.CheckIfAllLevelsCompleted();
    }

    public void ExitLevelMusic()
    {
        audioSource.clip = ExitLevelSFX;
        audioSource.volume = originalSFXVolume * Singleton<AudioManager>.Instance.GetSFXMultipliedVolume();
        audioSource.Play();
    }

    /// <summary>
    /// Each of the three entry points marks a transition and then replaces any wipe already
    /// running.
    /// </summary>
    public void SceneFadeOutAndInCoroutine(bool isSpecialOrb)
    {
        sceneTransitioning = true;
        if (SceneTransitionCoroutine != null) { StopCoroutine(SceneTransitionCoroutine); }
        SceneTransitionCoroutine = StartCoroutine(SceneFadeOutAndIn(isSpecialOrb));
    }

    public void SceneFadeOutCoroutine()
    {
        sceneTransitioning = true;
        if (SceneTransitionCoroutine != null) { StopCoroutine(SceneTransitionCoroutine); }
        SceneTransitionCoroutine = StartCoroutine(SceneFadeOut());
    }

    public void SceneFadeInCoroutine()
    {
        sceneTransitioning = true;
        if (SceneTransitionCoroutine != null) { StopCoroutine(SceneTransitionCoroutine); }
        SceneTransitionCoroutine = StartCoroutine(SceneFadeIn());
    }

    /// <summary>
    /// The out wipe sweeps _Alpha from -0.4 to 1.4 over 0.4 s; at 0.2 s it is -0.4 + 1.8 × 0.5 =
    /// 0.5. The screen is then held covered for 0.55 s before the in phase. The isSpecialOrb
    /// argument affects only the in phase; the materials come from setTransition, which reads
    /// isSpecialOrbRef.
    /// </summary>
    IEnumerator SceneFadeOutAndIn(bool isSpecialOrb)
    {
        setTransition();
        SceneTransIn.SetActive(false);
        SceneTransOut.SetActive(true);
        _alphaAmount = Shader.PropertyToID("_Alpha");

        float elapsedTime = 0f;
        if (!isSpecialOrbRef)
        {
            while (elapsedTime < _transitionTime)
            {
                elapsedTime += Time.deltaTime;
                float alpha = Mathf.Lerp(-0.4f, 1.4f, elapsedTime / _transitionTime);
                SceneTransOutMat.SetFloat(_alphaAmount, alpha);
                yield return null;
            }
        }
        else
        {
            while (elapsedTime < _transitionTime)
            {
                elapsedTime += Time.deltaTime;
                float alpha = Mathf.Lerp(-0.4f, 1.4f, elapsedTime / _transitionTime);
                SceneTransOutMat.SetFloat(_alphaAmount, alpha);
                yield return null;
            }
        }
        SceneTransOutMat.SetFloat(_alphaAmount, 1.4f);


        // after transitions, switch to in

        yield return new WaitForSeconds(0.55f);
        // The in wipe runs the same sweep backwards, from 1.4 down to -0.4.
        SceneTransOut.SetActive(false);
        SceneTransIn.SetActive(true);

        _alphaAmount = Shader.PropertyToID("_Alpha");

        elapsedTime = 0f;

        if (!isSpecialOrb)
        {
            while (elapsedTime < _transitionTime)
            {
                elapsedTime += Time.deltaTime;
                float alpha = Mathf.Lerp(1.4f, -0.4f, elapsedTime / _transitionTime);
                SceneTransInMat.SetFloat(_alphaAmount, alpha);
                yield return null;
            }
            SceneTransInMat.SetFloat(_alphaAmount, -0.4f);

            SceneTransIn.SetActive(false);
            sceneTransitioning = false;
        }
        else
        {
            // Special-orb path: the screen stays fully covered for 2.5 s, is then cleared in one
            // step, and hub 1 is activated.
            SceneTransInMat.SetFloat(_alphaAmount, 1.4f);
            yield return new WaitForSeconds(2.5f);
            SceneTransInMat.SetFloat(_alphaAmount, -0.4f);
            SceneTransIn.SetActive(false);
            sceneTransitioning = false;
            FindObjectOfType<PlayerLevelMap>().ActivateHub(1, true);
        }
    }


    /// <summary>
    /// Leaves the screen covered with sceneTransitioning still true; only a later SceneFadeIn or
    /// SceneFadeOutAndIn clears it.
    /// </summary>
    IEnumerator SceneFadeOut()
    {
        setTransition();
        SceneTransIn.SetActive(false);
        SceneTransOut.SetActive(true);
        _alphaAmount = Shader.PropertyToID("_Alpha");

        float elapsedTime = 0f;
        while (elapsedTime < _transitionTime)
        {
            elapsedTime += Time.deltaTime;
            float alpha = Mathf.Lerp(-0.4f, 1.4f, elapsedTime / _transitionTime);
            SceneTransOutMat.SetFloat(_alphaAmount, alpha);
            yield return null;
        }

        SceneTransOutMat.SetFloat(_alphaAmount, 1.4f);
    }

    /// <summary>
    /// Does not call setTransition, so it uses whatever material the last fade-out picked.
    /// </summary>
    IEnumerator SceneFadeIn()
    {
        SceneTransOut.SetActive(false);
        SceneTransIn.SetActive(true);
        _alphaAmount = Shader.PropertyToID("_Alpha");

        float elapsedTime = 0f;

        while (elapsedTime < _transitionTime)
        {
            elapsedTime += Time.deltaTime;
            float alpha = Mathf.Lerp(1.4f, -0.4f, elapsedTime / _transitionTime);
            SceneTransInMat.SetFloat(_alphaAmount, alpha);
            yield return null;
        }
        SceneTransInMat.SetFloat(_alphaAmount, -0.4f);
        SceneTransIn.SetActive(false);
        sceneTransitioning = false;
    }

    /// <summary>
    /// Points both wipe Images and both material fields at the same colour and material, chosen by
    /// isSpecialOrbRef. The SwitchMaterial components are told to match.
    /// </summary>
    public void setTransition()
    {
        if (isSpecialOrbRef)
        {
            transOutImage.color = altColour;
            transInImage.color = altColour;
            SceneTransInMat = transMatAlt;
            SceneTransOutMat = transMatAlt;
            outSwitcher.SwitchToAltTransitionMaterial();
            inSwitcher.SwitchToAltTransitionMaterial();
        }
        else
        {
            transOutImage.color = defaultColour;
            transInImage.color = defaultColour;
            SceneTransInMat = transMatDefault;
            SceneTransOutMat = transMatDefault;
            outSwitcher.SwitchToDefaultTransitionMaterial();
            inSwitcher.SwitchToDefaultTransitionMaterial();
        }
    }

    /// <summary>
    /// True unless the level is hubs[0].planes[0].levels[0]; an empty first hub or plane throws.
    /// </summary>
    public bool NotFirstLevel(LevelSO currentLevelSO)
    {
        return (hubs[0].planes[0].levels[0] != currentLevelSO);
    }

    /// <summary>
    /// The guard keeps FetchPrevLevelSO from stepping back past hub 0. A level missing from the
    /// tree still returns true, and currentLevelSO is set to null.
    /// </summary>
    public bool TrySetPrevHubLevel(LevelSO currentLevelSO)
    {
        if (hubs[0].planes[0].levels[0] != currentLevelSO)
        {
            Singleton<GameManager>.Instance.currentLevelSO = FetchPrevLevelSO(currentLevelSO);
            return true;
        }
        return false;
    }

    public bool TrySetNextHubLevel(LevelSO currentLevelSO)
    {
        // Compares against the last level of the last plane of the last hub, which keeps
        // FetchNextLevelSO from stepping past the final hub.
        if (hubs[hubs.Count - 1].planes[hubs[hubs.Count - 1].planes.Count - 1].levels
            [hubs[hubs.Count - 1].planes[hubs[hubs.Count - 1].planes.Count - 1].levels.Count - 1] != currentLevelSO)
        {
            Singleton<GameManager>.Instance.currentLevelSO = FetchNextLevelSO(currentLevelSO);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Steps back one level. Failing that, it takes the last level of the previous plane, then the
    /// last level of the previous hub's last plane; for example, hubs[1].planes[0].levels[0] gives
    /// the last level of hubs[0]'s last plane.
    /// </summary>
    private LevelSO FetchPrevLevelSO(LevelSO currentLevelSO)
    {
        for (int h = 0; h < hubs.Count; h++)
        {
            for (int p = 0; p < hubs[h].planes.Count; p++)
            {
                for (int l = 0; l < hubs[h].planes[p].levels.Count; l++)
                {
                    if (hubs[h].planes[p].levels[l] == currentLevelSO)
                    {
                        if (l - 1 >= 0)
                        {
                            return hubs[h].planes[p].levels[l - 1];
                        }
                        else
                        {
                            if (p - 1 >= 0)
                            {
                                return hubs[h].planes[p - 1].levels[hubs[h].planes[p - 1].levels.Count - 1];
                            }
                            else
                            {
                                return hubs[h - 1].planes[hubs[h - 1].planes.Count - 1].levels[hubs[h - 1].planes[hubs[h - 1].planes.Count - 1].levels.Count - 1];
                            }
                        }
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Mirrors FetchPrevLevelSO forward: the next level, else the first level of the next plane,
    /// else hubs[h + 1].planes[0].levels[0]. Returns null if the level is not in the tree.
    /// </summary>
    private LevelSO FetchNextLevelSO(LevelSO currentLevelSO)
    {
        for (int h = 0; h < hubs.Count; h++)
        {
            for (int p = 0; p < hubs[h].planes.Count; p++)
            {
                for (int l = 0; l < hubs[h].planes[p].levels.Count; l++)
                {
                    if (hubs[h].planes[p].levels[l] == currentLevelSO)
                    {
                        if (l + 1 < hubs[h].planes[p].levels.Count)
                        {
                            return hubs[h].planes[p].levels[l + 1];
                        }
                        else
                        {
                            if (p + 1 < hubs[h].planes.Count)
                            {
                                return hubs[h].planes[p + 1].levels[0];
                            }
                            else
                            {
                                return hubs[h + 1].planes[0].levels[0];
                            }
                        }
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Any biome whose plane list contains a name claims it, and later biomes override earlier
    /// ones; unmatched names stay Temple. With updateSkybox the refresh uses low-pass and sets the
    /// skybox material now; without it there is no low-pass, no material change, and the
    /// PlayerLevelMap reference is deferred.
    /// </summary>
    public void TryChangeBiome(string oldPlaneName, string newPlaneName, bool updateSkybox = true)
    {
        BiomeType oldBiome = BiomeType.Temple, newBiome = BiomeType.Temple;

        for (int i = 0; i < Biomes.Count; i++)
        {
            if (Biomes[i].GetPlaneNames().Contains(oldPlaneName)) { oldBiome = (BiomeType)i; }
            if (Biomes[i].GetPlaneNames().Contains(newPlaneName)) { newBiome = (BiomeType)i; }
        }

        if (forceBiomeCheck || oldBiome != newBiome)
        {
            currentBiome = newBiome;

            if (updateSkybox) { RefreshHubBiome(true, true); }
            else { RefreshHubBiome(false, false, true); }
        }

    }

    public void RefreshHubBiome(bool lowPass = true, bool updateSkybox = true, bool plmRefDelayed = false)
    {
        var skyboxParent = levelMapObj.transform;
        // The previous floating skybox is destroyed before the new biome's prefab is spawned at
        // the origin under LevelMap.
        if (spawnedSkybox != null) { Destroy(spawnedSkybox); }
        spawnedSkybox = Instantiate(floatingPrefabs[Biomes[(int)currentBiome].skyboxID], Vector3.zero, Quaternion.identity, skyboxParent);

        if (plmRefDelayed)
        {
            delayedPlmSkyboxRef = true;
        }
        else
        {
            plm = FindObjectOfType<PlayerLevelMap>();
            // The PlayerLevelMap is looked up again here and must exist, or assigning its
            // skyboxScript throws.
            plm.skyboxScript = spawnedSkybox.GetComponent<SkyboxScript>();
        }

        if (updateSkybox) { RenderSettings.skybox = skyboxMaterials[Biomes[(int)currentBiome].skyboxID]; }
        RefreshHubMusic(lowPass);
        return;
    }

    /// <summary>
    /// Sets the low-pass filter, then plays the biome's clip. Neon_Silent uses mode 0; every other
    /// biome uses mode 2 with a completion tier.
    /// </summary>
    public void RefreshHubMusic(bool lowPass = true)
    {
        Singleton<AudioManager>.Instance.ToggleLowPass(lowPass);

        Debug.Log(currentBiome);
        if (currentBiome == BiomeType.Neon_Silent)
        { Singleton<AudioManager>.Instance.ChangeSong(Biomes[(int)currentBiome].BG_MusicClipID, 0); }    // Neon Silent -> normal music
        else
        { Singleton<AudioManager>.Instance.ChangeSong(Biomes[(int)currentBiome].BG_MusicClipID, 2, BiomeCompletionValue()); }
    }

    /// <summary>
    /// Temple always gives 0. Other biomes map their completed fraction to tiers: below 0.2 gives
    /// 0, below 0.6 gives 1, else 2; for example, 0.45 gives 1.
    /// </summary>
    int BiomeCompletionValue()
    {
        if (currentBiome == BiomeType.Temple) { return 0; }

        float percentage = Singleton<GameManager>.Instance.GetPercentageCompleted(Biomes[(int)currentBiome].GetCompletionPlaneNames());
        if (percentage < 0.2f) { return 0; }
        else if (percentage < 0.6f) { return 1; }
        else { return 2; }
    }
}
