// Stand-in for the Unity engine's services: only the members the project's scripts call. The host
// (the player loop's caller) sets the screen, the device, the mouse position and the gyro's attitude.
using System;
using System.Linq;

namespace UnityEngine {
	public static class Time {
		public static float deltaTime { get; internal set; }
		public static float time { get; internal set; }
	}

	public static class Screen {
		public static int width = 1024, height = 768;
		public static float dpi;
	}

	public static class SystemInfo {
		public static string deviceModel = "PC";
	}

	public class Gyroscope {
		public bool enabled;
		public Quaternion attitude = Quaternion.identity;
	}

	public class Compass {
		public bool enabled;
	}

	public static class Input {
		internal static bool held, down, up;
		public static Vector3 mousePosition;
		public static readonly Gyroscope gyro = new Gyroscope();
		public static readonly Compass compass = new Compass();

		public static bool GetMouseButtonDown(int button) { return button == 0 && down; }
		public static bool GetMouseButton(int button) { return button == 0 && held; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && up; }
	}

	public enum EventType {
		MouseDown,
		Repaint
	}

	public class Event {
		public static readonly Event current = new Event();
		public EventType type;
	}

	public static class Debug {
		public static void Log(object message) {
			Console.WriteLine(message);
		}

		public static void LogWarning(object message) {
			Console.WriteLine("warning: " + message);
		}
	}

	public static class Gizmos {
		// Editor only: nothing is drawn here.
		public static void DrawIcon(Vector3 center, string name, bool allowScaling) {
		}
	}

	public static class Resources {
		// Inactive objects too.
		public static T[] FindObjectsOfTypeAll<T>() where T : Object {
			return GameObject.All.SelectMany(g => g.components).OfType<T>().ToArray();
		}
	}

	public static class Application {
		public static string loadedLevelName { get; private set; }

		// No scene files exist here: the level is only named.
		public static void LoadLevel(string name) {
			loadedLevelName = name;
			Debug.Log("loaded level: " + name);
		}
	}
}
