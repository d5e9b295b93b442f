/*
 * Moves one camera between pins: it can jump instantly, glide with an animation, or tour
 * automatically. Awake scales the pin texture for the screen, adds and configures the mouse look
 * on the camera, and subscribes to the static input events that restart the idle timer. Start
 * places the camera on the first pin and, in Auto mode, starts the tour. SetDestination hands the
 * glide to AsyncDisplace, which sets CurrentPin on arrival. Update applies mouse locking whenever
 * _mustChangeMouseLook is raised. Coroutines are started by name so they can be stopped by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Assets.Navigation.Scripts;
using Assets.Scripts.BlueprintsViewer;
using Assets.Scripts.MatSwitcher;
using UnityEngine;
using Object = UnityEngine.Object;

public class PointAndClickGraph : MonoBehaviour {
	public enum ECameraMoveMode {
		Locked,
		Free,
		Auto
	}

	public GUITexture NavigationPinPrefab;
	public Camera Camera;
	public AnimationCurve AnimationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

	public float CameraInertia = 10f;
	public float DesignDPI = 240f;


	[HideInInspector] public float CameraChangeDelay = 3;

	[HideInInspector] public float CameraAnimationDuration = 2;

	[HideInInspector] public float MouseSensitivity = 1.5f;

	[HideInInspector] public PointAndClickPin CurrentPin;

	[HideInInspector] public ECameraMoveMode CameraMode;

	[HideInInspector] public bool SwitchToAutoModeEnabled;

	[HideInInspector] public float SwitchToAutoModeDelay;

	public static event Action EventShouldSwitchToAutoMode;

	public static event Action<PointAndClickPin> EventPinChanged;

	public static Texture2D Mask;

	public static bool IsShowingOptions;

	public static bool MustDisableMouse;

	public static bool MustDisableAutoAnimations;

	public static bool ShowPins;

	bool _showPins;

	float _destinationFOV;

	Vector3 _destinationPosition;

	Quaternion _destinationRotation;

	PointAndClickMouse _pointAndClickMouse;

	bool _mustChangeMouseLook;

	PointAndClickPin _previousPin;

	float _startFOV;

	Vector3 _startPosition;

	Quaternion _startRotation;

	bool _optionsChanged;

	float _tmpMouseSensitivity;


	public List<PointAndClickPin> PointAndClickPins {
		get { return GetComponentsInChildren<PointAndClickPin>().ToList(); }
	}

	void Awake() {
		// A dpi of 326 gives 326/240 = 1.358, rounded to one decimal as 1.4, and 1.96 on iPad; an
		// unreported dpi of 0 gives 1.
		float uiRatio = ((Math.Abs(Screen.dpi) < float.Epsilon) ? 1f : (Mathf.Round(Screen.dpi / DesignDPI * 10) / 10)) * (Assets.Scripts.PlatformUtils.IsIpad() ? 1.4f : 1f);
		Vector2 textureSize = new Vector2(NavigationPinPrefab.pixelInset.width * uiRatio, NavigationPinPrefab.pixelInset.height * uiRatio);
		// The field now holds an offscreen clone, so the asset keeps its size and later
		// Instantiate calls on NavigationPinPrefab copy the resized texture.
		NavigationPinPrefab = (GUITexture) Instantiate(NavigationPinPrefab, -1000f * Vector3.left, Quaternion.identity);
		// The inset is centred on the texture's position.
		NavigationPinPrefab.pixelInset = new Rect(-textureSize.x / 2, -textureSize.y / 2, textureSize.x, textureSize.y);
		// Pin cameras never render; only their transform and fieldOfView are read.
		PointAndClickPins.ForEach(np => np.camera.enabled = false);
		_pointAndClickMouse = Camera.gameObject.AddComponent<PointAndClickMouse>();
		_pointAndClickMouse.InertiaX = _pointAndClickMouse.InertiaY = CameraInertia; 
		_pointAndClickMouse.MinimumX = -180;
		_pointAndClickMouse.MaximumX = 180;
		_pointAndClickMouse.MinimumY = -90;
		_pointAndClickMouse.MaximumY = 90;
		// Mouse look is locked in both Locked and Auto modes.
		_pointAndClickMouse.LockCamera = CameraMode != ECameraMoveMode.Free;
		// These events are static, so the same handlers are removed in OnDestroy.
		PointAndClickMouse.EventMoved += WaitBeforeSwitchingToAutoMode;
		PointAndClickGyro.EventMoved += WaitBeforeSwitchingToAutoMode;
		MatSwitcher.EventAtlasClosed += WaitBeforeSwitchingToAutoMode;
		BlueprintsViewer.EventBlueprintClosed += WaitBeforeSwitchingToAutoMode;
	}

	void Start() {
		// A pin flagged IsFirst is preferred, then the first child pin; with no pins,
		// InitCameraPosition receives null and only logs.
		InitCameraPosition(PointAndClickPins.Any(np => np.IsFirst) ? PointAndClickPins.First(np => np.IsFirst) : PointAndClickPins.FirstOrDefault());
		if (CameraMode != ECameraMoveMode.Auto) {
			return;
		}
		// Stopping before starting keeps a single tour running.
		StopCoroutine("AutoCameraChange");
		StartCoroutine("AutoCameraChange");
	}

	void OnDestroy() {
		StopCoroutine("AutoCameraChange");
		StopCoroutine("AsyncWaitBeforeSwitchingToAutoMode");
		PointAndClickMouse.EventMoved -= WaitBeforeSwitchingToAutoMode;
		PointAndClickGyro.EventMoved -= WaitBeforeSwitchingToAutoMode;
		MatSwitcher.EventAtlasClosed -= WaitBeforeSwitchingToAutoMode;
		BlueprintsViewer.EventBlueprintClosed -= WaitBeforeSwitchingToAutoMode;
	}

	/// <summary>
	/// Update reapplies the lock for the new mode. With a destination the camera jumps there and
	/// the tour is always restarted; in other modes it ends after its first wait. force lets the
	/// first step run even while options are shown with the mouse disabled.
	/// </summary>
	public void ChangeCameraMode(ECameraMoveMode cameraMoveMode, bool force = false, PointAndClickPin destination = null) {
		CameraMode = cameraMoveMode;
		_mustChangeMouseLook = true;
		if (destination != null) {
			InitCameraPosition(destination);
		} else if (CameraMode != ECameraMoveMode.Auto) {
			return;
		}
		StopCoroutine("AutoCameraChange");
		StartCoroutine("AutoCameraChange", force);
	}

	/// <summary>
	/// Links are directed: p2 becomes reachable from p1 only, and no duplicate is added.
	/// </summary>
	public void AddLink(PointAndClickPin p1, PointAndClickPin p2) {
		if (!p1.LinkedPins.Contains(p2)) {
			p1.LinkedPins.Add(p2);
		}
	}

	public void RemoveLink(PointAndClickPin p1, PointAndClickPin p2) {
		if (p1.LinkedPins.Contains(p2)) {
			p1.LinkedPins.Remove(p2);
		}
	}

	/// <summary>
	/// Drops every incoming link from sibling pins and every outgoing link of the pin.
	/// </summary>
	public void RemoveLinks(PointAndClickPin pointAndClickPin) {
		foreach (PointAndClickPin p in PointAndClickPins) {
			p.LinkedPins.Remove(pointAndClickPin);
		}
		pointAndClickPin.LinkedPins.Clear();
	}

	/// <summary>
	/// Snaps the camera with no animation. Asking for the current pin does nothing and raises no
	/// event.
	/// </summary>
	public void InitCameraPosition(PointAndClickPin pointAndClickPin) {
		if (pointAndClickPin == null) {
			Debug.LogWarning("Null destination... did you set links from this pin?");
			return;
		}

		if (CurrentPin == pointAndClickPin) {
			return;
		}

		_previousPin = CurrentPin;

		Camera.transform.position = pointAndClickPin.transform.position;
		Camera.transform.rotation = pointAndClickPin.transform.rotation;
		Camera.fieldOfView = pointAndClickPin.camera.fieldOfView;
		// Resetting after the pose is set keeps the mouse look from easing back to its old angles.
		_pointAndClickMouse.ResetOrigin();
		CurrentPin = pointAndClickPin;

		if (EventPinChanged != null) {
			EventPinChanged(CurrentPin);
		}

		if (CameraMode != ECameraMoveMode.Auto) {
			CurrentPin.ShowTargets();
		}

		_mustChangeMouseLook = true;

	}

	public void SetDestination(PointAndClickPin pointAndClickPin) {
		if (pointAndClickPin == null) {
			Debug.LogWarning("Null destination... did you set links from this pin?");
			return;
		}

		if (CurrentPin == pointAndClickPin) {
			return;
		}

		// The current pose and FOV are captured here so the glide starts from wherever the camera
		// is.
		_startPosition = Camera.transform.position;
		_startRotation = Camera.transform.rotation;
		_startFOV = _pointAndClickMouse.camera.fieldOfView;

		_destinationPosition = pointAndClickPin.transform.position;
		// Without UseCamOrientation, outside Auto mode, the camera turns to face its direction of
		// travel, and that heading is kept on arrival.
		_destinationRotation = pointAndClickPin.UseCamOrientation || CameraMode == ECameraMoveMode.Auto ? pointAndClickPin.transform.rotation : Quaternion.LookRotation(_destinationPosition - _startPosition);
		_destinationFOV = pointAndClickPin.camera.fieldOfView;
		_previousPin = CurrentPin;

		if (CurrentPin != null) {
			foreach (PointAndClickPin p in CurrentPin.LinkedPins) {
				StartCoroutine(p.AsyncHideTexture());
			}
		}

		// CurrentPin stays null during the glide; pins then hide, and the tour treats null as
		// having no pin.
		CurrentPin = null;
		StartCoroutine(AsyncDisplace(pointAndClickPin, CameraAnimationDuration));

	}

	/// <summary>
	/// Transition stops the mouse look from overwriting the camera until ResetOrigin clears it on
	/// arrival. With time 2 and frames of 0.02 s, t rises by 0.01 a frame, about 100 frames.
	/// </summary>
	IEnumerator AsyncDisplace(PointAndClickPin destination, float time) {
		float t = 0f;
		_pointAndClickMouse.Transition = true;

		while (t < 1f) {
			// t may overshoot 1 on the last frame; the curve and the lerps clamp it, so the glide
			// ends on the destination's pose.
			t += Time.deltaTime / time;
			float eval = AnimationCurve.Evaluate(t);
			Camera.transform.position = Vector3.Lerp(_startPosition, _destinationPosition, eval);
			Camera.transform.rotation = Quaternion.Lerp(_startRotation, _destinationRotation, eval);
			// Otherwise the field of view stays as it was.
			if (destination.UseCamFOV || CameraMode == ECameraMoveMode.Auto) {
				Camera.fieldOfView = Mathf.Lerp(_startFOV, _destinationFOV, eval);
			}

			yield return 0;
		}

		_pointAndClickMouse.ResetOrigin();
		CurrentPin = destination;
		if (EventPinChanged != null) {
			EventPinChanged(CurrentPin);
		}

		if (CameraMode != ECameraMoveMode.Auto) {
			CurrentPin.ShowTargets();
		}

		_mustChangeMouseLook = true;
		// Arriving restarts the idle timer.
		WaitBeforeSwitchingToAutoMode();
	}

	/// <summary>
	/// Runs once per raised flag. Outside Free mode the camera snaps back to the pin's rotation,
	/// dropping any leftover look angle.
	/// </summary>
	void Update() {
		if (!_mustChangeMouseLook) {
			return;
		}
		_pointAndClickMouse.LockCamera = CameraMode != ECameraMoveMode.Free;
		_mustChangeMouseLook = false;
		if (CurrentPin == null) {
			return;
		}
		if (CameraMode == ECameraMoveMode.Free) {
			return;
		}
		Camera.transform.rotation = CurrentPin.transform.rotation;
		_pointAndClickMouse.ResetOrigin();
	}

	/// <summary>
	/// Each call cancels the pending wait, so the delay counts from the latest activity.
	/// </summary>
	internal void WaitBeforeSwitchingToAutoMode() {
		StopCoroutine("AsyncWaitBeforeSwitchingToAutoMode");
		StartCoroutine("AsyncWaitBeforeSwitchingToAutoMode");
	}

	IEnumerator AsyncWaitBeforeSwitchingToAutoMode() {
		// The flag is checked again after the wait so that turning it off mid-delay cancels the
		// switch.
		if (!SwitchToAutoModeEnabled) {
			yield break;
		}
		yield return new WaitForSeconds(SwitchToAutoModeDelay);
		if (!SwitchToAutoModeEnabled) {
			yield break;
		}
		if (EventShouldSwitchToAutoMode != null) {
			EventShouldSwitchToAutoMode();
		}
	}

	/// <summary>
	/// The first wait lets any glide started just before finish. The loop runs in Auto mode unless
	/// options are shown with the mouse disabled; force bypasses that once and is then cleared.
	/// </summary>
	IEnumerator AutoCameraChange(bool force = false) {
		yield return new WaitForSeconds(CameraAnimationDuration);

		while (CameraMode == ECameraMoveMode.Auto && (!IsShowingOptions || !MustDisableMouse || force)) {
			force = false;
			if (MustDisableAutoAnimations) {
				// While auto animations are disabled, the tour just polls every second.
				yield return new WaitForSeconds(1f);
			} else if (CurrentPin == null) {
				SetDestination(PointAndClickPins.First(np => np.IsFirst));
			} else if (CurrentPin.LinkedPins.Any(lp => lp != _previousPin && lp.GetComponent<SceneSwitcherPin>() == null)) {
				List<PointAndClickPin> availablePins = CurrentPin.LinkedPins.Where(lp => lp != _previousPin && lp.GetComponent<SceneSwitcherPin>() == null).ToList();
				SetDestination(availablePins.ElementAt(UnityEngine.Random.Range(0, availablePins.Count())));
			} else {
				// At a dead end the tour goes back to the previous pin.
				SetDestination(_previousPin);
			}
			// With the defaults, each step takes 3 + 2 = 5 seconds: the glide plus a pause.
			yield return new WaitForSeconds(CameraChangeDelay + CameraAnimationDuration);
		}
	}

}
