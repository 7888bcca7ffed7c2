/*
 * Keeps a short queue of the player's recorded states and replays the oldest one on this brother
 * object, so the brother trails the player's path. Callers push states with AssignInfo, apply the
 * front of the queue with Follow, and use ChaseUntilGrounded to drop airborne states or hold on
 * the ground. Update fades the sprite according to the flag that ChaseUntilGrounded sets.
 */
using System.Collections.Generic;
using UnityEngine;

public class BrotherFollow : MonoBehaviour
{
    const int maxSavedStates = 20;
    bool fadingIn = true;

    /// <summary>
    /// Six parallel lists hold one entry per recorded state. Every add and remove touches all six,
    /// so index i in each list describes the same moment.
    /// </summary>
    public class BrotherInfo
    {
        public List<Vector3> Positions = new List<Vector3>();
        public List<Quaternion> LocalRots = new List<Quaternion>();
        public List<bool> IsGroundeds = new List<bool>();
        public List<bool> FlipXs = new List<bool>();
        public List<string> Clips = new List<string>();
        public List<Transform> Parents = new List<Transform>();

        public void AssignInfo(Vector3 pos, Quaternion brotherLocalRot, bool isGrounded, bool flipX, string brotherClip, Transform par)
        {
            // Skips a state whose position and rotation both equal the entry two back, checked
            // only once more than two states are stored.
            if(Positions.Count > 2 && pos == Positions[Positions.Count - 2] && brotherLocalRot == LocalRots[LocalRots.Count - 2])
                return;

            Positions.Add(pos);
            LocalRots.Add(brotherLocalRot);
            IsGroundeds.Add(isGrounded);
            FlipXs.Add(flipX);
            Clips.Add(brotherClip);
            Parents.Add(par);

            // Caps the queue at maxSavedStates: adding the 21st state drops the oldest, so at most
            // 20 remain.
            if (Positions.Count > maxSavedStates)
            {
                RemoveFirstInfo();
            }
        }

        public void RemoveFirstInfo()
        {
            Positions.RemoveAt(0);
            LocalRots.RemoveAt(0);
            IsGroundeds.RemoveAt(0);
            FlipXs.RemoveAt(0);
            Clips.RemoveAt(0);
            Parents.RemoveAt(0);
            return;
        }

        public void ForceCurrentClipIdle()
        {
            Clips[0] = "Idle";
        }
    }

    private BrotherInfo brotherInfo;

    [Header("ANIMATION")]
    private Animator anim;
    private SpriteRenderer spriteRenderer;

    private void Awake()
    {
        brotherInfo = new BrotherInfo();
        anim = transform.GetChild(0).GetComponent<Animator>();
        spriteRenderer = transform.GetChild(0).GetComponent<SpriteRenderer>();
    }

    void Start()
    {
        
    }

    void Update()
    {
        // Alpha rises by 0.5 per second while fadingIn and falls by 2 per second otherwise,
        // clamped to 0.2–0.8. A full fade in takes 1.2 s and a fade out 0.3 s, and RGB is reset to
        // white each step.
        if(fadingIn && spriteRenderer.color.a < 0.8f)
        {
            spriteRenderer.color = new Color(1f, 1f, 1f, Mathf.Clamp(spriteRenderer.color.a + Time.deltaTime/2f, 0.2f, 0.8f));
        }
        else if(!fadingIn && spriteRenderer.color.a > 0.2f)
        {
            spriteRenderer.color = new Color(1f, 1f, 1f, Mathf.Clamp(spriteRenderer.color.a - Time.deltaTime * 2f, 0.2f, 0.8f));
        }
    }

    public void AssignInfo(Vector3 pos, Quaternion brotherLocalRot, bool isGrounded, bool flipX, string brotherClip, Transform par)
    {
        brotherInfo.AssignInfo(pos, brotherLocalRot, isGrounded, flipX, brotherClip, par);
    }

    public void Follow()
    {
        // Applies the oldest state without removing it; the queue advances only through eviction
        // in AssignInfo or through ChaseUntilGrounded. Clip names outside these four cases fire no
        // trigger.
        if(brotherInfo.Positions.Count > 0)
        {        
            transform.position = brotherInfo.Positions[0];
            transform.parent = brotherInfo.Parents[0];
            transform.localRotation = brotherInfo.LocalRots[0];
            spriteRenderer.flipX = brotherInfo.FlipXs[0];
            switch (brotherInfo.Clips[0])
            {
                case "Idle":
                    anim.SetTrigger("Idle");
                    break;
                case "PlayerWalk":
                    anim.SetTrigger("Walk");
                    break;
                case "PlayerFlip":
                    anim.SetTrigger("Flip");
                    break;
                case "Jump":
                    anim.SetTrigger("Jump");
                    break;
            }
        }
    }

    public void ChaseUntilGrounded(bool idle)
    {
        if(brotherInfo.IsGroundeds.Count > 0)
        {
            // Airborne front states are discarded one per call, so the brother catches up through
            // a jump. A grounded front state stays and is forced to Idle, so repeated calls hold
            // it there.
            if(!brotherInfo.IsGroundeds[0])
            {
                brotherInfo.RemoveFirstInfo();
            }
            else
            {
                if(anim != null)
                {
                    anim.SetTrigger("Idle");
                }
                brotherInfo.ForceCurrentClipIdle();
            }
        }

        if (idle)
        {
            fadingIn = true;
        }
        else
        {
            fadingIn = false;
        }
    }
}
