/*
 * Runs an action once after the given seconds, through a coroutine started on the given behaviour.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Assets.elbeNorToolbox.Plugins.Extensions {
	public static class MonoBehaviourExtension {
		public static void WaitAndExecute(this MonoBehaviour behaviour, float seconds, Action action) {
			behaviour.StartCoroutine(AsyncWaitAndExecute(seconds, action));
		}

		static IEnumerator AsyncWaitAndExecute(float seconds, Action action) {
			yield return new WaitForSeconds(seconds);
			action();
		}
	}
}
