/*
 * Runs the end screen: starts its song, and each frame animates the logo hue, a QR twinkle and a
 * blinking character sprite. MainMenu returns to scene 1. The ActivateButton action sets a flag
 * that Update turns into one main-menu button click. Every PlayerInput action records the last
 * device used, and pointer hover updates Selected.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Unity.VisualScripting;

public class EndSceneScript : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{

    [Header("CONFIG")]
    [SerializeField] private PlayerInput input;
    [SerializeField] private Image priletecLogoImage;
    private float hue;
    [SerializeField] private Image piloImage;
    [SerializeField] private Sprite unblinkSprite;
    [SerializeField] private Sprite blinkSprite;
    [SerializeField] private Button MainMenuButton;
    [SerializeField] private int Selected = 0;
    private GraphicRaycaster RaycastCheck;
    private EventSystem eventSystem;

    private InputActions Actions;

    private InputAction IncreaseInt, DecreaseInt;
    bool isButtonPressed = false;
    bool mainMenuPressed = false;

    private InputDevice lastactivedevice;

    float sceneStartTime;

    private void Awake()
    {
        RaycastCheck = GetComponent<GraphicRaycaster>();
        eventSystem = EventSystem.current;
        Actions = new InputActions();
        Selected = 0;
        IncreaseInt = Actions.UIMainMenu.IncreaseInt;
        DecreaseInt = Actions.UIMainMenu.DecreaseInt;

        Actions.UIMainMenu.ActivateButton.performed += ctx =>
        {
            isButtonPressed = true;
        };

        Actions.UIMainMenu.ActivateButton.canceled += ctx =>
        {
            isButtonPressed = false;
        };

        foreach (InputAction i in input.actions)
        {
            i.performed += OnActionPerformed;
        }

        // Needs at least two AudioSources on this object: the first plays the hover sound, the
        // second the click sound.
        hoverSource = GetComponents<AudioSource>()[0];
        clickSource = GetComponents<AudioSource>()[1];
    }

    private void Start()
    {
        Singleton<AudioManager>.Instance.ChangeSong(8, 0, 0, false);
        Singleton<AudioManager>.Instance.ToggleLowPass(false);

        // The twinkle blends from this start colour, so it must be captured before the first
        // Update.
        QRImageStartColor = QRImage.color;

        sceneStartTime = Time.time;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        GameObject hoveredOverButton = eventData.pointerEnter;
        // Selected becomes the index of the first child's child that is the hovered object's
        // parent; hovering anything else leaves it unchanged.
        for(int i = 0; i < transform.GetChild(0).childCount; i++)
        {
            if(hoveredOverButton.transform.parent.gameObject == transform.GetChild(0).GetChild(i).gameObject)
            {
                Selected = i;
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        
    }

    private void OnActionPerformed(InputAction.CallbackContext ctx)
    {
        lastactivedevice = ctx.control.device;
    }

    public void OnEnable()
    {
        Actions.UIMainMenu.Enable();
    }

    public void OnDisable()
    {
        Actions.UIMainMenu.Disable();
    }

    private void OnDestroy()
    {
        Actions.Dispose();
    }

    public void MainMenu() 
    {
        // Ignores presses in the first 1.5 s of the scene and any after the first, so the scene
        // load is requested once.
        if(!mainMenuPressed && Time.time - sceneStartTime > 1.5f)
        {
            PlayClickSFX();
            mainMenuPressed = true;

            // The 0.1 s delay lets the click sound start before loading. Invoke finds the method
            // by name, so renaming LoadMainMenuScene breaks this call without a compile error.
            Invoke("LoadMainMenuScene", 0.1f);
        }
    }

    void LoadMainMenuScene()
    {
        SceneManager.LoadSceneAsync(1);
    }

    private void Update()
    {
        // Each press of the activate button invokes the button once, not every frame it is held.
        if (isButtonPressed && MainMenuButton.interactable)
        {
            isButtonPressed = false;
            PlayClickSFX();

            MainMenuButton.onClick.Invoke();
        }
        LogoHueShift();
        QRTwinkle();
        PiloBlink();
    }

    [SerializeField] Image QRImage;
    Color QRImageStartColor;
    void QRTwinkle()
    {
        // t oscillates between 0 and 0.7 with a period of 2π seconds. At t = 0.7, each RGB channel
        // moves 70% of the way to white, with alpha unchanged.
        float t = (Mathf.Sin(Time.time) + 1)/2f * 0.7f;
        QRImage.color = new Color(QRImageStartColor.r + (1-QRImageStartColor.r) * t, QRImageStartColor.g + (1 - QRImageStartColor.g) * t, QRImageStartColor.b + (1 - QRImageStartColor.b) * t, QRImageStartColor.a);

    }

    void LogoHueShift()
    {
        hue -= Time.deltaTime * 0.15f;

        // Hue falls by 0.15 per second and wraps from below 0 back to 1, so a full colour cycle
        // takes about 6.7 s.
        if(hue > 1)
        {
            hue = 0;
        }
        if(hue < 0)
        {
            hue = 1;
        }

        priletecLogoImage.color = Color.HSVToRGB(hue, 0.4f, 1f);
    }

    void PiloBlink()
    {
        // Time.time·5 counts fifths of a second, and the remainder 16 of 17 holds for one such
        // step. So the blink sprite shows for 0.2 s in every 3.4 s.
        if((int) (Time.time*5) % 17 == 16)
        {
            
            if(piloImage.sprite == unblinkSprite)
            {
                piloImage.sprite = blinkSprite;
            }
        }
        else if(piloImage.sprite == blinkSprite)
        {
            piloImage.sprite = unblinkSprite;
        }
    }


    [Header("AUDIO")]
    private AudioSource hoverSource, clickSource;


    public void PlayHoverSFX()
    {
        hoverSource.volume = Singleton<AudioManager>.Instance.GetSFXMultipliedVolume();
        hoverSource.Play();
    }
    public void PlayClickSFX()
    {
        clickSource.volume = Singleton<AudioManager>.Instance.GetSFXMultipliedVolume();
        clickSource.Play();
    }
}
