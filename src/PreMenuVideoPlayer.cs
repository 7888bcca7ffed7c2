/*
 * Plays the intro video once it is prepared, then loads the main menu when the video ends, when a
 * key skips it, or when its length plus 2 seconds have passed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.SceneManagement;
using PixelCrushers;
public class PreMenuVideoPlayer : MonoBehaviour
{
    public VideoPlayer videoPlayer;
    public float waitTime = .1f; // Adjust this if needed
    public bool allowSkip = true;

    private bool videoEnded = false;
    void Start()
    {
        videoPlayer.loopPointReached += OnVideoEnd;
        videoPlayer.Prepare();

        StartCoroutine(TryPlayVideo());
    }
    private IEnumerator TryPlayVideo()
    {
        while (!videoPlayer.isPrepared)
        {
            Debug.Log("Waiting for video player...");
            yield return null;
        }

        yield return new WaitForSeconds(waitTime);

        videoPlayer.Play();

        // The 2 s margin covers a late start: a 10 s clip waits at most 12 s.
        float timeout = (float)videoPlayer.length + 2f;
        float elapsed = 0f;

        while (!videoEnded && elapsed < timeout)
        {
            elapsed += Time.deltaTime;

            if (allowSkip && Input.anyKeyDown)
            {
                Debug.Log("Video skipped by input.");
                videoPlayer.Stop();
                break;
            }

            yield return null;
        }

        // If OnVideoEnd has fired, it has already loaded the menu and set videoEnded, so the menu
        // is not loaded a second time.
        if (!videoEnded)
        {
            LoadMainMenu();
        }
    }
    void OnVideoEnd(VideoPlayer vp)
    {
        videoEnded = true;
        LoadMainMenu();
    }
    void LoadMainMenu()
    {
        PixelCrushers.SaveSystem.LoadScene("MainMenu");
        // After the menu load is requested, the scene at build index 0 is unloaded and
        // unreferenced assets are freed.
        SceneManager.UnloadSceneAsync(0);
        Resources.UnloadUnusedAssets();
    }
}
