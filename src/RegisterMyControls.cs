using UnityEngine;
using PixelCrushers;
using UnityEngine.InputSystem;

/// <summary>
/// This is a base class for an entity that registers its own input actions
/// with the Dialogue System input device manager. We have this to automate
/// registration and unregistration.
/// </summary>
public class RegisterMyControls : MonoBehaviour
{

    /// <summary>
    /// Static flag shared by every instance: only the first enabled instance registers
    /// "SelectDialogue", and others skip it.
    /// </summary>
    protected static bool isRegistered = false;
    private bool didIRegister = false;
    private InputActions controls;

    private void Awake()
    {
        controls = new InputActions();
    }

    private void OnEnable()
    {
        if (!isRegistered)
        {
            isRegistered = true;
            didIRegister = true;

            controls.Enable();

            InputDeviceManager.RegisterInputAction("SelectDialogue", controls.Gameplay.SelectDialogue);
        }
    }

    /// <summary>
    /// Only the instance that registered may unregister, so disabling a non-owner leaves the shared
    /// action in place.
    /// </summary>
    private void OnDisable()
    {
        if (didIRegister)
        {
            isRegistered = false;
            didIRegister = false;

            controls.Disable();

            InputDeviceManager.UnregisterInputAction("SelectDialogue");
        }
    }
}
