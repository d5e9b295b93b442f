using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Navigation.Scripts {
	/// <summary>
	/// Drives the point-and-click graph and the aerial camera for the current navigation mode. None is
	/// the ground plane, whose camera MobileGUI turns on.
	/// </summary>
	public class NavigationManager : MonoBehaviour {
		public enum ENavigationMode {
			None,
			Aerial,
			PointAndClick,
			PointAndClickAuto
		}

		public ENavigationMode[] NavigationModes = { ENavigationMode.PointAndClick };

		public PointAndClickGraph Graph;

		public GameObject AerialCamera;

		// Cleared by MobileGUI every frame and set by whoever blocks; handed on to the graph after all
		// updates.
		[HideInInspector]
		public bool MustDisableMouse;

		[HideInInspector]
		public bool MustDisableAutoAnimations;

		public ENavigationMode CurrentNavigationMode { get; private set; }

		public ENavigationMode[] EnabledNavigationModes() {
			return NavigationModes;
		}

		[UsedImplicitly]
		void Start() {
			SetCurrentNavigationMode(NavigationModes[0]);
		}

		[UsedImplicitly]
		void LateUpdate() {
			PointAndClickGraph.MustDisableMouse = MustDisableMouse;
			PointAndClickGraph.MustDisableAutoAnimations = MustDisableAutoAnimations;
		}

		/// <summary>
		/// PointAndClick looks around freely at pin (or where the camera is), PointAndClickAuto tours;
		/// only PointAndClick shows pins. Outside both the graph's camera is off and locked.
		/// </summary>
		public void SetCurrentNavigationMode(ENavigationMode mode, PointAndClickPin pin = null) {
			CurrentNavigationMode = mode;
			AerialCamera.SetActive(mode == ENavigationMode.Aerial);
			Graph.Camera.enabled = mode == ENavigationMode.PointAndClick || mode == ENavigationMode.PointAndClickAuto;
			PointAndClickGraph.ShowPins = mode == ENavigationMode.PointAndClick;
			if (mode == ENavigationMode.PointAndClick) {
				Graph.ChangeCameraMode(PointAndClickGraph.ECameraMoveMode.Free, false, pin);
			} else {
				Graph.ChangeCameraMode(mode == ENavigationMode.PointAndClickAuto ? PointAndClickGraph.ECameraMoveMode.Auto : PointAndClickGraph.ECameraMoveMode.Locked);
			}
		}
	}
}
