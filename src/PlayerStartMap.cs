/*
 * Runs the start-map player and its ruin mechanics. Each frame while GameManager reports inGame,
 * Update reads input and uses one of three modes: normal walking and jumping; an ice slide that
 * moves at a fixed speed until a box cast hits a solid collider; or standing on ice, where input
 * picks the next slide direction. The rotate input turns gravityVector and rightVector together by
 * 90 degrees about Z and rewrites the global Physics.gravity. Positions are sampled into a rewind
 * buffer, or popped from it while rewind is held. Touching an object named BoundaryRight stops
 * gameplay and runs a black-panel wipe before loading another scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.InputSystem;


/// <summary>
/// Player controller with extra features for ruins on the Start map
/// </summary>

public class PlayerStartMap : MonoBehaviour
{
    /// <summary>
    /// Created in Awake, which Unity runs before OnEnable, so enabling the Gameplay map there is
    /// valid. Its callbacks only set isRewinding and LeftOrRight, which Update reads.
    /// </summary>
    private InputActions Actions;

    /// <summary>
    /// IceSlide selects the ice mode in Update. Inside it, sliding is true while a slide is moving
    /// and false while the player stands waiting for input to choose the next direction.
    /// </summary>
    [Header("EPIC")]
    public bool IceSlide = false;
    public bool sliding = true;
    /// <summary>
    /// Up means against gravityVector, not world up.
    /// </summary>
    public enum SlideMotionDir { Left, Right, Up }
    public SlideMotionDir slideMotionDir = SlideMotionDir.Right;
    private Vector3 slideMotionVel = Vector3.zero;

    /// <summary>
    /// moveSpeed is written straight into the velocity, not applied as a force, and slides use
    /// twice it. jumpForce is an impulse along -gravityVector.
    /// </summary>
    [Header("MOVEMENT")]
    public float moveSpeed = 0.05f;
    public float jumpForce = 0.1f;

    LayerMask floorLayer;

    /// <summary>
    /// Set by the RotateCamera callbacks. Update resets it to 0 after one 90 degree turn, so each
    /// performed event gives at most one turn.
    /// </summary>
    private float LeftOrRight;
    BoxCollider boxCollider;

    private Vector2 MoveValue;
    private InputAction JumpAction;

    /// <summary>
    /// Record skips a sample until 0.1 s have passed since this time, so with the 0.1 start the
    /// first sample comes no earlier than 0.2 s.
    /// </summary>
    private float LastRecordedTime = 0.1f;
    private bool isRewinding = false;
    [HideInInspector] public Rigidbody rb;
    /// <summary>
    /// Rewind buffer of world positions, oldest first and newest last.
    /// </summary>
    private List<Vector3> positions;
    private List<Vector3> gravityVectors;
    private List<Vector3> rightVectors;
    private List<PlaneManager.ShapedPlane> planes;

    /// <summary>
    /// Both start perpendicular and are always rotated by the same angle, so they stay
    /// perpendicular and define the player's local down and right.
    /// </summary>
    public Vector3 gravityVector = Vector3.down;
    public Vector3 rightVector = Vector3.right;
    [SerializeField] private bool isGrounded = false;

    [Header("AUDIO")]
    AudioSource sfxSource;
    public AudioClip JumpSFX;
    public AudioClip WalkSFX;
    /// <summary>
    /// Starting at -1 lets the first footstep play at once. walkSFXInterval is the minimum gap
    /// between steps.
    /// </summary>
    float lastWalkSFXTime = -1f;
    readonly float walkSFXInterval = 0.3f;

    [Header("ANIMATION")]
    Animator anim;
    SpriteRenderer spriteRenderer;
    /// <summary>
    /// Landing handling waits 0.1 s after this time. On the frame of a jump the ground cast still
    /// touches the floor, and the wait keeps the new jump animation from being cleared at once.
    /// </summary>
    float jumpTime = 0f;
    public GameObject Shadow;
    /// <summary>
    /// Shadow is cloned at most every 0.05 s during a slide as an afterimage.
    /// </summary>
    float lastShadowCreated = 0f;

    /// <summary>
    /// Physics.gravity is global, so every rigidbody in the scene falls along gravityVector.
    /// </summary>
    const float gravityMagnitude = 5f;

    private void Awake()
    {
        MoveValue = Vector2.zero;
        Actions = new InputActions();
        JumpAction = Actions.Gameplay.Jump;
        Actions.Gameplay.Rewind.performed += ctx => isRewinding = true;
        Actions.Gameplay.Rewind.canceled += ctx => isRewinding = false;
        Actions.Gameplay.RotateCamera.performed += ctx => LeftOrRight = ctx.ReadValue<float>();
        Actions.Gameplay.RotateCamera.canceled += ctx => LeftOrRight = 0f;

        positions = new List<Vector3>();
        gravityVectors = new List<Vector3>();
        rightVectors = new List<Vector3>();
        planes = new List<PlaneManager.ShapedPlane>();

        // The animated sprite is the first child, which Update also rotates to match gravity every
        // frame.
        anim = transform.GetChild(0).GetComponent<Animator>();
        spriteRenderer = transform.GetChild(0).GetComponent<SpriteRenderer>();
    }
    private void OnEnable()
    {
        Actions.Gameplay.Enable();
    }
    private void OnDisable()
    {
        Actions.Gameplay.Disable();
    }
    // Start is called before the first frame update
    void Start()
    {
        sfxSource = GetComponent<AudioSource>();
        rb = GetComponent<Rigidbody>();
        boxCollider = GetComponent<BoxCollider>();

        Physics.gravity = gravityVector * gravityMagnitude;

        floorLayer = 1 << LayerMask.NameToLayer("Floor");
    }
    // Update is called once per frame
    void Update()
    {
        if(Singleton<GameManager>.Instance.inGame)
        { 
            MoveValue = Actions.Gameplay.Movement.ReadValue<Vector2>();

            if(!IceSlide)
            {
                anim.SetFloat("X_Input", 0f);
                // Keeps only the velocity along gravity, so with no input the player stops
                // sideways at once. Input then adds ±moveSpeed along rightVector. With gravity
                // down, (3, -2, 0) becomes (0, -2, 0), and holding left gives (-0.05, -2, 0).
                rb.velocity = Vector3.Project(rb.velocity, gravityVector);
                if (MoveValue.x < 0)
                {
                    rb.velocity = Vector3.Project(rb.velocity, gravityVector) - moveSpeed * rightVector;
                    anim.SetFloat("X_Input", -1f);
                    // flipX false faces left and true faces right.
                    spriteRenderer.flipX = false;
                }
                if (MoveValue.x > 0)
                {
                    rb.velocity = Vector3.Project(rb.velocity, gravityVector) + moveSpeed * rightVector;
                    anim.SetFloat("X_Input", 1f);
                    spriteRenderer.flipX = true;
                }

                // Casts a tiny box with half extents 0.011 a distance of 0.05 along gravity. Any
                // collider hit counts as ground.
                isGrounded = Physics.BoxCast(transform.position, new Vector3(0.1f, 0.1f, 0.1f) * 0.11f, gravityVector, Quaternion.identity, 0.05f);
                if (isGrounded)
                {
                    if (JumpAction.WasPressedThisFrame())
                    {
                        Jump();
                        jumpTime = Time.time;
                    }
                    else if (Time.time - jumpTime > 0.1f) if (anim.GetBool("Jump") || anim.GetBool("Flip"))
                        {
                            anim.SetBool("Jump", false);
                            anim.SetBool("Flip", false);
                            // Landing: a Jump or Flip flag still set when back on the ground is
                            // cleared, and a footstep at 2.5x volume serves as the landing sound.
                            PlayWalkSFX(2.5f);
                            lastWalkSFXTime = Time.time;
                        }

                    // walk SFX
                    if (Mathf.Abs(MoveValue.x) > 0.01f && Time.time - lastWalkSFXTime > walkSFXInterval)
                    {
                        // A step after a pause is louder. If the last step was 1.0 s ago, then 1.0
                        // - 0.3 = 0.7 > 0.2, giving 1.5x; steady walking gives 1x.
                        PlayWalkSFX(Time.time - lastWalkSFXTime - walkSFXInterval > 0.2f ? 1.5f : 1f);
                        lastWalkSFXTime = Time.time;
                    }
                }
            }
            // epic :))
            else if(sliding)
            {
                // With gravity off, the slide moves in a straight line at a constant speed.
                rb.useGravity = false;
                if(slideMotionDir == SlideMotionDir.Left)
                {
                    slideMotionVel = -moveSpeed * 2f * rightVector;
                }
                else if (slideMotionDir == SlideMotionDir.Right)
                {
                    slideMotionVel = moveSpeed * 2f * rightVector;
                }
                else if (slideMotionDir == SlideMotionDir.Up)
                {
                    slideMotionVel = -moveSpeed * 2f * gravityVector;
                }

                if(Time.time - lastShadowCreated > 0.05f)
                {
                    lastShadowCreated = Time.time;
                    // The clone is parented to the player and takes the sprite's current rotation
                    // and flip.
                    var s = Instantiate(Shadow, transform.position, transform.GetChild(0).rotation, transform);
                    s.GetComponent<SpriteRenderer>().flipX = spriteRenderer.flipX;
                    s.transform.localScale = Vector3.one;
                }

                if(slideMotionVel != Vector3.zero)
                {
                    rb.velocity = slideMotionVel;
                    RaycastHit hit;
                    // Casts a small box 0.08 ahead along the slide. A hit on a non-trigger
                    // collider ends the slide, so the next frame runs the standing branch.
                    if(Physics.BoxCast(transform.position, new Vector3(0.1f, 0.1f, 0.1f) * 0.11f, slideMotionVel, out hit, Quaternion.identity, 0.08f) && !hit.collider.isTrigger)
                    {
                        sliding = false;
                        slideMotionVel = Vector3.zero;
                        anim.SetBool("Jump", false);
                        anim.SetBool("Flip", false);
                        anim.SetFloat("X_Input", 0f);
                    }
                }
            }
            else
            {
                // Unlike the other modes, this ground check casts the full collider, scaled to
                // world size and halved to give half extents.
                rb.useGravity = true;
                // check if grounded
                isGrounded = Physics.BoxCast(transform.position, new Vector3(transform.lossyScale.x * boxCollider.size.x, transform.lossyScale.y * boxCollider.size.y, transform.lossyScale.z * boxCollider.size.z) * 0.5f, gravityVector, Quaternion.identity, 0.05f);

                // sliding logic
                if(isGrounded)
                {
                    // Standing uses a near-full collider, and starting a slide shrinks it to 0.4
                    // in X and Y. Jump is checked last, so it overrides a horizontal choice made
                    // in the same frame.
                    boxCollider.size = new Vector3(0.99f, 0.99f, boxCollider.size.z);
                    if (MoveValue.x < 0)
                    {
                        slideMotionDir = SlideMotionDir.Left;
                        sliding = true;
                        boxCollider.size = new Vector3(0.4f, 0.4f, boxCollider.size.z);
                        anim.SetFloat("X_Input", -1f);
                        spriteRenderer.flipX = false;
                    }
                    if (MoveValue.x > 0)
                    {
                        slideMotionDir = SlideMotionDir.Right;
                        sliding = true;
                        boxCollider.size = new Vector3(0.4f, 0.4f, boxCollider.size.z);
                        anim.SetFloat("X_Input", 1f);
                        spriteRenderer.flipX = true;
                    }
                    if (JumpAction.WasPressedThisFrame())
                    {
                        slideMotionDir = SlideMotionDir.Up;
                        sliding = true;
                        boxCollider.size = new Vector3(0.4f, 0.4f, boxCollider.size.z);
                        anim.SetBool("Jump", true);
                    }
                }
            }

            // Runs every in-game frame in every mode.
            if (isRewinding)
                Rewind();
            else
                Record();

            if (LeftOrRight < 0)
            {
                LeftOrRight = 0;
                // A -90 degree turn about Z moves gravity from down to left and right from right
                // to down. The +90 branch below turns the other way.
                gravityVector = Quaternion.AngleAxis(-90, Vector3.forward) * gravityVector;
                rightVector = Quaternion.AngleAxis(-90, Vector3.forward) * rightVector;
                Physics.gravity = gravityVector * gravityMagnitude;
            }

            if (LeftOrRight > 0)
            {
                LeftOrRight = 0;
                gravityVector = Quaternion.AngleAxis(90, Vector3.forward) * gravityVector;
                rightVector = Quaternion.AngleAxis(90, Vector3.forward) * rightVector;
                Physics.gravity = gravityVector * gravityMagnitude;
            }
        }

        // Runs even outside gameplay. Local Z is pinned to -0.01, and the sprite faces
        // Cross(gravity, right) with its up along -gravity; for down and right that is +Z facing
        // with world up.
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -0.01f);
        transform.GetChild(0).rotation = Quaternion.LookRotation(Vector3.Cross(gravityVector, rightVector).normalized, -gravityVector);
    }
    void Jump()
    {
        PlayJumpSFX();
        GetComponent<Rigidbody>().AddForce(-gravityVector * jumpForce, ForceMode.Impulse);
        // Random.Range(0, 2) returns 0 or 1, so Jump and Flip are picked about half the time each.
        if (Random.Range(0, 2) == 0)
            anim.SetBool("Jump", true);
        else
            anim.SetBool("Flip", true);
    }

    void Record()
    {
        // Past 500 entries a call only drops the oldest sample, so the buffer holds about 500
        // samples, roughly 50 s at 0.1 s spacing.
        if (positions.Count > 500)
        {
            positions.RemoveAt(0);
            return;
        }

        if (Time.time - LastRecordedTime < 0.1f) return;
        LastRecordedTime = Time.time;

        positions.Add(transform.position);
    }

    void Rewind()
    {
        // Pops one sample per frame, so playback runs faster than recording. Velocity is left
        // unchanged.
        if(positions.Count > 0)
        {
            transform.position = positions[positions.Count - 1];
            positions.RemoveAt(positions.Count - 1);
        }
    }

    private void FixedUpdate()
    {

    }
    void OnCollisionEnter(Collision coll)
    {
        if(coll.gameObject.name == "BoundaryRight")
        {
            // Clearing inGame freezes Update's movement logic while the fade runs.
            Singleton<GameManager>.Instance.inGame = false;
            StartCoroutine(SceneTransition());
        }
    }
    public void Reposition()
    {
        // Nudges the player 0.001 along rightVector toward the plane through the origin. It then
        // moves local X and Y 0.1 toward zero, so -2 becomes -1.9 and exactly 0 becomes -0.1, and
        // zeroes Z and the velocity.
        if(Vector3.Dot(transform.position, rightVector) < 0)
            transform.position += rightVector * 0.001f;
        else
            transform.position -= rightVector * 0.001f;

        transform.localPosition = new Vector3(transform.localPosition.x + (transform.localPosition.x < 0 ? 0.1f : -0.1f), transform.localPosition.y + (transform.localPosition.y < 0 ? 0.1f : -0.1f), 0);
        rb.velocity = Vector3.zero;
    }

    public void PlayJumpSFX()
    {
        sfxSource.pitch = Random.Range(0.7f, 1.3f);
        sfxSource.clip = JumpSFX;
        sfxSource.volume = Singleton<AudioManager>.Instance.GetSFXMultipliedVolume();
        sfxSource.Play();
    }

    public void PlayWalkSFX(float multiplier)
    {
        sfxSource.pitch = Random.Range(0.8f, 1.5f);
        sfxSource.clip = WalkSFX;
        // Volume is the AudioManager SFX level times a random 0.5–1.2 times the caller's
        // multiplier.
        sfxSource.volume = Singleton<AudioManager>.Instance.GetSFXMultipliedVolume() * Random.Range(0.5f, 1.2f) * multiplier;
        sfxSource.Play();
    }
    public float[] Save()
    {
        return new float[] {transform.position.x, transform.position.y, transform.position.z};
    }

    // level transition
    public RectTransform SceneBlack;  // RectTransform for fade out effect
    /// <summary>
    /// Duration of the wipe in seconds. At zero or less the loop is skipped and the scene loads at
    /// once.
    /// </summary>
    [SerializeField] float sceneTransitionSpeed;
    [SerializeField] int templeSceneBuildIndex;
    IEnumerator SceneTransition()
    {
        //  Scene transition animation
        float elapsedTime = 0f;
        // Fade in black
        while (elapsedTime < sceneTransitionSpeed)
        {
            elapsedTime += Time.deltaTime;
            // The left offset slides from 2200 to -800; halfway through it is 700. Mathf.Lerp
            // clamps t, so an overshoot on the last frame stays at -800.
            SceneBlack.offsetMin = new Vector2(Mathf.Lerp(2200f, -800f, elapsedTime / sceneTransitionSpeed), SceneBlack.offsetMin.y);
            yield return null;
        }

        // Load the scene after the fade-out completes
        SceneManager.LoadScene(templeSceneBuildIndex);
    }
}
