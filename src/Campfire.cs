/*
 * Lights the campfire when planeManager.IsBackPlaneAndGravDir2 first becomes true, and swaps music
 * while that view holds. An onPlaneCorrectOrientation flag makes Update react only on entering or
 * leaving the view. Entering lights an unlit fire or plays the fire song; leaving asks
 * LevelManager to refresh hub music. Lighting fades out the current music and grows the fire in a
 * coroutine. If Complete was called first, it also tints the fire cyan and sets an achievement.
 */
using System.Collections;
using UnityEngine;

public class Campfire : MonoBehaviour
{
    [SerializeField] private bool turnedOn;
    [SerializeField] private Transform fire;
    private bool complete = false;
    public bool TurnedOn => turnedOn;

    [SerializeField] private AudioSource fireGrowSound;
    [SerializeField] private PlaneManager planeManager;
    private bool onPlaneCorrectOrientation = false;

    CampsiteManager campsite;

    private void Awake()
    {
        campsite = transform.parent.GetComponent<CampsiteManager>();
    }


    void Start()
    {
        // Lit fires start at full height and size, and unlit ones sunk at y −3.3 with scale 0.1.
        // The coroutine animates between these same two poses.
        if(!turnedOn)
        {
            fire.localPosition = new Vector3(fire.localPosition.x, -3.3f, fire.localPosition.z);
            fire.localScale = Vector3.one * 0.1f;
        }
        else
        {
            fire.localPosition = new Vector3(fire.localPosition.x, 0.565f, fire.localPosition.z);
            fire.localScale = Vector3.one * 1.11f;
        }
    }

    private void Update()
    {
        if(planeManager != null)
        {
            // The flag makes each branch run once per entry into or exit from the view instead of
            // every frame.
            if (!onPlaneCorrectOrientation)
            {
                if (planeManager.IsBackPlaneAndGravDir2())
                {
                    onPlaneCorrectOrientation = true;
                    if (!turnedOn)
                    {
                        turnedOn = true;
                        TurnOnFire();
                        campsite.TurnOnFire();
                    }
                    else
                    {
                        // An already-lit fire only switches music, choosing the song by whether
                        // Complete has been called.
                        if(!complete)
                        {
                            Singleton<AudioManager>.Instance.ChangeSong(27, 0, 0, false);
                        }
                        else
                        {
                            Singleton<AudioManager>.Instance.ChangeSong(28, 0, 0, false);
                        }
                    }
                    
                }
            }
            else
            {
                if(planeManager.IsNotBackPlane())
                {
                    onPlaneCorrectOrientation = false;
                    FindObjectOfType<LevelManager>().RefreshHubMusic();
                }
            }
        }
    }

    public void Complete()
    {
        complete = true;
    }

    public void TurnOnFire()
    {
        Singleton<AudioManager>.Instance.FadeOutCoroutine();

        // The complete flag is passed by value, so calling Complete after this does not change the
        // song the coroutine picks.
        StartCoroutine(TurnOnCoroutine(complete));

        if (complete)
        {
            Singleton<SteamWorksObjectScript>.Instance?.SetAchievement("REUNITE_THE_PAST");
            fire.GetComponent<SpriteRenderer>().color = Color.cyan;
        }

        fireGrowSound.volume = Singleton<AudioManager>.Instance.GetSFXMultipliedVolume();
        fireGrowSound.Play();
    }

    IEnumerator TurnOnCoroutine(bool complete)
    {
        float t = 0;

        bool songChanged = false;

        // After the 1 s wait, Lerp clamps t/0.8, so the fire reaches full size 0.8 s in. The loop
        // runs on to 1.5 s and changes the song once t passes 1 s.
        yield return new WaitForSeconds(1f);
        while (t < 1.5f)
        {
            fire.localPosition = new Vector3(fire.localPosition.x, Mathf.Lerp(-3.3f, 0.565f, t/0.8f), fire.localPosition.z);
            fire.localScale = Vector3.one * Mathf.Lerp(0.1f, 1.11f, t/0.8f);

            if(!songChanged && t > 1f)
            {
                songChanged = true;

                if (!complete)
                {
                    Singleton<AudioManager>.Instance.ChangeSong(27, 0, 0, false);
                }
                else
                {
                    Singleton<AudioManager>.Instance.ChangeSong(28, 0, 0, false);
                }
            }

            t += Time.deltaTime;
            yield return null;
        }

        fire.localPosition = new Vector3(fire.localPosition.x, 0.565f, fire.localPosition.z);
        fire.localScale = Vector3.one * 1.11f;
    }
}
