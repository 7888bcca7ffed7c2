/*
 * Runs the finale scene's story steps. On enable it sets the music, and if NPCManager says the
 * finale already began, it shows the goal orb and hides the brother, stranger and reunion trigger.
 * While enabled it hooks four handlers to StrangerComicEnded, so the comic started by
 * ActivateStrangerComicStrip leads to the stranger appearing, the surprise animations, the
 * stranger conversation and the brother being shut off. SetFinaleActive marks the finale started,
 * shows the orb and saves. Several steps share globalVolume and turn on the same vignette and
 * split-toning look.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class FinaleStoryScript : MonoBehaviour
{
    [SerializeField]
    private GameObject PlayerCharacter;
    [SerializeField]
    private GameObject BrotherCharacter;
    [SerializeField]
    private GameObject ReunionTriggerObj;

    [SerializeField]
    private GameObject BrotherPrompt;
    [SerializeField]
    private GameObject StrangerCharacter;
    [SerializeField]
    private int PhotoStoryComicIndex;
    [SerializeField]
    private int StrangerStoryComicIndex;
    [SerializeField]
    private GameObject FinaleComicCanvasRef;
    [SerializeField]
    private GameObject goalOrb;

    //visible when finale begins
    Volume globalVolume;

    //args for sequences
    public bool conversationHad = false;
    StoryEvents storyEvents;
    GameObject currentComic;
    Player player;
    ReunionTrigger reunionTrigger;

    /// <summary>
    /// Awake runs before OnEnable, so these lookups are already in place when OnEnable calls
    /// GetFinaleActive, which reads globalVolume.
    /// </summary>
    private void Awake()
    {
        player = FindObjectOfType<Player>();
        reunionTrigger = FindObjectOfType<ReunionTrigger>();
        globalVolume = FindObjectOfType<Volume>();
    }

    /// <summary>
    /// The same four methods are removed in OnDisable, so disabling and re-enabling the object
    /// doesn't register them twice.
    /// </summary>
    private void OnEnable()
    {
        GetFinaleActive();
        StoryEvents.current.StrangerComicEnded.AddListener(ActivateStrangerConversation);
        StoryEvents.current.StrangerComicEnded.AddListener(ActivateStrangerGameObject);
        StoryEvents.current.StrangerComicEnded.AddListener(ActivateStrangerAnimations);
        StoryEvents.current.StrangerComicEnded.AddListener(DeactivateBrotherTalk);
    }

    private void OnDisable()
    {
        StoryEvents.current.StrangerComicEnded.RemoveListener(ActivateStrangerConversation);
        StoryEvents.current.StrangerComicEnded.RemoveListener(ActivateStrangerGameObject);
        StoryEvents.current.StrangerComicEnded.RemoveListener(ActivateStrangerAnimations);
        StoryEvents.current.StrangerComicEnded.RemoveListener(DeactivateBrotherTalk);
    }

    public void ActivateBrotherConversation()
    {
        PixelCrushers.DialogueSystem.DialogueManager.StartConversation("Brother 2", this.PlayerCharacter.transform, this.BrotherCharacter.transform);
    }

    /// <summary>
    /// Turning off the brother's BoxCollider and prompt stops further talks with him. The vignette
    /// and split toning change only if the volume profile already holds those overrides.
    /// </summary>
    public void DeactivateBrotherTalk()
    {
        BrotherCharacter.GetComponent<BoxCollider>().enabled = false;
        BrotherPrompt.SetActive(false);
        if (globalVolume.profile.TryGet<Vignette>(out var vignette))
        {
            vignette.active = true;
            vignette.intensity.value = 0.2f;
        }
        if (globalVolume.profile.TryGet<SplitToning>(out var splitTone))
        {
            splitTone.active = true;
        }
    }


    public void ActivatePhotoComicStrip()
    {
        StoryEvents.current.MemoryShardTrigger(PhotoStoryComicIndex, null);
    }

    /// <summary>
    /// globalVolume is looked up again before the comic, so later post-effect steps use the Volume
    /// present at that time.
    /// </summary>
    public void ActivateStrangerComicStrip()
    {
        Singleton<AudioManager>.Instance.ChangeSong(29);
        globalVolume = FindObjectOfType<Volume>();
        StoryEvents.current.MemoryShardTrigger(StrangerStoryComicIndex, null);
    }

    public void ActivateStrangerGameObject()
    {
        StrangerCharacter.SetActive(true);
    }

    public void ActivateStrangerConversation()
    {
        PixelCrushers.DialogueSystem.DialogueManager.StartConversation("Stranger - Finale", this.PlayerCharacter.transform, this.StrangerCharacter.transform);
    }

    /// <summary>
    /// Player and ReunionTrigger are looked up anew on each call rather than taken from the fields
    /// cached in Awake.
    /// </summary>
    public void ActivateStrangerAnimations()
    {
        FindObjectOfType<Player>().StrangerSurprised(StrangerCharacter.transform);
        FindObjectOfType<ReunionTrigger>().StrangerSurprised(StrangerCharacter.transform);
    }

    public void ActivateGoalOrb()
    {
        goalOrb.SetActive(true);
        if (globalVolume.profile.TryGet<Vignette>(out var vignette))
        {
            vignette.active = true;
            vignette.intensity.value = 0.2f;
        }
        if (globalVolume.profile.TryGet<SplitToning>(out var splitTone))
        {
            splitTone.active = true;
        }
    }

    /// <summary>
    /// Runs on every enable. When the finale has already started, it puts back the orb, the post
    /// effects and track 29. It also removes the brother, the stranger and the reunion trigger so
    /// they can't be used again.
    /// </summary>
    public void GetFinaleActive()
    {
        //if finale has started, bro and stranger are no longer an option.
        if (NPCManager.current.finaleStarted == true)
        {
            ActivateGoalOrb();
            BrotherCharacter.SetActive(false);
            StrangerCharacter.SetActive(false);
            ReunionTriggerObj.SetActive(false);
            //if not you should see happy vibes track.
            Singleton<AudioManager>.Instance.ChangeSong(29);
        }
        else
        {
            //if finale has not started you should hear this track
            Singleton<AudioManager>.Instance.ChangeSong(26);
        }
    }

    //triggerred by interactions in npc manager
    public void SetFinaleActive()
    {
        Singleton<AudioManager>.Instance.ChangeSong(29);
        NPCManager.current.finaleStarted = true;
        goalOrb.SetActive(true);

        if (globalVolume.profile.TryGet<Vignette>(out var vignette))
        {
            vignette.active = true;
            vignette.intensity.value = 0.2f;
        }
        if (globalVolume.profile.TryGet<SplitToning>(out var splitTone))
        {
            splitTone.active = true;
        }

        // The save runs only after finaleStarted has been set to true.
        Singleton<GameManager>.Instance.CreateSaveFile();

        //also end previous interactions.
        player.EndStrangerSurprised();
        reunionTrigger.EndAngry();
    }


}
