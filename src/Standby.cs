/*
 * Runs an idle attract mode. It counts the seconds since the last input and, once they pass
 * StandbyTimer, pauses the AudioManager, shows the video and black background, hides the canvas
 * and hides and locks the cursor. A button press on any non-mouse device, or any performed action,
 * resets the count, and the next frame restores the menu and music. With playVideo off the timer
 * still counts, but nothing is switched.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Video;

public class Standby : MonoBehaviour
{
    [SerializeField] bool playVideo = true;

    [Header("CONFIG")]
    [SerializeField] InputActions Actions;
    [SerializeField] float StandbyTimer;

    [Header("TRAILER DISPLAY")]
    [SerializeField] GameObject VideoPlayer;
    [SerializeField] GameObject Canvas;
    [SerializeField] GameObject BlackBG;

    [SerializeField] public float passedTime;

    private void Awake() {
        // Created in Awake so that OnEnable, which runs next, has a Gameplay map to enable.
        Actions = new InputActions();
    }

    // Start is called before the first frame update
    void Start()
    {
        if (playVideo) {
            VideoPlayer.SetActive(false);
            BlackBG.SetActive(false);
            Canvas.SetActive(true);
        }

        passedTime = 0;

        // Hooks every action, but only the Gameplay map is enabled, so only its actions raise
        // performed.
        foreach (InputAction action in Actions) {
            action.performed += OnActionPerformed;
        }
    }

    private void OnEnable() {
        Actions.Gameplay.Enable();

    }
    private void OnDisable() {
        Actions.Gameplay.Disable();
    }
    private void OnDestroy() {
        Actions.Dispose();
    }

    void OnActionPerformed(InputAction.CallbackContext ctx) {
        if (playVideo)
            passedTime = 0;
    }

    public void ChangeVolume() {
        // Sets track 0 of the video to the AudioManager's background volume.
        if (playVideo)
            VideoPlayer.GetComponent<UnityEngine.Video.VideoPlayer>().SetDirectAudioVolume(0, Singleton<AudioManager>.Instance.GetBackgroundMultipliedVolume());
    }

    // Update is called once per frame
    void Update()
    {
        passedTime += Time.deltaTime;

        if (playVideo) {
            foreach (InputDevice device in InputSystem.devices) {
                // Any control pressed on a non-mouse device resets the timer; mouse devices are
                // skipped entirely here.
                if (device.allControls.Any(control => control.IsPressed()) && ((device is Mouse) == false)) {
                    passedTime = 0;
                    break;
                }
            }

            //if time passed
            if (passedTime > StandbyTimer) {

                // Both branches reapply their state on every frame they are taken, not just when
                // the state changes.
                Singleton<AudioManager>.Instance.Pause();

                VideoPlayer.SetActive(true);
                BlackBG.SetActive(true);
                Canvas.SetActive(false);

                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;

            } else {

                Singleton<AudioManager>.Instance.PlayAudio();

                VideoPlayer.SetActive(false);
                BlackBG.SetActive(false);
                Canvas.SetActive(true);

                // The cursor is made visible again only when the GameManager reports a mouse as
                // the active device.
                if (Singleton<GameManager>.Instance.newActiveDevice is Mouse)
                    Cursor.visible = true;

            }
        }
    }
}
