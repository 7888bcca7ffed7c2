/*
 * Lets the player talk to this NPC through the Dialogue System, and animates the NPC while it is
 * idle. A trigger collider tagged Player marks the player as touching. Update then shows the
 * prompt, and on the talk action CheckInputDevice stores the active device in a Lua variable,
 * after which BeginDialogue starts the conversation named by the attached DialogueSystemTrigger.
 * isInConversation links that start to OnConversationEnded, which Update keeps subscribed and
 * which restores animations, starts the talk cooldown and gives one-off rewards. Blink and Device
 * triggers run on timers, and a scale-and-position squish coroutine plays on a repeating invoke
 * and whenever a conversation starts.
 */
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections;
using PixelCrushers;
using System;
using Random = UnityEngine.Random;
using System.Security.Cryptography;


public class NPCInteract : MonoBehaviour
{
    [SerializeField] private bool IsGlitchObject;
    [SerializeField] private ObjectInteract objectInteract;

    public GameObject playerCharacter;

    private bool playerTouching;
    public GameObject interactMessage;
    public InputActions playersInput;

    private InputAction talk;
    private InputAction StopConversationEarly;

    public CheckInputDevice UserInterfaceCheck;
    public string inputDeviceName;

    public bool IsPaused;
    public bool isInConversation;
    public float maxCooldown;
    private float currentCooldown;

    [SerializeField] private typography.InputManager inputManager;

    [SerializeField] private ActivateHintsOnCollision ConnectedHint;
    [SerializeField] private bool DoesActivateHintOnConversationEnd;

    [Header("MorganAdded")]
    [SerializeField] private Animator animator;
    [SerializeField] private bool canBlink = true;
    /// <summary>
    /// Starts 5 seconds short of takeDeviceCooldown, so the first Device animation plays after
    /// about 5 seconds of unpaused time outside a conversation, then every 40 seconds after that.
    /// </summary>
    private float takeDeviceTimer = 35f;

    private readonly float takeDeviceCooldown = 40f;
    private readonly float blinkCooldown = 5f;
    /// <summary>
    /// Seconds until the next blink. The value 0.5 marks a pending double blink, and Update checks
    /// for it by exact comparison.
    /// </summary>
    private float randomizedBlinkCooldown = 6f;
    private bool hasAnimator;
    [SerializeField] private bool startIsMining;
    [SerializeField] private bool startIsDaydreaming;

    [SerializeField] private bool canTakeDevice;

    [SerializeField] private bool powerUp;
    private bool poweredUp;

    private float blinkTimer;

    [SerializeField] private float idleSquishDuration = 0.5f;
    [SerializeField] private float idleSquishAmount = 0.05f;
    [SerializeField] private float idleSquishRepeatRate = 1.1f;

    [SerializeField] private float largeSquishDuration = 0.4f;
    [SerializeField] private float largeSquishAmount = 0.2f;
    private Vector3 originalScale;
    private Vector3 originalLocalPos;

    public Bag bag;

    [SerializeField] private bool strangerReveal;

    private Player player;
    private ReunionTrigger reunionTrigger;

    private AudioSource audioSource;

    private void Awake()
    {
        // Created here because OnEnable reads its Gameplay actions, and Awake runs before
        // OnEnable.
        playersInput = new InputActions();

        // set random delay
        randomizedBlinkCooldown = blinkCooldown + Random.Range(-3f, 3f);

        // Every squish frame is computed from these rest values and restored to them at the end,
        // so they must be captured before any squish runs.
        originalScale = transform.localScale;
        originalLocalPos = transform.localPosition;

        audioSource = GetComponent<AudioSource>();

        hasAnimator = animator != null;

        if (strangerReveal)
            reunionTrigger = FindObjectOfType<ReunionTrigger>();

        // player is only looked up when strangerReveal or powerUp is set; OnConversationEnded uses
        // it for the powerUp reward.
        if (strangerReveal || powerUp)
            player = FindObjectOfType<Player>();
    }

