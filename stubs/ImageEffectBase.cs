// Stand-in for Unity's Standard Assets ImageEffectBase: the base of an image effect, with its material.
using UnityEngine;

public class ImageEffectBase : MonoBehaviour {
	public Shader shader;
	Material _material;

	protected Material material {
		get {
			if (_material == null) {
				_material = new Material(shader);
			}
			return _material;
		}
	}
}
