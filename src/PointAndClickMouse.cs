/*
 * Mouse-drag look with inertia. Drags add to the target angles AbsoluteRotationX/Y, and each frame
 * the shown angles _rotationX/_rotationY ease toward them and are written as Euler angles, keeping
 * the current roll. ResetOrigin syncs both pairs to the camera's real rotation and ends a
 * Transition, during which Update does nothing. EventMoved fires on press and on each drag frame;
 * EventWouldLikeToMove fires on a press while looking is blocked.
 */
using System;
using System.Linq;
using Assets.Navigation.Scripts;
using UnityEngine;

[AddComponentMenu("Navigation/Point and Click/Mouse Look")]
[RequireComponent(typeof(Camera))]
public class PointAndClickMouse : MonoBehaviour {
	public float MaximumX = 360;
	public float MaximumY = 60;
	public float MinimumX = -360;
	public float MinimumY = -60;
	public float SensitivityX = .3f;
	public float SensitivityY = .3f;

	[HideInInspector]
	public float InertiaX = 7;

	[HideInInspector]
	public float InertiaY = 7;

	[HideInInspector]
	public float AbsoluteRotationX;

	[HideInInspector]
	public float AbsoluteRotationY;

	[HideInInspector]
	public bool LockCamera;

	[HideInInspector]
	public bool Transition;

	public static event Action EventMoved;

	public static event Action EventWouldLikeToMove;

	Vector3 _oldMousePos;

	float _rotationX;

	float _rotationY;

	bool _activated;

	Transform _initialParent;

	void Awake() {
		_initialParent = transform.parent;
	}

	/// <summary>
	/// When another component has reparented the camera, as the gyro does, it is put back and given
	/// the last eased angles.
	/// </summary>
	void OnEnable() {
		if (transform.parent == _initialParent) {
			return;
		}
		transform.parent = _initialParent;
		transform.rotation = Quaternion.identity;
		transform.eulerAngles = new Vector3(_rotationY, _rotationX, camera.transform.rotation.eulerAngles.z);
	}

	void Start() {
		if (rigidbody) {
			rigidbody.freezeRotation = true;
		}
		if (EventMoved != null) {
			EventMoved();
		}
	}

	void Update() {
		if (Transition) {
			return;
		}
		bool mouseDownOnGui = false;

		if (Input.GetMouseButtonDown(0)) {
			// Only presses are checked, so a drag that starts off the GUI continues over it.
			mouseDownOnGui = FindObjectsOfType<AGUIProvider>().Any(provider => provider.IsMouseOnGUI());
		}

		if (!PointAndClickGraph.IsShowingOptions && !PointAndClickGraph.MustDisableMouse && !LockCamera) {
			if (Input.GetMouseButtonDown(0) && !mouseDownOnGui) {
				_activated = true;
				_oldMousePos = Input.mousePosition;
				if (EventMoved != null) {
					EventMoved();
				}
			} else if (_activated && Input.GetMouseButton(0)) {
				// With sensitivity 0.3, dragging 100 px right turns 30 degrees left.
				AbsoluteRotationX -= (Input.mousePosition.x - _oldMousePos.x) * SensitivityX;
				AbsoluteRotationY += (Input.mousePosition.y - _oldMousePos.y) * SensitivityY;
				_oldMousePos = Input.mousePosition;
				if (EventMoved != null) {
					EventMoved();
				}

			}
		} else if (Input.GetMouseButtonDown(0) && EventWouldLikeToMove != null && !mouseDownOnGui) {
			EventWouldLikeToMove();
		}

		if (Input.GetMouseButtonUp(0)) {
			_activated = false;
		}

		// C# % keeps the sign (-400 % 360 = -40) before the clamp to the pitch limits.
		AbsoluteRotationY %= 360;
		AbsoluteRotationY = Mathf.Clamp(AbsoluteRotationY, MinimumY, MaximumY);

		// Shifts by whole turns to within 180 of the target so the ease takes the short way: 350
		// toward 10 becomes -10 toward 10.
		while (Mathf.Abs(_rotationX - AbsoluteRotationX) > 180) {
			_rotationX -= _rotationX > AbsoluteRotationX ? 360 : -360;
		}

		float oldRotationX = _rotationX;
		// At 0.02 s and inertia 10 the gap shrinks by 20% a frame; steps of 0.001 or less snap to
		// the target.
		_rotationX = Mathf.Lerp(oldRotationX, AbsoluteRotationX, Time.deltaTime * InertiaX);
		if (Mathf.Abs(oldRotationX - _rotationX) <= .001f) {
			_rotationX = AbsoluteRotationX;
		}
		float oldRotationY = _rotationY;
		_rotationY = Mathf.Lerp(oldRotationY, AbsoluteRotationY, Time.deltaTime * InertiaY);
		if (Mathf.Abs(oldRotationY - _rotationY) <= .001f) {
			_rotationY = AbsoluteRotationY;
		}

		transform.eulerAngles = new Vector3(_rotationY, _rotationX, camera.transform.rotation.eulerAngles.z);
	}

	/// <summary>
	/// Euler x comes back in 0–360, so it is shifted into the limits: 350 with a maximum of 90
	/// becomes -10.
	/// </summary>
	public void ResetOrigin() {
		AbsoluteRotationX = _rotationX = camera.transform.rotation.eulerAngles.y;
		_rotationY = camera.transform.rotation.eulerAngles.x;
		while (_rotationY > MaximumY) {
			_rotationY -= 360;
		}
		while (_rotationY < MinimumY) {
			_rotationY += 360;
		}
		AbsoluteRotationY = _rotationY;
		Transition = false;
	}
}
