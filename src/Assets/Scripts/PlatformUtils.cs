/*
 * Tells whether the device model contains "iPad", matching case exactly.
 */
using UnityEngine;

namespace Assets.Scripts {
	public static class PlatformUtils {
		public static bool IsIpad() {
			return SystemInfo.deviceModel.Contains("iPad");
		}
	}
}