    private void OnEnable()
	{
		talk = playersInput.Gameplay.DialogueActivate;
		StopConversationEarly = playersInput.Gameplay.StopConversation;

		talk.Enable();
		StopConversationEarly.Enable();

        if (hasAnimator)
        {
            if (startIsMining)
            {
                animator.SetBool("Mining", true);
            }
            else if (startIsDaydreaming)
            {
                animator.SetBool("Daydream", true);
            }
        }
        if (bag != null)
            bag.gameObject.SetActive(true);
        // The first idle squish comes after idleSquishRepeatRate seconds and then repeats at that
        // interval. A large squish still running is cut off by the next idle one, because
        // PlaySquish stops all coroutines.
        InvokeRepeating(nameof(PlayIdleSquish), idleSquishRepeatRate, idleSquishRepeatRate);
    }

    private void OnDisable()
    {
        talk.Disable(); // disables just this, not every single piece of gameplay
        StopConversationEarly.Disable();

        // Paired with the InvokeRepeating in OnEnable, so each enable leaves exactly one repeating
        // invoke.
        CancelInvoke(nameof(PlayIdleSquish));
        if (bag != null)
            bag.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        // Update subscribes this NPC to every conversation's end; a destroyed NPC lets go.
        if (PixelCrushers.DialogueSystem.DialogueManager.instance != null)
            PixelCrushers.DialogueSystem.DialogueManager.instance.conversationEnded -= OnConversationEnded;
    }

    private void Start()
    {
        interactMessage.SetActive(false);
    }

    private void Update()
    {
        // The prompt and the talk action are live only while no conversation runs, the player is
        // inside the trigger and the cooldown has run out.
        if (!PixelCrushers.DialogueSystem.DialogueManager.IsConversationActive && playerTouching == true && currentCooldown <= 0f)
        {
            interactMessage.SetActive(true);
            talk.Enable();

            if (talk.WasPerformedThisFrame()) // interrupt the DialogueActivate(action) once true 
            {
                CheckInputDevice();
            }
        }
        else
        {
            // Removing before adding keeps exactly one subscription, however many frames take this
            // branch.
            PixelCrushers.DialogueSystem.DialogueManager.instance.conversationEnded -= OnConversationEnded;
            PixelCrushers.DialogueSystem.DialogueManager.instance.conversationEnded += OnConversationEnded;
            talk.Disable();
        }

        // maxCooldown is set when a conversation ends. While it counts down, the prompt stays
        // hidden even if the player is touching.
        if (currentCooldown > 0f)
        {
            currentCooldown -= Time.deltaTime;
            interactMessage.SetActive(false);
        }

        // Each enabled NPC reads this action every frame, so any of them can stop the active
        // conversation, whoever started it.
        if ((StopConversationEarly.WasPerformedThisFrame()) && (PixelCrushers.DialogueSystem.DialogueManager.IsConversationActive))
        {
            EndDialogue();
        }

        // blinking
        if (!GameManager.Instance.paused && hasAnimator)
        {
            if (canBlink)
            {
                blinkTimer += Time.deltaTime;

                // Example: after a first blink sets the wait to 0.5, the second blink follows half
                // a second later. Because the value is then 0.5, the next wait is always a fresh 3
                // to 7 seconds, so double blinks never chain. Otherwise there is a 25% chance of a
                // double blink.
                if (blinkTimer > randomizedBlinkCooldown)
                {
                    blinkTimer = 0;
                    animator.SetTrigger("Blink");

                    if (randomizedBlinkCooldown == 0.5f || Random.Range(0f, 1f) < 0.75f)
                        randomizedBlinkCooldown = blinkCooldown + Random.Range(-2f,2f); //get a new randomized cooldown
                    else
                        randomizedBlinkCooldown = 0.5f; // do a double blink
                }
            }

            // takeDeviceTimer holds its value, rather than resetting, during conversations and
            // pauses.
            if (!isInConversation && canTakeDevice)
            {
                takeDeviceTimer += Time.deltaTime;

                if (takeDeviceTimer > takeDeviceCooldown)
                {
                    takeDeviceTimer = 0;
                    animator.SetTrigger("Device");
                }
            }
        }
    }

