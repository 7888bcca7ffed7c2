/*
 * Drives a hold-to-restart overlay. While the restart input is held, nine UI images fade in and
 * two progress rings fill in timed phases; on release they fade back out from wherever they
 * stopped. RestartPressed and RestartReleased flip the held flag and stamp heldStartTime or
 * releaseStartTime, and each frame Update turns the elapsed time into a call to SetImageStates or
 * ReleaseImageStates. GetCurrentStates snapshots alphas and fills at release so the fade-out
 * starts from what is on screen. ResetStates zeroes everything and parks both timestamps at -50 so
 * neither timed branch runs while idle.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RestartUI : MonoBehaviour
{
    /// <summary>
    /// Every colour write in this class is white with only alpha varying, so any tint set on these
    /// images in the editor is replaced on the first update.
    /// </summary>
    [SerializeField]
    private Image SmallCircle;
    [SerializeField]
    private Image LargeCircle;
    [SerializeField]
    private Image BlackCircle;
    [SerializeField]
    private Image GreenLoop;
    [SerializeField]
    private Image VioletLoop;
    [SerializeField]
    private Image RestartProgress;
    [SerializeField]
    private Image LeaveProgress;
    [SerializeField]
    private Image RestartIcon;
    [SerializeField]
    private Image LeaveIcon;

    /// <summary>
    /// Index 1 is shown while the matching ring is full and index 0 otherwise, so each list must
    /// hold at least two sprites or the indexing throws.
    /// </summary>
    [SerializeField]
    private List<Sprite> RestartProgressSprites;
    [SerializeField]
    private List<Sprite> LeaveProgressSprites;
    [SerializeField]
    private List<Sprite> RestartIconSprites;
    [SerializeField]
    private List<Sprite> LeaveIconSprites;



    /// <summary>
    /// Peak alpha for each image; the fade-ins and fade-outs multiply a 0 to 1 factor by these
    /// values.
    /// </summary>
    [SerializeField]
    private float SmallCircle_MaxAlpha;
    [SerializeField]
    private float LargeCircle_MaxAlpha;
    [SerializeField]
    private float BlackCircle_MaxAlpha;
    [SerializeField]
    private float GreenLoop_MaxAlpha;
    [SerializeField]
    private float VioletLoop_MaxAlpha;
    [SerializeField]
    private float RestartProgress_MaxAlpha;
    [SerializeField]
    private float LeaveProgress_MaxAlpha;
    [SerializeField]
    private float RestartIcon_MaxAlpha;
    [SerializeField]
    private float LeaveIcon_MaxAlpha;

    /// <summary>
    /// Alpha of each image captured by GetCurrentStates at release, used as the starting point of
    /// the fade-out in ReleaseImageStates.
    /// </summary>
    private float SmallCircle_CurrentAlpha;
    private float LargeCircle_CurrentAlpha;
    private float BlackCircle_CurrentAlpha;
    private float GreenLoop_CurrentAlpha;
    private float VioletLoop_CurrentAlpha;
    private float RestartProgress_CurrentAlpha;
    private float LeaveProgress_CurrentAlpha;
    private float RestartIcon_CurrentAlpha;
    private float LeaveIcon_CurrentAlpha;

    /// <summary>
    /// Fill amounts of the two rings captured at release; ReleaseImageStates drains them one after
    /// the other.
    /// </summary>
    private float RestartProgress_CurrentProgress;
    private float LeaveProgress_CurrentProgress;
    //flag to track key state
    private bool held = false;
    /// <summary>
    /// Time.time when the current hold began, or -50 after ResetStates.
    /// </summary>
    public float heldStartTime;
    /// <summary>
    /// Time.time of the last release, or -50 after ResetStates, which puts Update's one-second
    /// release window far in the past.
    /// </summary>
    private float releaseStartTime;

    /// <summary>
    /// Filled once in Start, so only NPCInteract objects present at that moment are closed while
    /// the button is held.
    /// </summary>
    private NPCInteract[] NPCSPresent;

    private AudioSource audioSource;
    [SerializeField]
    private AudioClip RestartCharge_1_SFX;
    [SerializeField]
    private AudioClip RestartCharge_2_SFX;
    /// <summary>
    /// Inspector volume kept as a base, so each Play sets the volume to this times the current SFX
    /// multiplier instead of compounding the previously scaled value.
    /// </summary>
    private float originalSFXVolume;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        originalSFXVolume = audioSource.volume;

        NPCSPresent = FindObjectsOfType<NPCInteract>(); //find all in scene, these should be cleared between scene changes.

        // Hides every image before the first press and parks both timestamps, so Update does
        // nothing until RestartPressed.
        ResetStates();
    }

    /// <summary>
    /// Starts a new hold from a blank overlay and plays the first charge clip; BlackCircle is
    /// enabled only when inHubLevel is true.
    /// </summary>
    public void RestartPressed(bool inHubLevel)
    {
        held = true;

        //check if in a hub level
        BlackCircle.enabled = inHubLevel; 

        // ResetStates must run before heldStartTime is stamped, because it overwrites
        // heldStartTime with -50.
        ResetStates();
        heldStartTime = Time.time;
        
        // Restoring the first clip also re-arms the clip check in SetImageStates, so the second
        // clip can play once again during this hold.
        audioSource.clip = RestartCharge_1_SFX;
        audioSource.volume = originalSFXVolume * Singleton<AudioManager>.Instance.GetSFXMultipliedVolume();
        audioSource.Play();
    }

    /// <summary>
    /// Ends a hold. The snapshot is taken before anything else changes, so the fade-out starts from
    /// the exact alphas and fills on screen; sprites then revert to index 0.
    /// </summary>
    public void RestartReleased()
    {
        held = false;
        GetCurrentStates();
        ResetLitSprites();
        releaseStartTime = Time.time;

        audioSource.Stop();
    }


    void Update()
    {
        if (held)
        {
            SetImageStates(Time.time - heldStartTime);

            foreach (NPCInteract NPC in NPCSPresent)
            {
                // Runs every frame for as long as the button is held, not just once at press.
                NPC.EndDialogue(true);
            }
         }

        //gradually bring things back in
        else if (Time.time - releaseStartTime < 1)
        {
            // The window is one second, but ReleaseImageStates calls ResetStates after 0.5 s. That
            // sets releaseStartTime to -50, making the elapsed time at least 50 and closing the
            // window early.
            ReleaseImageStates(Time.time - releaseStartTime);
        }
    }

    /// <summary>
    /// Maps seconds held to seven phases: fade-in with the restart ring filling (0 to 0.8 s),
    /// restart ring full and lit (to 1.5 s), cross-fade from restart to leave (to 1.8 s), leave
    /// ring filling with the second clip (to 2.6 s), leave ring full and lit (to 4 s), everything
    /// fading and draining (to 4.5 s), then hidden. When GameManager.Instance.inLevel is true,
    /// every phase after 1.5 s is skipped and the overlay goes straight to the hidden branch.
    /// </summary>
    private void SetImageStates(float heldTime)
    {
        // LeaveIcon is not written in this phase, so it keeps the zero alpha set by ResetStates.
        if (heldTime < 0.8f)
        {
            float alphaFactor = Mathf.Clamp01(heldTime / 0.5f); // fading in over the first 0.5 seconds

            SmallCircle.color = new Color(1, 1, 1, alphaFactor * SmallCircle_MaxAlpha);
            LargeCircle.color = new Color(1, 1, 1, alphaFactor * LargeCircle_MaxAlpha);
            BlackCircle.color = new Color(1, 1, 1, alphaFactor * BlackCircle_MaxAlpha);
            GreenLoop.color = new Color(1, 1, 1, alphaFactor * GreenLoop_MaxAlpha);
            VioletLoop.color = new Color(1, 1, 1, alphaFactor * VioletLoop_MaxAlpha);
            RestartProgress.color = new Color(1, 1, 1, alphaFactor * RestartProgress_MaxAlpha);
            LeaveProgress.color = new Color(1, 1, 1, alphaFactor * LeaveProgress_MaxAlpha);
            RestartIcon.color = new Color(1, 1, 1, alphaFactor * RestartIcon_MaxAlpha);

            float Normalised_Progress_Lerp = heldTime / 0.8f;

            // Squaring eases the fill: at 0.4 s held the fill is (0.4 / 0.8)² = 0.25, reaching 1
            // at 0.8 s.
            RestartProgress.fillAmount = Mathf.Pow(Normalised_Progress_Lerp, 2);
        }
        else if(heldTime < 1.5f)
        {
            RestartProgress.fillAmount = 1;
            RestartProgress.sprite = RestartProgressSprites[1];
            RestartIcon.sprite = RestartIconSprites[1];
        }
        else if (heldTime < 1.8f && GameManager.Instance.inLevel == false)
        {
            // Runs 0 to 1 over 1.5 to 1.8 s. At 1.65 s it is 0.5, giving RestartProgress an alpha
            // of 0.75 and the restart icon half its maximum.
            float Normalised_Progress_Lerp = (heldTime - 1.5f) / (1.8f - 1.5f);
            RestartProgress.sprite = RestartProgressSprites[0]; 
            RestartIcon.sprite = RestartIconSprites[0];

            // This alpha is an absolute 1 to 0.5 and is not scaled by RestartProgress_MaxAlpha.
            RestartProgress.color = new Color(1, 1, 1, Mathf.Lerp(1, 0.5f, Normalised_Progress_Lerp));
            RestartIcon.color = new Color(1, 1, 1, (1 - Normalised_Progress_Lerp) * RestartIcon_MaxAlpha);
            LeaveProgress.color = new Color(1, 1, 1, Normalised_Progress_Lerp * LeaveProgress_MaxAlpha);
            LeaveIcon.color = new Color(1, 1, 1, Normalised_Progress_Lerp * LeaveIcon_MaxAlpha);
        }
        else if (heldTime < 2.6f && GameManager.Instance.inLevel == false)
        {
            // Comparing the clip makes the second charge sound start only on the first frame of
            // this phase.
            if (audioSource.clip != RestartCharge_2_SFX)
            {
                audioSource.clip = RestartCharge_2_SFX;
                audioSource.volume = originalSFXVolume * Singleton<AudioManager>.Instance.GetSFXMultipliedVolume();
                audioSource.Play();
            }

            float Normalised_Progress_Lerp = (heldTime - 1.8f) / (2.6f - 1.8f);
            // Same squared easing over 0.8 s as the restart ring: at 2.2 s the leave fill is 0.25.
            LeaveProgress.fillAmount = Mathf.Pow(Normalised_Progress_Lerp, 2);

            RestartIcon.color = new Color(1, 1, 1, 0);
            LeaveIcon.color = new Color(1, 1, 1, LeaveIcon_MaxAlpha);
        }
        else if (heldTime < 4f && GameManager.Instance.inLevel == false)
        {
            LeaveProgress.fillAmount = 1;
            LeaveProgress.sprite = LeaveProgressSprites[1];
            LeaveIcon.sprite = LeaveIconSprites[1];

            RestartIcon.color = new Color(1, 1, 1, 0);
        }
        else if (heldTime < 4.5f && GameManager.Instance.inLevel == false)
        {
            LeaveProgress.sprite = LeaveProgressSprites[0];
            LeaveIcon.sprite = LeaveIconSprites[0];
            RestartIcon.color = new Color(1, 1, 1, 0);

            // The leave ring drains over 4.0 to 4.2 s and the restart ring over 4.2 to 4.4 s.
            // Before 4.2 s the second value is negative, so the clamped restart fill stays at 1.
            float Normalised_FadeOut_Lerp = (heldTime - 4.0f) / (4.2f - 4.0f);
            float Normalised_FadeOut_Lerp_2 = ((heldTime - 4.2f) / (4.4f - 4.2f));

            LeaveProgress.fillAmount = Mathf.Clamp01(1 - Normalised_FadeOut_Lerp);
            RestartProgress.fillAmount = Mathf.Clamp01(1 - Normalised_FadeOut_Lerp_2);

            float alphaFactor = 1 - (heldTime - 4.0f) / (4.5f - 4.0f); // fading over the next 0.5 seconds

            SmallCircle.color = new Color(1, 1, 1, alphaFactor * SmallCircle_MaxAlpha);
            LargeCircle.color = new Color(1, 1, 1, alphaFactor * LargeCircle_MaxAlpha);
            BlackCircle.color = new Color(1, 1, 1, alphaFactor * BlackCircle_MaxAlpha);
            GreenLoop.color = new Color(1, 1, 1, alphaFactor * GreenLoop_MaxAlpha);
            VioletLoop.color = new Color(1, 1, 1, alphaFactor * VioletLoop_MaxAlpha);
            RestartProgress.color = new Color(1, 1, 1, alphaFactor * RestartProgress_MaxAlpha * 0.5f); //set to be 50% dimmer than if it were fading in
            LeaveProgress.color = new Color(1, 1, 1, alphaFactor * LeaveProgress_MaxAlpha);
            LeaveIcon.color = new Color(1, 1, 1, alphaFactor * LeaveIcon_MaxAlpha);
        }
        else
        {
            // Reached after 4.5 s, or after 1.5 s when inLevel is true.
            SmallCircle.color = new Color(1, 1, 1, 0);
            LargeCircle.color = new Color(1, 1, 1, 0);
            BlackCircle.color = new Color(1, 1, 1, 0);
            GreenLoop.color = new Color(1, 1, 1, 0);
            VioletLoop.color = new Color(1, 1, 1, 0);
            RestartProgress.color = new Color(1, 1, 1, 0);
            LeaveProgress.color = new Color(1, 1, 1, 0);
            LeaveIcon.color = new Color(1, 1, 1, 0);
            RestartIcon.color = new Color(1, 1, 1, 0);
        }
    }


    public void ResetLitSprites()
    {
        RestartProgress.sprite = RestartProgressSprites[0];
        LeaveProgress.sprite = LeaveProgressSprites[0];
        RestartIcon.sprite = RestartIconSprites[0];
        LeaveIcon.sprite = LeaveIconSprites[0];
    }

    /// <summary>
    /// Snapshot read by ReleaseImageStates; it has to be taken before ResetStates, which zeroes
    /// everything it reads.
    /// </summary>
    public void GetCurrentStates()
    {
        SmallCircle_CurrentAlpha = SmallCircle.color.a;
        LargeCircle_CurrentAlpha = LargeCircle.color.a;
        BlackCircle_CurrentAlpha = BlackCircle.color.a;
        GreenLoop_CurrentAlpha = GreenLoop.color.a;
        VioletLoop_CurrentAlpha = VioletLoop.color.a;
        RestartProgress_CurrentAlpha = RestartProgress.color.a;
        LeaveProgress_CurrentAlpha = LeaveProgress.color.a;
        RestartIcon_CurrentAlpha = RestartIcon.color.a;
        LeaveIcon_CurrentAlpha = LeaveIcon.color.a;
        RestartProgress_CurrentProgress = RestartProgress.fillAmount;
        LeaveProgress_CurrentProgress = LeaveProgress.fillAmount;
    }


    /// <summary>
    /// Fades the overlay out over 0.5 s from the release snapshot, then calls ResetStates once.
    /// </summary>
    private void ReleaseImageStates(float releasedTime)
    {
        if (releasedTime < 0.5f)
        {
            float Normalised_FadeOut_Lerp = releasedTime / 0.5f;

            // The three circles fade linearly from their snapshot alpha to 0.
            SmallCircle.color = new Color(1, 1, 1, Mathf.Lerp(SmallCircle_CurrentAlpha, 0, Normalised_FadeOut_Lerp));
            LargeCircle.color = new Color(1, 1, 1, Mathf.Lerp(LargeCircle_CurrentAlpha, 0, Normalised_FadeOut_Lerp));
            BlackCircle.color = new Color(1, 1, 1, Mathf.Lerp(BlackCircle_CurrentAlpha, 0, Normalised_FadeOut_Lerp));

            // Loops, rings and icons use f·(1−f)·snapshot instead. Their alpha is 0 at release,
            // rises to a quarter of the snapshot at 0.25 s, and is back to 0 at 0.5 s.
            GreenLoop.color = new Color(1, 1, 1, Normalised_FadeOut_Lerp * Mathf.Lerp(GreenLoop_CurrentAlpha, 0, Normalised_FadeOut_Lerp));
            VioletLoop.color = new Color(1, 1, 1, Normalised_FadeOut_Lerp * Mathf.Lerp(VioletLoop_CurrentAlpha, 0, Normalised_FadeOut_Lerp));

            RestartProgress.color = new Color(1, 1, 1, Normalised_FadeOut_Lerp * Mathf.Lerp(RestartProgress_CurrentAlpha, 0, Normalised_FadeOut_Lerp));
            LeaveProgress.color = new Color(1, 1, 1, Normalised_FadeOut_Lerp * Mathf.Lerp(LeaveProgress_CurrentAlpha, 0, Normalised_FadeOut_Lerp));

            RestartIcon.color = new Color(1, 1, 1, Normalised_FadeOut_Lerp * Mathf.Lerp(RestartIcon_CurrentAlpha, 0, Normalised_FadeOut_Lerp));
            LeaveIcon.color = new Color(1, 1, 1, Normalised_FadeOut_Lerp * Mathf.Lerp(LeaveIcon_CurrentAlpha, 0, Normalised_FadeOut_Lerp));

            // Both fills drain as one bar of length R+L, leave first: the leave fill reaches 0
            // when f = L/(R+L), then the restart fill drains for the rest. With R = 1 and L = 0.5,
            // leave is empty at f = 1/3, restart is 0.5 at f = 2/3 and 0 at f = 1; before f
            // reaches 1/3 the clamp keeps restart full.
            LeaveProgress.fillAmount = LeaveProgress_CurrentProgress - Mathf.Min(Normalised_FadeOut_Lerp * (RestartProgress_CurrentProgress + LeaveProgress_CurrentProgress), LeaveProgress_CurrentProgress);
            RestartProgress.fillAmount = RestartProgress_CurrentProgress - Mathf.Clamp01((Normalised_FadeOut_Lerp - (LeaveProgress_CurrentProgress / (RestartProgress_CurrentProgress + LeaveProgress_CurrentProgress))) * (RestartProgress_CurrentProgress + LeaveProgress_CurrentProgress) / (RestartProgress_CurrentProgress));

        }
        else
        {
            // Clears everything and sets releaseStartTime to -50, which stops Update from calling
            // this method again.
            ResetStates();
        }

    }

    /// <summary>
    /// Hides every image, empties both rings and sets both timestamps to -50, so the timed branches
    /// in Update stay inactive.
    /// </summary>
    public void ResetStates()
    {
        SmallCircle.color = new Color(1, 1, 1, 0);
        LargeCircle.color = new Color(1, 1, 1, 0);
        BlackCircle.color = new Color(1, 1, 1, 0);
        GreenLoop.color = new Color(1, 1, 1, 0);
        VioletLoop.color = new Color(1, 1, 1, 0);
        RestartProgress.color = new Color(1, 1, 1, 0);
        RestartIcon.color = new Color(1, 1, 1, 0);
        LeaveProgress.color = new Color(1, 1, 1, 0);
        LeaveIcon.color = new Color(1, 1, 1, 0);

        RestartProgress.fillAmount = 0;
        LeaveProgress.fillAmount = 0;

        heldStartTime = -50;
        releaseStartTime = -50;
    }

}
