/*
 * Image effect that blits with _Saturation set to either this camera's Ratio or the shared
 * GeneralRatio.
 */
using UnityEngine;

public class SaturationCorrection:ImageEffectBase {

	public static float		GeneralRatio;

	public bool		UseOwnSetting;

	public float	Ratio;

	void OnRenderImage (RenderTexture src, RenderTexture dst) {
		material.SetFloat( "_Saturation" , UseOwnSetting ? Ratio : GeneralRatio );
		Graphics.Blit (src, dst, material);
	}

}
