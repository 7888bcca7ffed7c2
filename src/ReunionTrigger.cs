/*
 * Plays a reunion scene when the player enters this trigger. Entering only sets a flag; Update
 * waits until the player sprite has no local rotation, then Trigger records which side the player
 * came from, calls OnDisable on the game manager, player and camera script, and starts the
 * brother's animation. After 1.5 seconds of unpaused time the player is forced to move at 1.5
 * times its speed until it passes x = -1.2 or 1.2 on its side, where it stops, is hidden and the
 * hug plays. HugAnimationFinished puts the player at a fixed end spot and turns input back on.
 */
using UnityEngine;

public class ReunionTrigger : MonoBehaviour
{
    private bool fromLeft;
    
    /// <summary>
    /// These are written as Vector3 but stored as Vector2, so z is dropped; assigning one to
    /// localPosition later sets z to 0.
    /// </summary>
    private readonly Vector2 leftPiloEndPos = new Vector3(-0.962f, 3.55f);
    private readonly Vector2 rightPiloEndPos = new Vector3(0.962f, 3.55f);
    private GnomonicCameraScript gnomonicCameraScript;
    public Transform brother;
    private SpriteRenderer brotherSR;
    private Animator brotherAnim;

    private Player player;
    private Transform playerTransform;
    private SpriteRenderer playerSR;
    private Animator playerAnim;

    [SerializeField] private float zoomDuration = 1f;
    private float playerOrigSpeed;

    private bool reunionStarted, runStarted, hugStarted;
    private float reunionTimer;

    private void Awake()
    {
        gnomonicCameraScript = FindObjectOfType<GnomonicCameraScript>();
        
        player = FindObjectOfType<Player>();
        playerTransform = player.transform;
        playerSR = playerTransform.GetChild(0).GetComponent<SpriteRenderer>();
        playerAnim = playerTransform.GetChild(0).GetComponent<Animator>();
        
        // Child 2 of the brother and child 0 of the player must each carry a SpriteRenderer and an
        // Animator.
        brotherSR = brother.GetChild(2).GetComponent<SpriteRenderer>();
        brotherAnim = brother.GetChild(2).GetComponent<Animator>();
    }


    private void Update()
    {
        if (triggerEntered && playerSR.transform.localRotation == Quaternion.identity)
        {
            Trigger();
        }

        if (reunionStarted)
        {
            if (!runStarted)
            {
                if (reunionTimer > 1.5f)
                {
                    runStarted = true;
                    player.forceMove = true;
                    player.forceMoveValue = fromLeft ? 1 : -1;
                    playerOrigSpeed = player.moveSpeed;
                    player.moveSpeed = playerOrigSpeed * 1.5f;
                }
                else
                {
                    if (!GameManager.Instance.paused)
                    {
                        // The timer stops while the game is paused, so the 1.5 second wait counts
                        // only unpaused frames.
                        reunionTimer += Time.deltaTime;
                    }
                }
            }

            if (!hugStarted)
            {
                // Example: coming from the left at x = -3, the player is forced along until x
                // passes -1.2, and then the hug starts.
                if ((fromLeft && playerTransform.localPosition.x > -1.2f) ||
                    (!fromLeft && playerTransform.localPosition.x < 1.2f))
                {
                    player.forceMove = false;
                    player.forceMoveValue = 0;
                    player.moveSpeed = playerOrigSpeed;
                    playerSR.color = Color.clear;
                    brotherAnim.SetTrigger("Hug");
                    hugStarted = true;
                }
            }
        }
    }

    private void Trigger()
    {
        triggerEntered = false;
        // The side is fixed at entry; because the test is strictly negative x, a player at x = 0
        // counts as coming from the right.
        fromLeft = playerTransform.localPosition.x < 0;
        Singleton<GameManager>.Instance.OnDisable();
        player.OnDisable();
        gnomonicCameraScript.OnDisable();
        reunionStarted = true;
        brotherSR.flipX = !fromLeft;
        brotherAnim.SetTrigger("Reunion");
    }

    //called by animation event at end of HugP
    public void HugAnimationFinished()
    {
        playerSR.color = Color.white;
        playerTransform.localPosition = fromLeft ? leftPiloEndPos : rightPiloEndPos;
        player.EnableInputs();
        Singleton<GameManager>.Instance.OnEnable();
        gnomonicCameraScript.OnEnable();
    }

    private bool triggerEntered;

    private void OnTriggerEnter(Collider other)
    {
        // Entries are ignored once the reunion has begun, so the scene plays once for each trigger
        // object.
        if (!reunionStarted && other.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            triggerEntered = true;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!reunionStarted && other.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            triggerEntered = false;
        }
    }

    public void StrangerSurprised(Transform strangerTransform)
    {
        // The brother's flip depends on which side of this trigger the stranger stands, compared
        // by local x.
        if (strangerTransform.localPosition.x < transform.localPosition.x)
        {
            brotherSR.flipX = false;
        }
        else
        {
            brotherSR.flipX = true;
        }
        
        brotherAnim.SetTrigger("Stranger");

    }

    public void EndAngry()
    {
        brotherAnim.SetTrigger("EndAngry");
    }
}
