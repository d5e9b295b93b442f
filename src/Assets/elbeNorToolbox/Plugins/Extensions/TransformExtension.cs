using UnityEngine;

namespace Assets.elbeNorToolbox.Plugins.Extensions {
	public static class TransformExtension {
		/// <summary>
		/// Makes a GUI element drawn by its pixel inset alone, at the origin, in front of those with a
		/// lower depth.
		/// </summary>
		public static void PrepareForGUI(this Transform transform, float depth = 1f) {
			transform.position = new Vector3(0, 0, depth);
			transform.localScale = Vector3.zero;
		}
	}
}
