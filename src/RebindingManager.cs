using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class RebindingManager : MonoBehaviour
{
    public InputActionAsset Actions;
    public InputAction ChosenAction;
    public InputActionRebindingExtensions.RebindingOperation rebindingOperation;

    public TMP_Text RebindTextDisplay;

    // Start is called before the first frame update
    void Start()
    {
        ChosenAction = new InputAction();
        // On first launch the "rebinds" key is absent and GetString returns its default.
        Actions.LoadBindingOverridesFromJson(PlayerPrefs.GetString("rebinds"));
    }

    public void StartRebinding(string actionname)
    {
        ChosenAction = Actions.FindAction(actionname);
        Debug.Log(ChosenAction?.name);
        if (ChosenAction == null)
        {
            Debug.LogError("Action: " + actionname + " not found");
            return;
        }
        ChosenAction.Disable();

        // Only binding 0 is rebound; mouse controls are ignored, gamepad Start cancels (an operation
        // keeps one canceling control, so Escape cancels in Update), and a 0.1 s wait lets a better
        // match replace the first one.
        rebindingOperation = ChosenAction.PerformInteractiveRebinding(0).WithControlsExcluding("Mouse")
            .WithCancelingThrough("<Gamepad>/start").OnMatchWaitForAnother(.1f).OnComplete(operation => RebindComplete()).OnCancel(operation => RebindCanceled()).Start();

    }

    void RebindComplete()
    {
        // Writes the binding's current state back as an override so SaveBindingOverridesAsJson
        // includes it.
        ChosenAction.ApplyBindingOverride(ChosenAction.bindings[0]);
        Debug.Log(ChosenAction.name + " has input " + ChosenAction.bindings[0].ToString());
        string rebinds = Actions.SaveBindingOverridesAsJson();
        PlayerPrefs.SetString("rebinds", rebinds);
        PlayerPrefs.Save();

        // The operation must be disposed before the action is enabled again; OnDisable covers a
        // rebind still open when the object goes away.
        rebindingOperation.Dispose();
        ChosenAction.Enable();

    }

    void RebindCanceled()
    {
        // A canceled rebind keeps the old binding; the action is given back as on completion.
        rebindingOperation.Dispose();
        ChosenAction.Enable();
    }

    private void OnDisable()
    {
        rebindingOperation?.Dispose();
    }

    // Update is called once per frame
    void Update()
    {
        if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
            rebindingOperation?.Cancel();
    }
}
