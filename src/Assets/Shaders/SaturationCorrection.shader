// Blends each pixel between its grey and itself: 0 is grey, 1 the image as it is.
Shader "Hidden/SaturationCorrection" {
	Properties {
		_MainTex ("Base (RGB)", 2D) = "white" {}
		_Saturation ("Saturation", Float) = 1
	}
	SubShader {
		Pass {
			ZTest Always Cull Off ZWrite Off
			CGPROGRAM
			#pragma vertex vert_img
			#pragma fragment frag
			#include "UnityCG.cginc"

			sampler2D _MainTex;
			float _Saturation;

			fixed4 frag (v2f_img i) : COLOR {
				fixed4 c = tex2D(_MainTex, i.uv);
				c.rgb = lerp(Luminance(c.rgb).xxx, c.rgb, _Saturation);
				return c;
			}
			ENDCG
		}
	}
	Fallback Off
}
