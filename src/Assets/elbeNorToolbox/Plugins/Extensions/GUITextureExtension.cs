using UnityEngine;

namespace Assets.elbeNorToolbox.Plugins.Extensions {
	public static class GUITextureExtension {
		public enum EAlignment {
			TopLeft
		}

		/// <summary>
		/// Position and size are in pixels, the position from the screen's top-left corner.
		/// </summary>
		public static void PrepareForAlignment(this GUITexture guiTexture, Texture2D texture, EAlignment alignment, Vector2 position, Vector2 size) {
			guiTexture.texture = texture;
			guiTexture.pixelInset = new Rect(position.x, Screen.height - position.y - size.y, size.x, size.y);
		}

		public static void SetOpacity(this GUITexture guiTexture, float opacity) {
			Color color = guiTexture.color;
			color.a = opacity;
			guiTexture.color = color;
		}
	}
}