    /// <summary>
    /// Runs for every conversation end while subscribed; only the NPC in that conversation reacts,
    /// once, also when the conversation ends by itself.
    /// </summary>
    private void OnConversationEnded(Transform actor)
    {
        // Leaving or re-entering the trigger clears this flag, so a conversation that ends after
        // that skips the cooldown, animation restore and rewards.
        if (!isInConversation)
            return;
        isInConversation = false;
        GameManager.Instance.inGame = true;
        currentCooldown = maxCooldown;

        if (hasAnimator)
        {
            if (startIsMining)
            {
                if (animator != null)
                {
                    animator.SetBool("Mining", true);
                    if (bag != null)
                    {
                        bag.UpdateSprite(false);
                    }
                }
            }                
            else if (startIsDaydreaming)
            {
                if (animator != null)
                {
                    animator.SetBool("Daydream", true);
                }
            }
        }

        // poweredUp limits the Collect(3) reward to one per NPC instance.
        if (powerUp && !poweredUp)
        {
            poweredUp = true;
            player.Collect(3);
        }

        if (ConnectedHint != null)
        {
            ConnectedHint.SwitchModes(DoesActivateHintOnConversationEnd);
        }

        // A glitch object has the linked ObjectInteract record its index with GlitchObjectManager
        // and destroy that object once the talk is over.
        if (IsGlitchObject)
        {
            if (objectInteract != null)
            {
                objectInteract.DestroyCollectedObject();
            }
        }
    }
   
    private void StartDialogue(string conversationName)
    {
        // While IsPaused is set, a talk press starts nothing and sets no flag, although
        // BeginDialogue still sets inGame to false.
        if (IsPaused == false)
        {
            // The volume is read from the SFX setting on every start, so a changed setting applies
            // to the next play.
            if (audioSource != null)
                audioSource.volume = AudioManager.Instance.GetSFXMultipliedVolume();
            audioSource?.Play();

            GameManager.Instance.inGame = false;
            // Set before StartConversation so that OnConversationEnded recognises this NPC even if
            // the conversation ends at once.
            isInConversation = true;
            DialogueManager.StartConversation(conversationName, playerCharacter.transform, gameObject.transform);

            // Mining or daydreaming stops while talking, and OnConversationEnded sets the same
            // bool back to true.
            if (hasAnimator)
            {
                if (startIsMining)
                {
                    animator.SetBool("Mining", false);
                    if (bag != null)
                        bag.UpdateSprite(true);
                }
                else if (startIsDaydreaming)
                {
                    animator.SetBool("Daydream", false);
                }
            }


            PlayLargeSquish();
        }
    }

