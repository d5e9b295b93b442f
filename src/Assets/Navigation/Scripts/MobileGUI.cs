/*
 * Builds a scalable on-screen menu of GUITexture buttons and uses it to switch the scene between
 * aerial, point-and-click, ground-plane and automatic navigation, plus a touch/gyro control-mode
 * pair. Awake creates every texture, scaled by a screen-density factor. Start then finds the
 * managers, subscribes to static events, and adds gyro control next to the existing mouse control.
 * Each frame, Update resets manager flags and swaps each button between its Normal and Active
 * texture to match the current mode, while OnGUI turns a left-click on a button into a mode
 * change. Every navigation switch sets _groundPlaneModeEnabled and the GroundPlaneCamera's active
 * state together, so the two stay in step.
 */
using System;
using System.Linq;
using Assets.Scripts.BlueprintsViewer;
using Assets.elbeNorToolbox.Plugins.Extensions;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Navigation.Scripts
{
  public class MobileGUI : AGUIProvider
  {
    /// <summary>
    /// Pairs the idle and highlighted images for one menu button. Texture is created at runtime in
    /// Awake and is hidden from the inspector.
    /// </summary>
    [Serializable]
    public class ButtonTextures
    {
      public Texture2D Normal;
      public Texture2D Active;

      [HideInInspector]
      public Rect Rect;
      [HideInInspector]
      public GUITexture Texture;
    }

    /// <summary>
    /// Reference screen density; all pixel sizes and positions below are scaled by Screen.dpi /
    /// DesignDPI.
    /// </summary>
    public float DesignDPI = 240.0f;

    public float       ButtonsSpacing = 10;

    public Vector2    MenuPos        = new Vector2(20, 20);
    public Texture2D  Background;
    public Vector2    BackgroundSize = new Vector2(176, 275);
    public Vector2    NavButtonsSize = new Vector2(130, 40);
    public Vector2    ButtonsInset   = new Vector2(24, 110);

    public ButtonTextures AerialButton;
    public ButtonTextures InterestPointsButton;
    public ButtonTextures GroundPlaneButton;
    public ButtonTextures AutomaticButton;

    public enum EControlMode
    {
      Touch,
      Gyro,
    }

    public Vector2    ModeMenuPos        = new Vector2(20, 325);
    public Texture2D  ModeBackground;
    public Vector2    ModeBackgroundSize = new Vector2(176, 275);
    public Vector2    ModeButtonsSize = new Vector2(130, 40);
    public Vector2    ModeButtonsInset   = new Vector2(24, 110);

    public ButtonTextures TactileButton;
    public ButtonTextures ImmersiveButton;

    // Ground plane
    public GameObject GroundPlaneCamera;
    private NavigationManager           _navigationManager;
    private GroundPlaneManager          _groundPlaneManager;
    private bool             _groundPlaneModeEnabled;

    private GUITexture _menuBG = null;
    private GUITexture _modeBG = null;

    /// <summary>
    /// Because this starts as Touch, the ChangeControlMode(Touch) call in Start returns at its
    /// equality check.
    /// </summary>
    private EControlMode               _currentControlMode = EControlMode.Touch;
    private PointAndClickMouse         _mouseControl;
    private PointAndClickGyro          _gyroControl;

    private BlueprintsViewer _blueprintsViewer;
    /// <summary>
    /// Only the main menu background is hit-tested, not the control-mode background.
    /// </summary>
    public override bool IsMouseOnGUI()
    {
      return _menuBG.HitTest(Input.mousePosition);
    }

    [UsedImplicitly]
    void Awake()
    {
      _blueprintsViewer = GetComponent<BlueprintsViewer>();

      // When Screen.dpi reports 0 the factor is 1; otherwise the ratio is rounded to one decimal.
      // For example, 326 dpi gives 326/240 = 1.358, then 13.58 rounds to 14, giving 1.4; on an
      // iPad this becomes 1.4 × 1.4 = 1.96.
      float dpiFactor = ((Math.Abs(Screen.dpi) < Single.Epsilon) ? 1 : Mathf.Round(Screen.dpi / DesignDPI * 10) / 10);
      dpiFactor *= Assets.Scripts.PlatformUtils.IsIpad() ? 1.4f : 1.0f;

      // Initialisation des objets graphiques
      _menuBG = new GameObject("GUI BG").AddComponent<GUITexture>();
      _menuBG.transform.PrepareForGUI();
      _menuBG.PrepareForAlignment(Background, GUITextureExtension.EAlignment.TopLeft, MenuPos * dpiFactor, BackgroundSize * dpiFactor);

      Vector2 buttonsSize = NavButtonsSize * dpiFactor;
      // The inset is relative to the menu origin, so both are added before scaling; with the
      // defaults and a factor of 1 the first button sits at (44, 130).
      Vector2 pos = (ButtonsInset + MenuPos) * dpiFactor;
      foreach (var button in new[] { AerialButton, InterestPointsButton, GroundPlaneButton, AutomaticButton })
      {
        button.Texture        = new GameObject("GUI Nav Mode Button").AddComponent<GUITexture>();
        button.Texture.transform.PrepareForGUI(2.0f);
        button.Texture.PrepareForAlignment(button.Normal, GUITextureExtension.EAlignment.TopLeft, pos, buttonsSize);
        // Stacks the buttons downward by their height plus the scaled spacing; with the defaults
        // they start at y = 130, 180, 230 and 280.
        pos.y += buttonsSize.y + ButtonsSpacing * dpiFactor;
      }

      _modeBG = new GameObject("GUI Control Mode BG").AddComponent<GUITexture>();
      _modeBG.transform.PrepareForGUI();
      _modeBG.PrepareForAlignment(ModeBackground, GUITextureExtension.EAlignment.TopLeft, ModeMenuPos * dpiFactor, ModeBackgroundSize * dpiFactor);

      buttonsSize = ModeButtonsSize * dpiFactor;
      pos = (ModeButtonsInset + ModeMenuPos) * dpiFactor;
      foreach (var button in new[] { TactileButton, ImmersiveButton })
      {
        button.Texture = new GameObject("GUI Control Mode Button").AddComponent<GUITexture>();
        button.Texture.transform.PrepareForGUI(2.0f);
        button.Texture.PrepareForAlignment(button.Normal, GUITextureExtension.EAlignment.TopLeft, pos, buttonsSize);
        pos.y += buttonsSize.y + ButtonsSpacing * dpiFactor;
      }
    }

    [UsedImplicitly]
    void Start()
    {
      _groundPlaneManager = GroundPlaneCamera.GetComponent<GroundPlaneManager>();
      // Static events keep a reference to this handler, which is why OnDestroy removes all three
      // subscriptions.
      GroundPlaneManager.EventClickedPin += OnGroundPlanePinClicked;

      _navigationManager = GetComponent<NavigationManager>();
      PointAndClickGraph.EventShouldSwitchToAutoMode += OnShouldSwitchToAutoMode;
      PointAndClickMouse.EventWouldLikeToMove        += OnWouldLikeToMove;

      // FindObjectsOfTypeAll also returns inactive objects; indexing [0] throws if no
      // PointAndClickMouse exists. The gyro component is added to the same GameObject as the mouse
      // component.
      _mouseControl = Resources.FindObjectsOfTypeAll<PointAndClickMouse>()[0];
      _gyroControl  = _mouseControl.gameObject.AddComponent<PointAndClickGyro>();

      GroundPlaneCamera.SetActive(false);
      _groundPlaneModeEnabled = false;

      ChangeControlMode(EControlMode.Touch);
    }

    [UsedImplicitly]
    void OnDestroy()
    {
      PointAndClickMouse.EventWouldLikeToMove        -= OnWouldLikeToMove;
      PointAndClickGraph.EventShouldSwitchToAutoMode -= OnShouldSwitchToAutoMode;
      GroundPlaneManager.EventClickedPin             -= OnGroundPlanePinClicked;
    }

    [UsedImplicitly]
    void Update()
    {
      // These flags are cleared every frame, so a value set elsewhere holds at most until this
      // Update runs again.
      _navigationManager.MustDisableMouse          = false;
      _navigationManager.MustDisableAutoAnimations = false;

      _groundPlaneManager.MustDisableMouse = false;
      // The ground-plane manager follows the flag here each frame, so the click handlers only need
      // to set the flag.
      _groundPlaneManager.Enabled          = _groundPlaneModeEnabled;


      // A navigation button is highlighted only when its mode is current and the ground-plane flag
      // agrees with it. Interest points also requires that no blueprint is showing.
      AerialButton.Texture.texture           = !_groundPlaneModeEnabled && _navigationManager.CurrentNavigationMode == NavigationManager.ENavigationMode.Aerial          ? AerialButton.Active           : AerialButton.Normal;
      InterestPointsButton.Texture.texture   = !_groundPlaneModeEnabled && _navigationManager.CurrentNavigationMode == NavigationManager.ENavigationMode.PointAndClick && !_blueprintsViewer.IsShowingBlueprint    ? InterestPointsButton.Active   : InterestPointsButton.Normal;
      GroundPlaneButton.Texture.texture      = _groundPlaneModeEnabled && _navigationManager.CurrentNavigationMode == NavigationManager.ENavigationMode.None              ? GroundPlaneButton.Active      : GroundPlaneButton.Normal;
      AutomaticButton.Texture.texture        = !_groundPlaneModeEnabled && _navigationManager.CurrentNavigationMode == NavigationManager.ENavigationMode.PointAndClickAuto ? AutomaticButton.Active        : AutomaticButton.Normal;

      bool isImmersive = _navigationManager.CurrentNavigationMode == NavigationManager.ENavigationMode.PointAndClick;

      // The blueprint viewer is enabled only in PointAndClick mode.
      _blueprintsViewer.enabled = isImmersive;

      // The control-mode background and both of its buttons are forced to zero opacity every
      // frame, yet OnGUI still hit-tests their rectangles.
      var  hiddenAlpha = 0.0f;

      _modeBG             .SetOpacity(hiddenAlpha);
      TactileButton.Texture .SetOpacity(hiddenAlpha);
      ImmersiveButton.Texture    .SetOpacity(hiddenAlpha);

      TactileButton.Texture.texture   = _currentControlMode == EControlMode.Touch ? TactileButton.Active   : TactileButton.Normal;
      ImmersiveButton   .Texture.texture = _currentControlMode == EControlMode.Gyro  ? ImmersiveButton.Active : ImmersiveButton.Normal;
    }

    [UsedImplicitly]
    void OnGUI()
    {
      // OnGUI runs several times per frame for layout and repaint passes, and GetMouseButtonDown
      // stays true for the whole frame. Checking the event type therefore handles each click once.
      if ((Event.current.type != EventType.MouseDown) || !Input.GetMouseButtonDown(0))
        return;


      // The else-if chain means only the first button whose rectangle contains the pointer reacts.
      if (AerialButton.Texture.HitTest(Input.mousePosition))
      {
        if (_blueprintsViewer.IsShowingBlueprint)
          _blueprintsViewer.HideBlueprintExpress();

        _groundPlaneModeEnabled = false;
        GroundPlaneCamera.SetActive(false);

        ChangeControlMode(EControlMode.Touch);
        _navigationManager.SetCurrentNavigationMode(NavigationManager.ENavigationMode.Aerial);
      }
      else if (InterestPointsButton.Texture.HitTest(Input.mousePosition))
      {
        // While a blueprint is shown, this click only hides it and leaves the mode unchanged; a
        // second click is needed to switch.
        if (_blueprintsViewer.IsShowingBlueprint)
          _blueprintsViewer.HideBlueprint();
        else
        {
          _groundPlaneModeEnabled = false;

          GroundPlaneCamera.SetActive(false);

          ChangeControlMode(EControlMode.Touch);
          _navigationManager.SetCurrentNavigationMode(NavigationManager.ENavigationMode.PointAndClick);
        }
      }
      else if (GroundPlaneButton.Texture.HitTest(Input.mousePosition))
      {
        if (_blueprintsViewer.IsShowingBlueprint)
          _blueprintsViewer.HideBlueprintExpress();

        // Entering ground-plane mode sets navigation to None and leaves the control mode as it
        // was.
        _navigationManager.SetCurrentNavigationMode(NavigationManager.ENavigationMode.None);

        _groundPlaneModeEnabled = true;
        GroundPlaneCamera.SetActive(true);
      }
      else if (AutomaticButton.Texture.HitTest(Input.mousePosition))
      {
        // Collects the switch to automatic mode so it can either run now or be deferred.
        Action dispatchClickEvent = () =>
        {
          _groundPlaneModeEnabled = false;
          GroundPlaneCamera.SetActive(false);

          ChangeControlMode(EControlMode.Touch);
          _navigationManager.SetCurrentNavigationMode(NavigationManager.ENavigationMode.PointAndClickAuto);
        };

        if (_blueprintsViewer.IsShowingBlueprint)
        {
          _blueprintsViewer.HideBlueprint(null, true);
          // Delays the switch until the blueprint has finished hiding, for example 1.5 + 0.5 = 2
          // seconds when those are the two durations.
          this.WaitAndExecute(_blueprintsViewer.TravellingDuration + _blueprintsViewer.BlueprintFadeDuration, dispatchClickEvent);
        }
        else
        {
          dispatchClickEvent();
        }
      }
      else if (TactileButton.Texture.HitTest(Input.mousePosition))
        ChangeControlMode(EControlMode.Touch);
      else if (ImmersiveButton.Texture.HitTest(Input.mousePosition))
        ChangeControlMode(EControlMode.Gyro);
    }

    public void ChangeControlMode(EControlMode mode)
    {
      // After any real change, exactly one of the mouse and gyro components is enabled: Touch
      // enables mouse control and disables gyro, and Gyro does the reverse.
      if (_currentControlMode == mode)
        return;

      switch (mode)
      {
        case EControlMode.Touch:
          _gyroControl.enabled = false;
          _mouseControl.enabled  = true;
          break;
        case EControlMode.Gyro:
          _mouseControl.enabled  = false;
          _gyroControl.enabled = true;
          break;
      }

      _currentControlMode = mode;
    }

    /// <summary>
    /// Clicking a pin on the ground plane leaves that view and enters point-and-click navigation at
    /// the clicked pin.
    /// </summary>
    private void OnGroundPlanePinClicked(PointAndClickPin pin)
    {
      _groundPlaneModeEnabled = false;
      GroundPlaneCamera.SetActive(false);

      ChangeControlMode(EControlMode.Touch);
      _navigationManager.SetCurrentNavigationMode(NavigationManager.ENavigationMode.PointAndClick, pin);
    }

    private void OnShouldSwitchToAutoMode()
    {
      var currentMode     = _navigationManager.CurrentNavigationMode;
      var autoModeEnabled = _navigationManager.EnabledNavigationModes().Contains(NavigationManager.ENavigationMode.PointAndClickAuto);

      // The automatic switch is made only from PointAndClick, only if automatic mode is among the
      // enabled modes, and only while no blueprint is shown.
      if ((currentMode != NavigationManager.ENavigationMode.PointAndClick) || !autoModeEnabled || _blueprintsViewer.IsShowingBlueprint)
        return;

      _groundPlaneModeEnabled = false;
      GroundPlaneCamera.SetActive(false);

      ChangeControlMode(EControlMode.Touch);
      _navigationManager.SetCurrentNavigationMode(NavigationManager.ENavigationMode.PointAndClickAuto);
    }

    private void OnWouldLikeToMove()
    {
      // Any move request made during automatic mode hands control back to manual point-and-click.
      if (_navigationManager.CurrentNavigationMode != NavigationManager.ENavigationMode.PointAndClickAuto)
        return;

      _groundPlaneModeEnabled = false;
      GroundPlaneCamera.SetActive(false);

      ChangeControlMode(EControlMode.Touch);
      _navigationManager.SetCurrentNavigationMode(NavigationManager.ENavigationMode.PointAndClick);
    }
  }
}
