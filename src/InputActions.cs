// The game's input actions, in the form of the class Unity generates from an .inputactions asset: it
// builds the asset (in code rather than from a JSON string) and wraps each action map in a struct.
// A new instance applies the rebinds that RebindingManager saved in PlayerPrefs "rebinds".
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public partial class @InputActions : IEnumerable<InputAction>
{
    public InputActionAsset asset { get; }

    /// <summary>
    /// Each new instance builds its own asset, so two instances keep separate enabled state, phases
    /// and callbacks for the same-named actions. GlobalInputManager enables one in OnEnable, and no
    /// map is active until Enable is called on the whole set or on one map's struct.
    /// </summary>
    public @InputActions()
    {
        // The asset is made in memory and owned by this object; Dispose destroys it, after which
        // none of the actions below can be used.
        asset = ScriptableObject.CreateInstance<InputActionAsset>();
        asset.name = "InputActions";

        // Gameplay
        m_Gameplay = asset.AddActionMap("Gameplay");
        // W, S, A and D feed the Up, Down, Left and Right parts of one composite, and the left
        // stick is a second binding on the same Vector2 action, so either device moves the player.
        m_Gameplay_Movement = Vector(m_Gameplay, "Movement", "<Keyboard>/w", "<Keyboard>/s", "<Keyboard>/a", "<Keyboard>/d", "<Gamepad>/leftStick");
        m_Gameplay_Jump = Button(m_Gameplay, "Jump", "<Keyboard>/space", "<Gamepad>/buttonSouth");
        // W is bound here and in Movement, so pressing W triggers both actions. The stick
        // direction counts as a button press once it is pushed past the press point.
        m_Gameplay_UpSlide = Button(m_Gameplay, "UpSlide", "<Keyboard>/w", "<Gamepad>/leftStick/up");
        m_Gameplay_Grabbing = Button(m_Gameplay, "Grabbing", "<Keyboard>/leftShift", "<Gamepad>/buttonWest");
        m_Gameplay_Rewind = Button(m_Gameplay, "Rewind", "<Keyboard>/z", "<Gamepad>/leftStickPress");
        // E is also Minimap NextMenu. The two are in different maps, so only the maps that are
        // enabled at that moment respond to it.
        m_Gameplay_DialogueActivate = Button(m_Gameplay, "DialogueActivate", "<Keyboard>/e", "<Gamepad>/buttonNorth");
        m_Gameplay_OpenStoryMenu = Button(m_Gameplay, "OpenStoryMenu", "<Keyboard>/tab", "<Gamepad>/select");
        m_Gameplay_SkipScene = Button(m_Gameplay, "SkipScene", "<Keyboard>/n", "<Gamepad>/dpad/up");
        m_Gameplay_ReloadScene = Button(m_Gameplay, "ReloadScene", "<Keyboard>/r", "<Gamepad>/dpad/down");
        // Escape is bound here, in SettingsMenu Cancel and in UI Cancel. Each enabled map that
        // holds it triggers its own action.
        m_Gameplay_PauseMenu = Button(m_Gameplay, "PauseMenu", "<Keyboard>/escape", "<Gamepad>/start");
        m_Gameplay_StopConversation = Button(m_Gameplay, "StopConversation", "<Keyboard>/backspace", "<Gamepad>/buttonEast");
        // The south button is bound to both Jump and SelectDialogue in this same map, so one press
        // performs both actions.
        m_Gameplay_SelectDialogue = Button(m_Gameplay, "SelectDialogue", "<Keyboard>/enter", "<Gamepad>/buttonSouth");
        m_Gameplay_GnomonicSwitch = Button(m_Gameplay, "GnomonicSwitch", "<Keyboard>/leftCtrl", "<Gamepad>/rightTrigger");
        // GnomonicLookingHeld and MMUpAndDown have the same two bindings and always trigger
        // together.
        m_Gameplay_GnomonicLookingHeld = Button(m_Gameplay, "GnomonicLookingHeld", "<Mouse>/middleButton", "<Gamepad>/rightStickPress");
        m_Gameplay_MMUpAndDown = Button(m_Gameplay, "MMUpAndDown", "<Mouse>/middleButton", "<Gamepad>/rightStickPress");
        // A Value action with two bindings follows whichever bound control is actuated most, so
        // mouse movement and the right stick do not add together.
        m_Gameplay_CameraMovement = Value(m_Gameplay, "CameraMovement", "<Mouse>/delta", "<Gamepad>/rightStick");
        // This action has only the right-stick binding, so it moves only when a gamepad stick is
        // used, never with the mouse.
        m_Gameplay_RightStickDetection = Value(m_Gameplay, "RightStickDetection", "<Gamepad>/rightStick");
        // Scroll y and right-stick y give values on different scales, so readers of this action
        // get differently sized numbers from each device. The stick's y also drives
        // CameraMovement.
        m_Gameplay_LobbyCameraZoom = Value(m_Gameplay, "LobbyCameraZoom", "<Mouse>/scroll/y", "<Gamepad>/rightStick/y");
        m_Gameplay_CameraZoomActivate = Button(m_Gameplay, "CameraZoomActivate", "<Keyboard>/leftAlt", "<Gamepad>/leftTrigger");
        // Left and right arrows form one axis, and the d-pad sides form a second. For example,
        // left arrow alone reads -1 and right arrow alone reads 1.
        m_Gameplay_RotateCamera = Axis(m_Gameplay, "RotateCamera", "<Keyboard>/leftArrow", "<Keyboard>/rightArrow", "<Gamepad>/dpad/left", "<Gamepad>/dpad/right");

        // Minimap
        m_Minimap = asset.AddActionMap("Minimap");
        m_Minimap_PrevMenu = Button(m_Minimap, "PrevMenu", "<Keyboard>/q", "<Gamepad>/leftShoulder");
        m_Minimap_NextMenu = Button(m_Minimap, "NextMenu", "<Keyboard>/e", "<Gamepad>/rightShoulder");
        m_Minimap_TeleportConfirm = Button(m_Minimap, "TeleportConfirm", "<Keyboard>/enter", "<Gamepad>/buttonSouth");
        m_Minimap_TeleportCancel = Button(m_Minimap, "TeleportCancel", "<Keyboard>/backspace", "<Gamepad>/buttonEast");
        // Act1 to Act5 have keyboard bindings only, so a gamepad cannot trigger them.
        m_Minimap_Act1 = Button(m_Minimap, "Act1", "<Keyboard>/1");
        m_Minimap_Act2 = Button(m_Minimap, "Act2", "<Keyboard>/2");
        m_Minimap_Act3 = Button(m_Minimap, "Act3", "<Keyboard>/3");
        m_Minimap_Act4 = Button(m_Minimap, "Act4", "<Keyboard>/4");
        m_Minimap_Act5 = Button(m_Minimap, "Act5", "<Keyboard>/5");

        // SettingsMenu
        m_SettingsMenu = asset.AddActionMap("SettingsMenu");
        // This has the same bindings as UI Cancel. Having its own map lets the settings menu
        // listen without the UI map being enabled.
        m_SettingsMenu_Cancel = Button(m_SettingsMenu, "Cancel", "<Keyboard>/escape", "<Gamepad>/buttonEast");

        // UI
        m_UI = asset.AddActionMap("UI");
        m_UI_Cancel = Button(m_UI, "Cancel", "<Keyboard>/escape", "<Gamepad>/buttonEast");
        m_UI_FastForward = Button(m_UI, "FastForward", "<Keyboard>/space", "<Gamepad>/buttonSouth");
        // Only the arrows and the left stick are bound, so right-stick input cannot move this
        // navigation.
        m_UI_NavigateWithoutRightJS = Vector(m_UI, "NavigateWithoutRightJS", "<Keyboard>/upArrow", "<Keyboard>/downArrow", "<Keyboard>/leftArrow", "<Keyboard>/rightArrow", "<Gamepad>/leftStick");
        m_UI_NextStoryComicPanel = Button(m_UI, "NextStoryComicPanel", "<Keyboard>/space", "<Gamepad>/buttonSouth");
        m_UI_RightStickScroll = Value(m_UI, "RightStickScroll", "<Gamepad>/rightStick");
        // The mouse scroll gives a Vector2 and the right stick is its gamepad counterpart on the
        // same Value action.
        m_UI_ScrollWheel = Value(m_UI, "ScrollWheel", "<Mouse>/scroll", "<Gamepad>/rightStick");
        m_UI_ToggleStoryMenu = Button(m_UI, "ToggleStoryMenu", "<Keyboard>/tab", "<Gamepad>/select");

        // UIMainMenu
        m_UIMainMenu = asset.AddActionMap("UIMainMenu");
        m_UIMainMenu_ActivateButton = Button(m_UIMainMenu, "ActivateButton", "<Keyboard>/enter", "<Gamepad>/buttonSouth");
        // The down arrow and d-pad down trigger IncreaseInt, and up triggers DecreaseInt.
        m_UIMainMenu_IncreaseInt = Button(m_UIMainMenu, "IncreaseInt", "<Keyboard>/downArrow", "<Gamepad>/dpad/down");
        m_UIMainMenu_DecreaseInt = Button(m_UIMainMenu, "DecreaseInt", "<Keyboard>/upArrow", "<Gamepad>/dpad/up");

        // Rebinds made in the settings (RebindingManager) reach every new set of actions.
        asset.LoadBindingOverridesFromJson(PlayerPrefs.GetString("rebinds"));
    }

    /// <summary>
    /// Adds a Button action with one plain binding per path, in argument order. For Jump, binding 0
    /// is space and binding 1 is the south button. Passing no paths gives an action with no
    /// bindings.
    /// </summary>
    static InputAction Button(InputActionMap map, string name, params string[] paths)
    {
        var action = map.AddAction(name, InputActionType.Button);
        foreach (var path in paths) action.AddBinding(path);
        return action;
    }

    /// <summary>
    /// Same as Button, but the action is a Value action, so it reports the control's current value
    /// continuously instead of press and release.
    /// </summary>
    static InputAction Value(InputActionMap map, string name, params string[] paths)
    {
        var action = map.AddAction(name, InputActionType.Value);
        foreach (var path in paths) action.AddBinding(path);
        return action;
    }

    /// <summary>A Vector2 action: a 2D-vector composite of four keys, then a stick.</summary>
    static InputAction Vector(InputActionMap map, string name, string up, string down, string left, string right, string stick)
    {
        // The composite takes binding index 0 and its four parts take 1 to 4, so the stick added
        // after them sits at index 5.
        var action = map.AddAction(name, InputActionType.Value);
        action.AddCompositeBinding("2DVector").With("Up", up).With("Down", down).With("Left", left).With("Right", right);
        action.AddBinding(stick);
        return action;
    }

    /// <summary>A float action from -1 to 1: a 1D-axis composite of two keys and one of two pad buttons.</summary>
    static InputAction Axis(InputActionMap map, string name, string negative, string positive, string padNegative, string padPositive)
    {
        // Both composites feed the same float action. Holding only the negative control gives -1
        // and only the positive gives 1.
        var action = map.AddAction(name, InputActionType.Value);
        action.AddCompositeBinding("1DAxis").With("Negative", negative).With("Positive", positive);
        // The pad pair is a separate composite, not extra parts of the first one, so the keys and
        // the d-pad each form their own axis.
        action.AddCompositeBinding("1DAxis").With("Negative", padNegative).With("Positive", padPositive);
        return action;
    }

    /// <summary>
    /// The asset enumerates the actions of every map in turn. This is how GlobalInputManager hooks
    /// performed on every action at once.
    /// </summary>
    public IEnumerator<InputAction> GetEnumerator() => asset.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// Enables or disables all five maps together. The per-map structs switch a single map.
    /// </summary>
    public void Enable() => asset.Enable();
    public void Disable() => asset.Disable();
    /// <summary>
    /// Destroying a Unity object takes effect at the end of the frame, so the actions stay
    /// reachable until then.
    /// </summary>
    public void Dispose() => UnityEngine.Object.Destroy(asset);

    /// <summary>
    /// A bare name such as "Cancel" exists in more than one map, so pass "Map/Action" to get a
    /// particular one. With throwIfNotFound false, an unknown name returns null instead of
    /// throwing.
    /// </summary>
    public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false) => asset.FindAction(actionNameOrId, throwIfNotFound);

    // Gameplay
    private readonly InputActionMap m_Gameplay;
    /// <summary>
    /// All action fields are readonly and are set only by the constructor. The struct properties
    /// below simply hand them out.
    /// </summary>
    private readonly InputAction m_Gameplay_Movement;
    private readonly InputAction m_Gameplay_Jump;
    private readonly InputAction m_Gameplay_UpSlide;
    private readonly InputAction m_Gameplay_Grabbing;
    private readonly InputAction m_Gameplay_Rewind;
    private readonly InputAction m_Gameplay_DialogueActivate;
    private readonly InputAction m_Gameplay_OpenStoryMenu;
    private readonly InputAction m_Gameplay_SkipScene;
    private readonly InputAction m_Gameplay_ReloadScene;
    private readonly InputAction m_Gameplay_PauseMenu;
    private readonly InputAction m_Gameplay_StopConversation;
    private readonly InputAction m_Gameplay_SelectDialogue;
    private readonly InputAction m_Gameplay_GnomonicSwitch;
    private readonly InputAction m_Gameplay_GnomonicLookingHeld;
    private readonly InputAction m_Gameplay_MMUpAndDown;
    private readonly InputAction m_Gameplay_CameraMovement;
    private readonly InputAction m_Gameplay_RightStickDetection;
    private readonly InputAction m_Gameplay_LobbyCameraZoom;
    private readonly InputAction m_Gameplay_CameraZoomActivate;
    private readonly InputAction m_Gameplay_RotateCamera;
    public struct GameplayActions
    {
        /// <summary>
        /// The struct holds only a reference to the wrapper, so copies of it all reach the same
        /// actions.
        /// </summary>
        private @InputActions m_Wrapper;
        public GameplayActions(@InputActions wrapper) { m_Wrapper = wrapper; }
        public InputAction @Movement => m_Wrapper.m_Gameplay_Movement;
        public InputAction @Jump => m_Wrapper.m_Gameplay_Jump;
        public InputAction @UpSlide => m_Wrapper.m_Gameplay_UpSlide;
        public InputAction @Grabbing => m_Wrapper.m_Gameplay_Grabbing;
        public InputAction @Rewind => m_Wrapper.m_Gameplay_Rewind;
        public InputAction @DialogueActivate => m_Wrapper.m_Gameplay_DialogueActivate;
        public InputAction @OpenStoryMenu => m_Wrapper.m_Gameplay_OpenStoryMenu;
        public InputAction @SkipScene => m_Wrapper.m_Gameplay_SkipScene;
        public InputAction @ReloadScene => m_Wrapper.m_Gameplay_ReloadScene;
        public InputAction @PauseMenu => m_Wrapper.m_Gameplay_PauseMenu;
        public InputAction @StopConversation => m_Wrapper.m_Gameplay_StopConversation;
        public InputAction @SelectDialogue => m_Wrapper.m_Gameplay_SelectDialogue;
        public InputAction @GnomonicSwitch => m_Wrapper.m_Gameplay_GnomonicSwitch;
        public InputAction @GnomonicLookingHeld => m_Wrapper.m_Gameplay_GnomonicLookingHeld;
        public InputAction @MMUpAndDown => m_Wrapper.m_Gameplay_MMUpAndDown;
        public InputAction @CameraMovement => m_Wrapper.m_Gameplay_CameraMovement;
        public InputAction @RightStickDetection => m_Wrapper.m_Gameplay_RightStickDetection;
        public InputAction @LobbyCameraZoom => m_Wrapper.m_Gameplay_LobbyCameraZoom;
        public InputAction @CameraZoomActivate => m_Wrapper.m_Gameplay_CameraZoomActivate;
        public InputAction @RotateCamera => m_Wrapper.m_Gameplay_RotateCamera;
        /// <summary>
        /// Get returns the map itself, for callers that need to work on the whole map rather than
        /// one action.
        /// </summary>
        public InputActionMap Get() { return m_Wrapper.m_Gameplay; }
        /// <summary>
        /// Enables only the Gameplay map. Actions in other maps keep whatever state they had.
        /// </summary>
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        /// <summary>
        /// This reads the map's enabled flag directly, so it also reflects a change made through
        /// the whole asset.
        /// </summary>
        public bool enabled => Get().enabled;
    }
    /// <summary>
    /// A new struct is created on each access. It is cheap because it wraps only this instance.
    /// </summary>
    public GameplayActions @Gameplay => new GameplayActions(this);

    // Minimap
    private readonly InputActionMap m_Minimap;
    private readonly InputAction m_Minimap_PrevMenu;
    private readonly InputAction m_Minimap_NextMenu;
    private readonly InputAction m_Minimap_TeleportConfirm;
    private readonly InputAction m_Minimap_TeleportCancel;
    private readonly InputAction m_Minimap_Act1;
    private readonly InputAction m_Minimap_Act2;
    private readonly InputAction m_Minimap_Act3;
    private readonly InputAction m_Minimap_Act4;
    private readonly InputAction m_Minimap_Act5;
    public struct MinimapActions
    {
        /// <summary>
        /// Like every wrapper struct here, it stores nothing but the owning instance.
        /// </summary>
        private @InputActions m_Wrapper;
        public MinimapActions(@InputActions wrapper) { m_Wrapper = wrapper; }
        public InputAction @PrevMenu => m_Wrapper.m_Minimap_PrevMenu;
        public InputAction @NextMenu => m_Wrapper.m_Minimap_NextMenu;
        public InputAction @TeleportConfirm => m_Wrapper.m_Minimap_TeleportConfirm;
        public InputAction @TeleportCancel => m_Wrapper.m_Minimap_TeleportCancel;
        public InputAction @Act1 => m_Wrapper.m_Minimap_Act1;
        public InputAction @Act2 => m_Wrapper.m_Minimap_Act2;
        public InputAction @Act3 => m_Wrapper.m_Minimap_Act3;
        public InputAction @Act4 => m_Wrapper.m_Minimap_Act4;
        public InputAction @Act5 => m_Wrapper.m_Minimap_Act5;
        /// <summary>
        /// Gives the Minimap map itself, which its Enable, Disable and enabled members act on.
        /// </summary>
        public InputActionMap Get() { return m_Wrapper.m_Minimap; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
    }
    /// <summary>
    /// A fresh struct on each read, pointing at this instance's Minimap map.
    /// </summary>
    public MinimapActions @Minimap => new MinimapActions(this);

    // SettingsMenu
    private readonly InputActionMap m_SettingsMenu;
    /// <summary>
    /// This is a separate action from UI Cancel, even though both have the same name and bindings.
    /// </summary>
    private readonly InputAction m_SettingsMenu_Cancel;
    public struct SettingsMenuActions
    {
        private @InputActions m_Wrapper;
        public SettingsMenuActions(@InputActions wrapper) { m_Wrapper = wrapper; }
        public InputAction @Cancel => m_Wrapper.m_SettingsMenu_Cancel;
        public InputActionMap Get() { return m_Wrapper.m_SettingsMenu; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
    }
    /// <summary>
    /// Enabling this struct's map leaves UI Cancel untouched, so each menu can listen on its own.
    /// </summary>
    public SettingsMenuActions @SettingsMenu => new SettingsMenuActions(this);

    // UI
    private readonly InputActionMap m_UI;
    private readonly InputAction m_UI_Cancel;
    private readonly InputAction m_UI_FastForward;
    /// <summary>
    /// Unlike Gameplay Movement, the composite here is built from the arrow keys rather than W, A,
    /// S and D.
    /// </summary>
    private readonly InputAction m_UI_NavigateWithoutRightJS;
    private readonly InputAction m_UI_NextStoryComicPanel;
    private readonly InputAction m_UI_RightStickScroll;
    private readonly InputAction m_UI_ScrollWheel;
    private readonly InputAction m_UI_ToggleStoryMenu;
    public struct UIActions
    {
        private @InputActions m_Wrapper;
        public UIActions(@InputActions wrapper) { m_Wrapper = wrapper; }
        public InputAction @Cancel => m_Wrapper.m_UI_Cancel;
        public InputAction @FastForward => m_Wrapper.m_UI_FastForward;
        public InputAction @NavigateWithoutRightJS => m_Wrapper.m_UI_NavigateWithoutRightJS;
        public InputAction @NextStoryComicPanel => m_Wrapper.m_UI_NextStoryComicPanel;
        public InputAction @RightStickScroll => m_Wrapper.m_UI_RightStickScroll;
        public InputAction @ScrollWheel => m_Wrapper.m_UI_ScrollWheel;
        public InputAction @ToggleStoryMenu => m_Wrapper.m_UI_ToggleStoryMenu;
        /// <summary>
        /// Returns the UI map that the struct's Enable and Disable switch on and off.
        /// </summary>
        public InputActionMap Get() { return m_Wrapper.m_UI; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
    }
    /// <summary>
    /// A fresh struct on each read, pointing at this instance's UI map.
    /// </summary>
    public UIActions @UI => new UIActions(this);

    // UIMainMenu
    private readonly InputActionMap m_UIMainMenu;
    /// <summary>
    /// Enter and the south button are also bound in Gameplay, Minimap and UI, so only the enabled
    /// maps decide which actions respond.
    /// </summary>
    private readonly InputAction m_UIMainMenu_ActivateButton;
    private readonly InputAction m_UIMainMenu_IncreaseInt;
    private readonly InputAction m_UIMainMenu_DecreaseInt;
    public struct UIMainMenuActions
    {
        private @InputActions m_Wrapper;
        public UIMainMenuActions(@InputActions wrapper) { m_Wrapper = wrapper; }
        public InputAction @ActivateButton => m_Wrapper.m_UIMainMenu_ActivateButton;
        public InputAction @IncreaseInt => m_Wrapper.m_UIMainMenu_IncreaseInt;
        public InputAction @DecreaseInt => m_Wrapper.m_UIMainMenu_DecreaseInt;
        /// <summary>
        /// Returns the UIMainMenu map; enabling it alone leaves the Gameplay bindings on the same
        /// keys inactive.
        /// </summary>
        public InputActionMap Get() { return m_Wrapper.m_UIMainMenu; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled => Get().enabled;
    }
    /// <summary>
    /// A fresh struct on each read, pointing at this instance's UIMainMenu map.
    /// </summary>
    public UIMainMenuActions @UIMainMenu => new UIMainMenuActions(this);
}