    /// <summary>
    /// Stops whichever conversation is active. The caller chooses the inGame value, and the default
    /// of true returns to gameplay.
    /// </summary>
    public void EndDialogue(bool inGame = true) // called from NPCEventEnder ink CL 
    {
        DialogueManager.StopConversation();
        isInConversation = false;
        GameManager.Instance.inGame = inGame;
    }
    
    
    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            playerTouching = true;
            interactMessage.SetActive(true);
            isInConversation = false;
        }
    }
    
    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "Player")
            playerNotTouching();
    }

    public void playerNotTouching() // called opn pause menu on mouse over 
    {
        playerTouching = false;
        interactMessage.SetActive(false);
        isInConversation= false;
    }

    private void CheckInputDevice()
    {
        if (playerCharacter != null)
        {
            // Gamepad and PS controllers begin without a cursor, and any other device is treated
            // as keyboard. The InputDevice value is stored for the conversation's Lua to read.
            if(inputManager.GetActiveDevice() == GetDeviceType.Gamepad)
            {
                DialogueLua.SetVariable("InputDevice", "XboxController");
                Debug.Log("Set InputDevice variable to controller");
                BeginDialogue(false);
            }
            else if (inputManager.GetActiveDevice() == GetDeviceType.PSController)
            {
                DialogueLua.SetVariable("InputDevice", "PSController");
                Debug.Log("Set InputDevice variable to controller");
                BeginDialogue(false);
            }
            else 
            {
                DialogueLua.SetVariable("InputDevice", "Keyboard");
                Debug.Log("Set InputDevice variable to Keyboard");
                BeginDialogue(true);
            }

            return;
        }

        // With no player reference yet, this finds the Player, or PlayerLevelMap in the hub,
        // converts it to its GameObject and calls itself again to take the branch above.
        if (GameManager.Instance.inHub == false)
           playerCharacter = Unity.VisualScripting.ConversionUtility.ConvertTo<GameObject>(FindObjectOfType<Player>());
        else
            playerCharacter = Unity.VisualScripting.ConversionUtility.ConvertTo<GameObject>(FindObjectOfType<PlayerLevelMap>());

        CheckInputDevice();
    }

    private void BeginDialogue(bool cursorNeeded)
    {
        // The conversation title comes from the DialogueSystemTrigger on this same GameObject.
        StartDialogue(gameObject.GetComponent<DialogueSystemTrigger>().conversation.ToString());
        GameManager.Instance.inGame = false;
    }



    private void PlayLargeSquish()
    {
        PlaySquish(largeSquishAmount, largeSquishDuration);
    }

    private void PlayIdleSquish()
    {
        PlaySquish(idleSquishAmount, idleSquishDuration);
    }

    private void PlaySquish(float squishAmount, float squishDuration)
    {
        // Only one squish runs at a time, and this also stops any other coroutine on this
        // component.
        StopAllCoroutines();
        StartCoroutine(SquishRoutine(squishAmount, squishDuration));
    }

    private IEnumerator SquishRoutine(float squishAmount, float squishDuration)
    {
        float totalTime = 0;

        // Time is counted with scaled Time.deltaTime, so a squish freezes in place while the time
        // scale is zero.
        while (totalTime < squishDuration)
        {
            float t = totalTime / squishDuration;
            // Equals 1 at t = 0 and t = 1, so the squish starts and ends at normal scale; the height
            // dips to 1-amount at t = 0.1 and 0.9 and stretches to 1+amount at t = 0.5.
            float squishAmountMultiplier = 1 + squishAmount / (1 + Mathf.Sqrt(2)) * (1 - Mathf.Sqrt(2) * Mathf.Sin(Mathf.PI * (2.5f * t + 0.25f)));


            // squish
            float inverted = 1 / squishAmountMultiplier;
            float newYScale = originalScale.y * squishAmountMultiplier; // if > 1 : scale up in y axis
            // X scales by the inverse of Y, so X times Y stays at its rest value. For example,
            // amount 0.2 at t = 0.5 gives Y × 1.2 and X × about 0.833.
            float newXScale = originalScale.x * inverted;  // if < 1 : scale down in x axis

            transform.localScale = new Vector3(newXScale, newYScale, originalScale.z);


            // counter pos offset
            float diff = newYScale - originalScale.y;
            // The sprite moves by twice the height change along its own up axis. For example, with
            // a rest Y scale of 1 and a multiplier of 1.2, diff is 0.2 and the offset is 0.4 local
            // units.
            float posOffset = diff * 2f;

            Vector2 counterPosOffset = new Vector2(0, posOffset);

            // The offset is rotated by the Z rotation so it follows the NPC's tilt in the 2D
            // plane.
            float zRotation = transform.localRotation.eulerAngles.z * Mathf.Deg2Rad;
            float cosZ = Mathf.Cos(zRotation);
            float sinZ = Mathf.Sin(zRotation);

            Vector2 rotatedCounterPosOffset = new Vector2(
                counterPosOffset.x * cosZ - counterPosOffset.y * sinZ,
                counterPosOffset.x * sinZ + counterPosOffset.y * cosZ);


            // central position
            transform.localPosition = originalLocalPos + new Vector3(rotatedCounterPosOffset.x, rotatedCounterPosOffset.y, 0);

            totalTime += Time.deltaTime;


            yield return null;
        }

        // set to true default
        transform.localScale = originalScale;
        // The loop exits with t just below 1, so scale and position are snapped back to rest after
        // the last frame.
        transform.localPosition = originalLocalPos;
    }
}
