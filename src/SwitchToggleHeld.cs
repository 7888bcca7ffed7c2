/*
 * Turns a switch into a contact trigger. Each frame it box-casts in four directions for anything
 * on four layers. When contact starts, and for held switches also when it ends, it flips isHeld,
 * plays a sound and calls ToggleSwitchStates on the scene's StateManager.
 */
using System.Collections.Generic;
using UnityEngine;

public class SwitchToggleHeld : MonoBehaviour
{
    private List<SwitchState> switchStates = new List<SwitchState>();
    private List<SwitchToggleTiles> switchToggleTiles = new List<SwitchToggleTiles>();
    /// <summary>
    /// These are local directions, turned into world directions by TransformDirection in
    /// IsHeldRaycast.
    /// </summary>
    private List<Vector3> RaycastDirections = new List<Vector3>() { Vector3.up, Vector3.down, Vector3.left, Vector3.right };

    public bool isHeld = false;
    public bool isHeldSwitch = false;

    private AudioSource audioSource;
    [SerializeField]
    private AudioClip RegularSFX;
    [SerializeField] private AudioClip HeldSFX;
    [SerializeField] private AudioClip ReleaseSFX;

    private float buttonCooldown = 0.0f;
    private float cooldownMax = 0.2f;

    // Start is called before the first frame update
    void Start()
    {
        audioSource = gameObject.GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        if (buttonCooldown > 0.0f)
        {
            buttonCooldown -= Time.deltaTime;
        }

        // Held switches skip the cooldown so that a release is caught on the same frame it
        // happens.
        if (buttonCooldown <= 0.0f || isHeldSwitch)
        {
            if (isHeldSwitch)
            {
                if (!isHeld && IsHeldRaycast())
                {
                    toggleButtons();
                }
                else if (isHeld && !IsHeldRaycast())
                {
                    toggleButtons();
                }
            }
            else
            {
                if (!isHeld && IsHeldRaycast())
                {
                    toggleButtons();
                }
            }

            // For a regular switch, contact ending only clears isHeld, with no sound or toggle, so
            // the next contact can press it again.
            if (isHeld && !IsHeldRaycast())
            {
                isHeld = !isHeld;
            }
        }
    }

    void toggleButtons()
    {
        isHeld = !isHeld;

        if (isHeldSwitch)
        {
            // Regular switches play whatever clip the AudioSource already holds.
            audioSource.clip = isHeld ? HeldSFX : ReleaseSFX;
        }

        audioSource.volume = Singleton<AudioManager>.Instance.GetSFXMultipliedVolume();
        audioSource.Play();

        StateManager stateManager = GameObject.FindObjectOfType<StateManager>();
        stateManager.ToggleSwitchStates();
        // With cooldownMax at 0.2 seconds, a regular switch at 60 fps stays unpressable for about
        // 12 frames.
        buttonCooldown = cooldownMax;
    }

    bool IsHeldRaycast()
    {
        foreach(var dir in RaycastDirections)
        {
            // The box has 0.02 half-extents and is cast only 0.008 units, so it detects
            // near-touching objects.
            if (Physics.BoxCast(transform.position, new Vector3(0.02f, 0.02f, 0.02f), transform.TransformDirection(dir), Quaternion.identity, 0.008f, 1 << LayerMask.NameToLayer("Player") | 1 << LayerMask.NameToLayer("Objects") | 1 << LayerMask.NameToLayer("OffPlaneObjects") | 1 << LayerMask.NameToLayer("OtherPlanesObjects")))
            {
                return true;
            }
        }
        return false;
    }
}
