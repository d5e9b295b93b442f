// Stand-in for the Unity engine's player loop (not Unity API): the host steps frames and unloads the scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public static class PlayerLoop {
		class Routine {
			public MonoBehaviour Owner;
			public string Name;
			public IEnumerator Body;
			public int Frame;
			public float Wake;
			public bool Done;
		}

		static readonly List<Routine> Routines = new List<Routine>();
		static int _frame;

		// Whether the host holds the mouse's button down.
		public static bool MouseButton;

		// One frame: time, the mouse's edges, Start, Update, coroutines, LateUpdate, image effects, OnGUI.
		public static void Step(float seconds) {
			_frame++;
			Time.deltaTime = seconds;
			Time.time += seconds;
			Input.down = MouseButton && !Input.held;
			Input.up = !MouseButton && Input.held;
			Input.held = MouseButton;
			foreach (MonoBehaviour b in Live()) {
				if (!b.started) {
					b.started = true;
					Send(b, "Start");
				}
			}
			Send(Live(), "Update");
			foreach (Routine r in Routines.ToList()) {
				if (!r.Done && _frame > r.Frame && Time.time >= r.Wake - 1e-4f) {
					Resume(r);
				}
			}
			Send(Live(), "LateUpdate");
			foreach (Camera camera in Object.FindObjectsOfType<Camera>().Where(c => c.enabled)) {
				Send(Live().Where(b => b.gameObject == camera.gameObject).ToList(), "OnRenderImage", new RenderTexture(), new RenderTexture());
			}
			// Only MouseDown and Repaint reach OnGUI here, whereas Unity also sends a Layout event
			// before each and further events such as MouseUp and MouseDrag.
			if (Input.down) {
				Event.current.type = EventType.MouseDown;
				Send(Live(), "OnGUI");
			}
			Event.current.type = EventType.Repaint;
			Send(Live(), "OnGUI");
		}

		// Destroys every object, calling OnDestroy, and forgets coroutines and input.
		public static void Unload() {
			foreach (Component c in GameObject.All.SelectMany(g => g.components).Where(c => c.awoken).ToList()) {
				Send(c, "OnDestroy");
			}
			foreach (GameObject g in GameObject.All) {
				g.destroyed = true;
				g.components.ForEach(c => c.destroyed = true);
			}
			GameObject.All.Clear();
			Routines.Clear();
			Time.time = 0;
			MouseButton = Input.held = false;
			Graphics.LastBlitMaterial = null;
		}

		static List<MonoBehaviour> Live() {
			return Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled).ToList();
		}

		static void Send(List<MonoBehaviour> behaviours, string message, params object[] args) {
			foreach (MonoBehaviour b in behaviours.Where(b => b.enabled && b.gameObject.activeInHierarchy && !b.destroyed)) {
				Send(b, message, args);
			}
		}

		internal static MethodInfo Method(Component component, string name) {
			return component.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		}

		// Calls a script's message if it has one; as in Unity, an exception is logged and the frame goes on.
		internal static void Send(Component component, string message, params object[] args) {
			MethodInfo method = Method(component, message);
			if (method == null || method.GetParameters().Length != args.Length) {
				return;
			}
			try {
				method.Invoke(component, args);
			} catch (TargetInvocationException e) {
				Console.WriteLine("exception: " + e.InnerException.Message);
			}
		}

		internal static void Start(MonoBehaviour owner, string name, IEnumerator body) {
			Routine routine = new Routine { Owner = owner, Name = name, Body = body };
			Routines.Add(routine);
			Resume(routine);
		}

		internal static void Stop(MonoBehaviour owner, string name) {
			foreach (Routine r in Routines.Where(r => r.Owner == owner && r.Name == name)) {
				r.Done = true;
			}
			Routines.RemoveAll(r => r.Done);
		}

		static void Resume(Routine routine) {
			bool more;
			try {
				more = routine.Body.MoveNext();
			} catch (Exception e) {
				Console.WriteLine("exception: " + e.Message);
				more = false;
			}
			if (!more || routine.Done || routine.Owner == null) {
				routine.Done = true;
				Routines.Remove(routine);
				return;
			}
			// Any yielded value other than WaitForSeconds resumes on the next frame, unlike Unity,
			// which waits for a yielded IEnumerator or Coroutine to finish.
			WaitForSeconds wait = routine.Body.Current as WaitForSeconds;
			routine.Frame = _frame;
			routine.Wake = wait == null ? 0 : Time.time + wait.seconds;
		}
	}
}
