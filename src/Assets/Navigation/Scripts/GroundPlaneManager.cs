using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Navigation.Scripts {
	/// <summary>
	/// Lives on the ground plane's camera: a press on a pin, as this camera sees it, picks that pin.
	/// </summary>
	[RequireComponent(typeof(Camera))]
	public class GroundPlaneManager : MonoBehaviour {
		public static event Action<PointAndClickPin> EventClickedPin;

		[HideInInspector]
		public bool Enabled;

		[HideInInspector]
		public bool MustDisableMouse;

		[UsedImplicitly]
		void Update() {
			if (!Enabled || MustDisableMouse || !Input.GetMouseButtonDown(0) || FindObjectsOfType<AGUIProvider>().Any(provider => provider.IsMouseOnGUI())) {
				return;
			}
			// A pin is hit where its texture's inset stands around the pin's projection.
			PointAndClickPin pin = FindObjectsOfType<PointAndClickPin>().FirstOrDefault(p => {
				Vector3 point = camera.WorldToScreenPoint(p.transform.position);
				Rect inset = p.PinTexture.pixelInset;
				return point.z >= 0 && new Rect(point.x + inset.x, point.y + inset.y, inset.width, inset.height).Contains(Input.mousePosition);
			});
			if (pin != null && EventClickedPin != null) {
				EventClickedPin(pin);
			}
		}
	}
}
