/*
 * Turns the camera with the device gyroscope. Awake builds an oriented parent object and leaves
 * the component disabled; enabling it moves the camera under that parent, and each Update applies
 * the corrected attitude and raises EventMoved on turns above the threshold.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Navigation.Scripts {
	[RequireComponent(typeof(Camera))]
	public class PointAndClickGyro : MonoBehaviour {
		const float MANUAL_MOVE_THRESHOLD = .8f;

		Transform _gyroControlCamParent;

		readonly Quaternion _ultimateRotationFix = new Quaternion(0f, 0f, 1f, 0f);

		[UsedImplicitly]
		void Awake() {
			Input.gyro.enabled = true;
			Input.compass.enabled = true;
			_gyroControlCamParent = new GameObject().transform;
			_gyroControlCamParent.parent = transform.parent;
			_gyroControlCamParent.position = Vector3.zero;
			_gyroControlCamParent.eulerAngles = new Vector3(90f, 180f, 0f);
			enabled = false;
		}

		[UsedImplicitly]
		void OnEnable() {
			transform.parent = _gyroControlCamParent;
		}

		[UsedImplicitly]
		void Update() {
			// The fix quaternion (0,0,1,0) is a half turn about z, applied on the right so it acts
			// in the attitude's own frame.
			Quaternion attitude = Input.gyro.attitude * _ultimateRotationFix;
			if (Mathf.Abs(Quaternion.Angle(transform.localRotation, attitude)) > MANUAL_MOVE_THRESHOLD && EventMoved != null) {
				EventMoved();
			}

			transform.localRotation = attitude;
		}

		public static event Action EventMoved;
	}
}
