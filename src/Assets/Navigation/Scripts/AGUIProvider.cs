using UnityEngine;

namespace Assets.Navigation.Scripts {
	/// <summary>
	/// A GUI that takes presses for itself: the mouse look and the pins ask every provider first.
	/// </summary>
	public abstract class AGUIProvider : MonoBehaviour {
		public abstract bool IsMouseOnGUI();
	}
}
