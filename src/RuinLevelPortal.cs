/*
 * Turns a hub-map portal into the entry point for one LevelSO. Start finds the level's position in
 * LevelManager's hubs to build a tag such as "1-2C", and shows the localized level name, which is
 * refreshed whenever the locale changes. Each frame the labels fade with distance to the
 * PlayerLevelMap, and the button prompt shows only when the player's gravity equals desiredGrav.
 * Until GameManager holds a record for the tag, Update keeps polling it, turning the portal green
 * with a tick once the level is visited and completed. LoadScene stores return info for the hub,
 * marks the level visited and schedules entry after the OtherPlanesEffects dissolve.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using System;

/// <summary>
/// Ruin level portal that loads the corresponding level from Start Scene.
/// </summary>
/// 
public class RuinLevelPortal : MonoBehaviour
{
    public TextMeshPro levelInfoText;
    public TextMeshPro levelInfoSubtext;
    public TextMeshPro buttonPrompt;
    public GameObject tickObject;
    /// <summary>
    /// Set in Start. It stays empty if the LevelSO is in no hub.
    /// </summary>
    string levelTag;

    /// <summary>
    /// Used only when levelSOLevel is null; -1 means nothing is loaded.
    /// </summary>
    public int sceneBuildIndex;
    public LevelSO levelSOLevel;

    public bool redPortal = false;

    [Header("Shader")]
    int _color = Shader.PropertyToID("_Color");
    /// <summary>
    /// Order must match vectorAxes, since GetAxis indexes it by the enum's int value.
    /// </summary>
    public enum OrientationEnum
    {
        Down,
        Left,
        Right,
        Up,
        Zero
    };
    static readonly Vector3[] vectorAxes = new Vector3[]
    {
    Vector3.down, //0
    Vector3.left, //1
    Vector3.right, //2
    Vector3.up, //3
    Vector3.zero, //4
    };
    public OrientationEnum desiredGrav;

    PlayerLevelMap plm;

    RectTransform TextRT;

    /// <summary>
    /// Renderer.material gives this renderer its own copy, so tints affect only this portal.
    /// </summary>
    Material _material;
    LevelManager levelManager;
    /// <summary>
    /// Reset on every enable, so completion state is read again after the portal is reactivated.
    /// </summary>
    bool statesUpdated = false;

    Color defaultColor;
    private void OnEnable()
    {
        statesUpdated = false;
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
        UpdateLevelInfoText();
    }

    private void OnDisable()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }
    private void Awake()
    {
        _material = GetComponent<Renderer>().material;
        if(redPortal)
        {
            Color color = Color.HSVToRGB(355f / 360f, 0.75f, 0.65f);
            color.a = 0;
            _material.SetColor(_color, color);
        }

        // Read after the optional red tint, so restoring defaultColor keeps a red portal red.
        defaultColor = _material.color;
    }

    void Start()
    {
        // Must run before GetLevelTag below, which reads levelManager.hubs.
        levelManager = FindObjectOfType<LevelManager>();
        plm = FindObjectOfType<PlayerLevelMap>();
        TextRT = levelInfoText.GetComponent<RectTransform>();

        if (levelSOLevel != null)
        {
            levelTag = GetLevelTag(levelSOLevel);
            levelInfoText.text = levelTag;

            UpdateLevelInfoText();
        }
        else
        {
            Debug.LogError("LevelSO is null. Please assign a LevelSO to this object.");
        }

        if(levelInfoSubtext.text.Length > 12)
        {
            levelInfoSubtext.fontSize = 5;
        }
        else if(levelInfoSubtext.text.Length > 10)
        {
            levelInfoSubtext.fontSize = 6;
        }
    }

    void UpdateLevelInfoText()
    {
        if (levelSOLevel == null)
        {
            return;
        }

        // Looks up levelDisplayName as a key in "Level Names Table". An empty result or a
        // missing-translation message falls back to the raw name.
        string localizedText = LocalizationSettings.StringDatabase.GetLocalizedString(
            new TableReference("Level Names Table"),
            new TableEntryReference(levelSOLevel.levelDisplayName),
            null,
            FallbackBehavior.UseProjectSettings
        );

        // Check if the localized text is a fallback to original text
        if (string.IsNullOrEmpty(localizedText) || localizedText.StartsWith("No translation found for "))
        {
            localizedText = levelSOLevel.levelDisplayName;
        }

        levelInfoSubtext.text = localizedText;

        // Adjust font size based on text length
        if (localizedText.Length > 12)
        {
            levelInfoSubtext.fontSize = 5;
        }
        else if (localizedText.Length > 10)
        {
            levelInfoSubtext.fontSize = 6;
        }
        else
        {
            levelInfoSubtext.fontSize = 6;
        }
    }
   
    void OnLocaleChanged(Locale newLocale)
    {
        UpdateLevelInfoText();
    }

    public Vector3 GetAxis(OrientationEnum axis)
    {
        return vectorAxes[(int)axis];
    }

    void UpdateStates()
    {
        var levelData = LookupLevelData(levelTag);
        
        if (levelData != null)
        {
            statesUpdated = true;
            _material.SetColor(_color, defaultColor);
            tickObject.SetActive(false);

            // Only a level that is both visited and completed gets the green tint and tick.
            // Otherwise the default color stays and the tick is hidden.
            if (levelData.visited)
            {
                if (levelData.completed)
                {
                    tickObject.SetActive(true);
                    Color color = Color.HSVToRGB(119f / 360f, 0.86f, 1f);
                    color.a = 0;
                    _material.SetColor(_color, color);
                }
            }
        }
    }

    string GetLevelTag(LevelSO levelSOLevel)
    {
        for(int i = 0; i < levelManager.hubs.Count; i++)
        {
            for(int j = 0; j < levelManager.hubs[i].planes.Count; j++)
            {
                for(int k = 0; k < levelManager.hubs[i].planes[j].levels.Count; k++)
                {
                    if (levelManager.hubs[i].planes[j].levels[k] == levelSOLevel)
                    {
                        // Tag is hub-plane and then a letter, with 'A' for the first level. Hub 0,
                        // plane 1 and level 2 give "1-2C". The first match wins.
                        return (i + 1)+"-"+(j + 1)+(char)(k+65);
                    }
                }
            }
        }
        return "";
    }
    void Update()
    {
        ShowTextDynamic();
        
        if(!statesUpdated)
        {
            UpdateStates();
        }
    }

    void ShowTextDynamic()
    {
        // Until a player is found the texts keep their look and each frame looks for him again.
        if(plm != null)
        {
            // With d as the distance to the player, the label rises between 1.3 and 2, and the
            // title never fades below 0.9 alpha. The subtext is fully visible under 0.15 and gone
            // beyond 0.2, and the prompt below is gone beyond 0.1.
            TextRT.anchoredPosition = new Vector2(0, Mathf.Clamp(5f - Vector3.Distance(transform.position, plm.transform.position) * 20, 1.3f, 2f));
            levelInfoText.color = new Color(1f, 1f, 1f, Mathf.Clamp(4.5f - Vector3.Distance(transform.position, plm.transform.position) * 20, 0.9f, 1f));
            levelInfoSubtext.color = new Color(1f, 1f, 1f, 4f - Vector3.Distance(transform.position, plm.transform.position) * 20);
        
            // Uses Unity's approximate Vector3 equality. The Zero option matches only a zero
            // gravity vector.
            if(plm.gravityVector == GetAxis(desiredGrav))
            {
                buttonPrompt.color = new Color(1f, 1f, 1f, 4f - Vector3.Distance(transform.position, plm.transform.position) * 40);
            }
            else
            {
                buttonPrompt.color = new Color(0f, 0f, 0f, 0);
            }
        }
        else
        {
            plm = FindObjectOfType<PlayerLevelMap>();
        }
    }

    public void LoadScene()
    {
        Singleton<GameManager>.Instance.AssignHubInfo(plm.transform.position, plm.gravityVector, plm.rightVector, plm.gnomonicCameraScriptLevelMap.currentRotationAngle, -1);
        Singleton<GameManager>.Instance.SetLevelVisited(levelTag);

        // also cancel teleporting animation of minimap marker when entering a new level
        FindObjectOfType<HubMinimap>().CancelTeleport(-1);

        // asynchronously load level scene
        EnterLevelDelay(!plm.viewMode3D);
    }

    void EnterLevelDelay(bool appearFirst)
    {
        if (levelSOLevel != null)
        {
            Singleton<GameManager>.Instance.currentLevelSO = levelSOLevel;
        }
        OtherPlanesEffects OPE = FindObjectOfType<OtherPlanesEffects>();
        if(!appearFirst)
        {
            OPE?.StopCoroutines();
            SceneFadeOutAndInCoroutine();
        }
        else if(OPE != null)
        {
            OPE.AppearCoroutine();
            // Invoke looks the method up by name, so renaming SceneFadeOutAndInCoroutine or
            // EnterLevel breaks these delayed calls.
            Invoke("SceneFadeOutAndInCoroutine", OPE._dissolveTime);
        } 

        if(OPE != null)
        {
            // Entry happens 0.5 s after the fade starts, and only when an OtherPlanesEffects
            // exists.
            Invoke("EnterLevel", 0.5f + (appearFirst ? OPE._dissolveTime : 0f));
        }
    }

    void SceneFadeOutAndInCoroutine()
    {
        levelManager.isSpecialOrbRef = false;
        levelManager.setTransition();
        levelManager.SceneFadeOutAndInCoroutine(false);
    }
    void EnterLevel()
    {
        plm.MakeBlocksInteractable();

        Singleton<GameManager>.Instance.inHubLevel = true;

        // A LevelSO portal enters through LevelManager's transition and music and then writes a
        // save. Any other portal loads sceneBuildIndex unless it is -1.
        if (levelSOLevel != null)
        {
            //  Scene transition animation
            levelManager.EnterLevel();
            levelManager.EnterLevelMusic();
            Singleton<GameManager>.Instance.CreateSaveFile();
        }
        else
        {
            if (sceneBuildIndex != -1)
            {
                SceneManager.LoadScene(sceneBuildIndex);
            }
        }
    }

    private LevelInfo.LevelData LookupLevelData(string levelTag)
    {
        LevelInfo.LevelData data = null;
        // Linear search for the first record with a matching tag. It returns null if there is
        // none, and UpdateStates keeps polling in that case.
        foreach (LevelInfo.LevelData d in Singleton<GameManager>.Instance.levelDatas)
        {
            if (d.levelTag == levelTag)
            {
                data = d;
                break;
            }
        }
        return data;
    }

}
