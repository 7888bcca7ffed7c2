/*
 * Scrolls a credits panel upward each frame and then plays one of two endings, picked by
 * choseToAscend. The ascend ending plays a video one second after the scroll ends. The other fades
 * to black, fades in an ending photo, then waits for the fast-forward input before fading the
 * photo out. Both paths end in ReturnToHub, which hands control to the scene's FinaleGoalOrb and
 * deactivates this object. The fast-forward input is held in a flag by the action callbacks and is
 * read both to speed up scrolling and to leave the final photo.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using PixelCrushers.DialogueSystem;

public class ScrollingCredits : MonoBehaviour {

    [SerializeField] Image FadeFilter;
    [SerializeField] RectTransform ScrollingPart;
    [SerializeField] Image EndingPhoto;

    [SerializeField] GameObject VideoPlayerGameObject;
    [SerializeField] VideoPlayer videoPlayer;

    [SerializeField] List<GameObject> GoHomePhotos;

    bool scrollingPartEnded;
    InputActions Actions;
    bool fastForward;

    public bool choseToAscend;
    bool waitForInputToGoToHub;

    private void Awake() {
        Actions = new InputActions();
        // performed sets the flag and canceled clears it, so fastForward stays true only while the
        // input is held.
        Actions.UI.FastForward.performed += ctx => { fastForward = true; };
        Actions.UI.FastForward.canceled += ctx => { fastForward = false; };
    }

    private void OnEnable() {
        Actions.UI.Enable();

        // Checked each time the object is enabled, so choseToAscend must already be set when it
        // becomes active for the photos to be hidden.
        if (choseToAscend) {
            foreach (GameObject photo in GoHomePhotos)
                photo.SetActive(false);
        }
    }
    private void OnDisable() {
        Actions.UI.Disable();
    }
    // Start is called before the first frame update
    void Start() {
        Singleton<AudioManager>.Instance.ChangeSong(31, 0);
        // Fades the black filter from opaque to clear after a one-second wait, revealing the
        // credits.
        StartCoroutine(FadeBlackFilter(false, false));
    }

    // Update is called once per frame
    void Update() {


        if (!scrollingPartEnded) {
            // Speed in units per second: 50 normally, 75 for the ascend ending, times 18 while
            // fast-forward is held. For example, ascend with fast-forward gives 75 * 18 = 1350.
            ScrollingPart.anchoredPosition += Vector2.up * Time.deltaTime * (choseToAscend ? 75 : 50) * (fastForward ? 18 : 1);
        }
    

        if (!scrollingPartEnded) {
            // The panel counts as finished once it has risen further than its own height;
            // scrollingPartEnded makes this branch run only once.
            if (ScrollingPart.anchoredPosition.y > ScrollingPart.rect.height) {
                scrollingPartEnded = true;

                if (choseToAscend) {
                    Invoke("PlayVideo", 1.0f);
                } else {
                    StartCoroutine(FadeBlackFilter(true, true));
                }
            }
        }
        // waitForInputToGoToHub is set only at the end of the photo fade-in and is cleared here,
        // so the fade-out starts once.
        if (fastForward && waitForInputToGoToHub) {
            waitForInputToGoToHub = false;

            StartCoroutine(FadeOutPhotoAndGoToHub());
        }
    }
    /// <summary>
    /// Waits 1 second, then fades for 5 seconds; alpha is t / 5, so it is 0.5 at t = 2.5. With
    /// callNextPart it waits 2 more seconds and fades the ending photo in over 5.
    /// </summary>
    IEnumerator FadeBlackFilter(bool fadeIn = true, bool callNextPart = false) {

        yield return new WaitForSeconds(1);

        float t = 0;
        while (t < 5.0f) {
            t += Time.deltaTime;

            FadeFilter.color = new Color(0, 0, 0, fadeIn ? t / 5.0f : 1 - t / 5.0f);

            yield return null;
        }

        if (callNextPart) {
            yield return new WaitForSeconds(2);

            //phase in second photo
            t = 0;
            while (t < 5.0f) {
                t += Time.deltaTime;

                EndingPhoto.color = new Color(1, 1, 1, t / 5.0f);

                yield return null;
            }

            waitForInputToGoToHub = true;
        }

    }

    IEnumerator FadeOutPhotoAndGoToHub() {

        float t = 0;
        while (t < 5.0f) {
            t += Time.deltaTime;

            EndingPhoto.color = new Color(1, 1, 1, 1 - t / 5.0f);

            yield return null;
        }

        yield return new WaitForSeconds(2);

        ReturnToHub();

    }

    void PlayVideo() {
        VideoPlayerGameObject.SetActive(true);
        // isLooping is false, so loopPointReached fires once when the clip finishes.
        videoPlayer.loopPointReached += OnVideoFinished;

        // Routes track 0 of the video's audio through the AudioManager's source.
        videoPlayer.SetTargetAudioSource(0, Singleton<AudioManager>.Instance.GetAudioSource());

        videoPlayer.isLooping = false;
        videoPlayer.Play();
    }

    void OnVideoFinished(VideoPlayer vp) {
        Invoke("ReturnToHub", 2.0f);
    }

    void ReturnToHub() {
        // Deactivating the object also runs OnDisable, which turns off the UI actions.
        FindObjectOfType<FinaleGoalOrb>().GoToHub();
        gameObject.SetActive(false);
    }

}
