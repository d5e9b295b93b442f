using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// A pin that leads to another scene: its click loads the level instead of moving the camera.
/// </summary>
[RequireComponent(typeof(PointAndClickPin))]
public class SceneSwitcherPin : MonoBehaviour {
	public string Level;

	[UsedImplicitly]
	void Awake() {
		GetComponent<PointAndClickPin>().EventClicked += () => Application.LoadLevel(Level);
	}
}
