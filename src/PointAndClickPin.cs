/*
 * Pins are camera-bearing markers whose pose and FOV are the graph's destinations, each drawn as
 * an on-screen GUITexture. Awake clones the graph's pin texture, starting transparent. Update
 * keeps the texture on the pin's screen position and fades it in only when the current pin links
 * here. A click raises EventClicked or asks the graph to glide here. _fading keeps fade coroutines
 * from overlapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Navigation.Scripts;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class PointAndClickPin : MonoBehaviour {
	public bool UseCamOrientation = true;

	public bool UseCamFOV = true;

	public bool IsFirst;

	public bool UseSameAngleForPanoramic;

	[HideInInspector]
	public List<PointAndClickPin> LinkedPins = new List<PointAndClickPin>();

	public float PanoramicCustomAngle;

	internal GUITexture PinTexture;

	public event Action EventClicked;

	static PointAndClickGraph _pointAndClickGraph;

	static Texture2D _selectedFirst;

	static Texture2D _selected;

	static Texture2D _first;

	static Texture2D _normal;

	static bool _loaded;

	Color _baseColor;

	bool _fading;

	bool _firstFrame;

	double _screenPitchX;

	double _screenPitchY;

	double _lastScreenPosX;

	double _lastScreenPosY;

	void OnDrawGizmosSelected() {
		Gizmos.DrawIcon(gameObject.transform.position, IsFirst ? "GRAND_P_SELECTED_FIRST.png" : "GRAND_P_SELECTED.png", false);
	}

	void OnDrawGizmos() {
		Gizmos.DrawIcon(gameObject.transform.position, IsFirst ? "GRAND_P_FIRST.png" : "GRAND_P.png", false);
	}

	void Awake() {

		gameObject.camera.enabled = false;

		if (_pointAndClickGraph == null) {
			// All pins share the first graph found, cached statically.
			_pointAndClickGraph = (PointAndClickGraph) FindObjectsOfType(typeof(PointAndClickGraph))[0];
		}

		PinTexture = (GUITexture) Instantiate(_pointAndClickGraph.NavigationPinPrefab, Vector3.zero, Quaternion.identity);
		PinTexture.name = name;

		_baseColor = PinTexture.color;
		PinTexture.color = Color.clear;
		_firstFrame = true;

		// One pixel in viewport units (1/1920 on a 1920-wide screen); the texture moves only once
		// the pin shifts by a pixel.
		_screenPitchX = 1d / Screen.width;
		_screenPitchY = 1d / Screen.height;
	}

	void Update() {

		Vector3 screenPoint = _pointAndClickGraph.Camera.WorldToScreenPoint(transform.position);
		double sx = screenPoint.x / Screen.width;
		double sy = screenPoint.y / Screen.height;

		// The first frame only computes the position; placement starts on the next.
		if (!_firstFrame) {
			if (Math.Abs(_lastScreenPosX - sx) >= _screenPitchX || Math.Abs(_lastScreenPosY - sy) >= _screenPitchY) {
				// GUITexture positions use 0–1 viewport coordinates, hence the division by screen
				// size.
				PinTexture.transform.position = new Vector3((float) sx, (float) sy, 0);
				_lastScreenPosX = sx;
				_lastScreenPosY = sy;
			}
		}
		_firstFrame = false;

		// Holding the button outside every GUI fades the pin out and skips the rest, so pins
		// vanish while the view is dragged.
		if (Input.GetMouseButton(0)) {
			if (FindObjectsOfType<AGUIProvider>().All(provider => !provider.IsMouseOnGUI())) {
				if (!_fading) {
					StartCoroutine(AsyncHideTexture());
				}
				return;
			}
		}

		// Shown only when linked from the current pin, outside Auto mode, in front of the camera,
		// within 100 pixels of the screen and pins are enabled.
		if (_pointAndClickGraph.CurrentPin != null && _pointAndClickGraph.CameraMode != PointAndClickGraph.ECameraMoveMode.Auto && _pointAndClickGraph.CurrentPin.LinkedPins.Contains(this) && screenPoint.z >= 0 && FloatHelper.IsBetweenInclusive(screenPoint.x, -100, Screen.width + 100) && FloatHelper.IsBetweenInclusive(screenPoint.y, -100, Screen.height + 100) && PointAndClickGraph.ShowPins) {
			// A hidden pin goes through the delayed fade-in; a visible one is restored to full
			// colour unless a fade is running.
			if (PinTexture.color == Color.clear) {
				ShowTextureIfNotBehind();
			} else if (!_fading) {
				PinTexture.color = _baseColor;
			}
		} else {
			PinTexture.color = Color.clear;
		}
	}

	void OnGUI() {
		// A click counts only on a MouseDown event over a visible pin, with input allowed and not
		// over any GUI.
		if (Event.current.type != EventType.MouseDown || !Input.GetMouseButtonDown(0) || PinTexture.color == Color.clear || !PinTexture.HitTest(Input.mousePosition) || PointAndClickGraph.IsShowingOptions || PointAndClickGraph.MustDisableMouse || FindObjectsOfType<AGUIProvider>().Any(provider => provider.IsMouseOnGUI())) {
			return;
		}

		// A subscriber to EventClicked replaces the default navigation.
		if (EventClicked != null) {
			EventClicked();
		} else {
			_pointAndClickGraph.SetDestination(this);
		}
	}

	internal void ShowTargets() {
		if (!PointAndClickGraph.ShowPins) {
			return;
		}
		foreach (PointAndClickPin p in LinkedPins) {
			p.ShowTextureIfNotBehind();
		}
	}

	/// <summary>
	/// A 0.25 s fade-out, skipped when already hidden or auto animations are off; it still ends
	/// clear if ShowPins turns off midway.
	/// </summary>
	internal IEnumerator AsyncHideTexture() {
		if (PinTexture.color == Color.clear) {
			yield break;
		}

		if (PointAndClickGraph.MustDisableAutoAnimations) {
			yield break;
		}

		_fading = true;

		float t = 0f;

		while (t < 1f && PointAndClickGraph.ShowPins) {
			t += Time.deltaTime / .25f;
			PinTexture.color = Color.Lerp(_baseColor, Color.clear, t);
			yield return 0;
		}
		PinTexture.color = Color.clear;
		_fading = false;
	}

	internal void ShowTextureIfNotBehind() {
		Vector3 screenPoint = _pointAndClickGraph.Camera.WorldToScreenPoint(transform.position);

		// Stricter than Update's 100-pixel margin: the pin must be on screen.
		if (screenPoint.z < 0 || !FloatHelper.IsBetweenInclusive(screenPoint.x, 0, Screen.width) || !FloatHelper.IsBetweenInclusive(screenPoint.y, 0, Screen.height) || !PointAndClickGraph.ShowPins) {
			PinTexture.color = Color.clear;
		} else if (!_fading) {
			StartCoroutine(AsyncShowTexture());
		}
	}

	/// <summary>
	/// Waits 0.5 s, then fades in over 0.25 s, and keeps full colour only if ShowPins is still on.
	/// </summary>
	internal IEnumerator AsyncShowTexture() {
		_fading = true;

		yield return new WaitForSeconds(.5f);

		float t = 0f;

		while (PointAndClickGraph.ShowPins && t < 1f) {
			t += Time.deltaTime / .25f;
			PinTexture.color = Color.Lerp(Color.clear, _baseColor, t);
			yield return 0;
		}

		if (PointAndClickGraph.ShowPins) {
			PinTexture.color = _baseColor;
		}
		_fading = false;
	}
}
