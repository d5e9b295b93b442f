/*
 * ShowBlueprint saves the camera's pose and sets the mouse into transition. One coroutine then
 * travels to Viewpoint and fades the overlay in. HideBlueprint stops any running show or hide and
 * runs the reverse from wherever the camera and opacity now are. Both coroutines are started by
 * method name so they can be stopped by name. Closed is the single exit, reached at the end of a
 * hide or at once through HideBlueprintExpress: it resets the mouse origin, clears
 * IsShowingBlueprint, then runs the callback and the close event.
 */
using System;
using System.Collections;
using Assets.elbeNorToolbox.Plugins.Extensions;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.BlueprintsViewer {
	/// <summary>
	/// Travels the graph's camera to a viewpoint and fades a blueprint in over the view; hiding fades
	/// it out and travels back. Mouse look stays frozen meanwhile.
	/// </summary>
	public class BlueprintsViewer : MonoBehaviour {
		public PointAndClickGraph Graph;

		public Texture2D Blueprint;

		public Transform Viewpoint;

		public float TravellingDuration = 1f;

		public float BlueprintFadeDuration = .5f;

		public static event Action EventBlueprintClosed;

		GUITexture _blueprint;

		PointAndClickMouse _mouse;

		Vector3 _returnPosition;

		Quaternion _returnRotation;

		public bool IsShowingBlueprint { get; private set; }

		[UsedImplicitly]
		void Awake() {
			_blueprint = new GameObject("Blueprint").AddComponent<GUITexture>();
			_blueprint.transform.PrepareForGUI(3f);
			// The overlay is sized to the screen as it is at Awake, and later size changes are not
			// followed.
			_blueprint.PrepareForAlignment(Blueprint, GUITextureExtension.EAlignment.TopLeft, new Vector2(0, 0), new Vector2(Screen.width, Screen.height));
			_blueprint.SetOpacity(0);
		}

		public void ShowBlueprint() {
			if (!enabled || IsShowingBlueprint) {
				return;
			}
			IsShowingBlueprint = true;
			_mouse = Graph.Camera.GetComponent<PointAndClickMouse>();
			_mouse.Transition = true;
			_returnPosition = Graph.Camera.transform.position;
			_returnRotation = Graph.Camera.transform.rotation;
			StartCoroutine("AsyncShowBlueprint");
		}

		/// <summary>
		/// Fades the blueprint out and travels back, then calls onHidden and, unless silent, raises
		/// EventBlueprintClosed.
		/// </summary>
		public void HideBlueprint(Action onHidden = null, bool silent = false) {
			StopCoroutine("AsyncShowBlueprint");
			StopCoroutine("AsyncHideBlueprint");
			// The callback travels as the coroutine's single argument. A hide cut short by another
			// hide or by HideBlueprintExpress never reaches its own Closed.
			StartCoroutine("AsyncHideBlueprint", (Action) (() => Closed(onHidden, silent)));
		}

		public void HideBlueprintExpress() {
			StopCoroutine("AsyncShowBlueprint");
			StopCoroutine("AsyncHideBlueprint");
			_blueprint.SetOpacity(0);
			Graph.Camera.transform.position = _returnPosition;
			Graph.Camera.transform.rotation = _returnRotation;
			Closed(null, false);
		}

		void Closed(Action onHidden, bool silent) {
			_mouse.ResetOrigin();
			IsShowingBlueprint = false;
			if (onHidden != null) {
				onHidden();
			}
			if (!silent && EventBlueprintClosed != null) {
				EventBlueprintClosed();
			}
		}

		IEnumerator AsyncShowBlueprint() {
			return Sequence(Travel(Viewpoint.position, Viewpoint.rotation), Fade(1), null);
		}

		IEnumerator AsyncHideBlueprint(Action onClosed) {
			return Sequence(Fade(0), Travel(_returnPosition, _returnRotation), onClosed);
		}

		static IEnumerator Sequence(IEnumerator first, IEnumerator second, Action onDone) {
			while (first.MoveNext()) {
				yield return first.Current;
			}
			while (second.MoveNext()) {
				yield return second.Current;
			}
			if (onDone != null) {
				onDone();
			}
		}

		IEnumerator Travel(Vector3 position, Quaternion rotation) {
			Transform cameraTransform = Graph.Camera.transform;
			Vector3 startPosition = cameraTransform.position;
			Quaternion startRotation = cameraTransform.rotation;
			float t = 0f;
			while (t < 1f) {
				// Each frame adds deltaTime over the duration, so a 1-second travel at 30 frames
				// per second takes about 30 frames. The last step can pass 1, but Lerp clamps t,
				// so the camera ends exactly on the target, and a duration of 0 finishes in one
				// frame.
				t += Time.deltaTime / TravellingDuration;
				cameraTransform.position = Vector3.Lerp(startPosition, position, t);
				cameraTransform.rotation = Quaternion.Lerp(startRotation, rotation, t);
				yield return null;
			}
		}

		IEnumerator Fade(float opacity) {
			// Starting from the current alpha lets a hide that interrupts the fade-in fade down
			// from partial opacity.
			float startOpacity = _blueprint.color.a;
			float t = 0f;
			while (t < 1f) {
				t += Time.deltaTime / BlueprintFadeDuration;
				_blueprint.SetOpacity(Mathf.Lerp(startOpacity, opacity, t));
				yield return null;
			}
		}
	}
}
