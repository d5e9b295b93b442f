// Stand-in for the Unity engine's objects and components: only the members the project's scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class HideInInspector : Attribute {
	}

	public class AddComponentMenu : Attribute {
		public AddComponentMenu(string menuName) {
		}
	}

	public class RequireComponent : Attribute {
		public RequireComponent(Type type) {
		}
	}

	public class Object {
		internal bool destroyed;

		public virtual string name { get; set; }

		public static implicit operator bool(Object o) {
			return o != null;
		}

		// A destroyed object compares equal to null, as in Unity.
		public static bool operator ==(Object a, Object b) {
			bool aNull = ReferenceEquals(a, null) || a.destroyed, bNull = ReferenceEquals(b, null) || b.destroyed;
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) {
			return !(a == b);
		}

		// Clones the component's game object with copies of all its components.
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			// Only this object's own components are copied, each by a shallow MemberwiseClone, and
			// its children are not cloned, unlike Unity, which clones the whole hierarchy below
			// the object.
			GameObject source = ((Component) original).gameObject, clone = new GameObject(source.name + "(Clone)");
			clone.transform.position = position;
			clone.transform.rotation = rotation;
			Object result = null;
			foreach (Component c in source.components.Where(c => !(c is Transform)).ToList()) {
				Component copy = (Component) c.MemberwiseClone();
				clone.Attach(copy);
				if (c == original) {
					result = copy;
				}
			}
			return result;
		}

		public static Object[] FindObjectsOfType(Type type) {
			return GameObject.All.Where(g => g.activeInHierarchy).SelectMany(g => g.components).Where(type.IsInstanceOfType).ToArray<Object>();
		}

		public static T[] FindObjectsOfType<T>() where T : Object {
			return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
		}
	}

	public sealed class GameObject : Object {
		internal static readonly List<GameObject> All = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		bool _activeSelf = true;

		public GameObject() : this("New Game Object") {
		}

		public GameObject(string name) {
			this.name = name;
			All.Add(this);
			AddComponent<Transform>();
		}

		public Transform transform {
			get { return GetComponent<Transform>(); }
		}

		public Camera camera {
			get { return GetComponent<Camera>(); }
		}

		public bool activeInHierarchy {
			get { return _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public T GetComponent<T>() where T : class {
			return components.OfType<T>().FirstOrDefault();
		}

		// As the inspector's serializer does, fills every [Serializable] class field left null.
		public T AddComponent<T>() where T : Component, new() {
			T component = new T();
			foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public)) {
				if (f.FieldType.IsClass && f.FieldType.IsDefined(typeof(SerializableAttribute), false) && f.GetValue(component) == null && f.FieldType.GetConstructor(Type.EmptyTypes) != null) {
					f.SetValue(component, Activator.CreateInstance(f.FieldType));
				}
			}
			Attach(component);
			return component;
		}

		internal void Attach(Component component) {
			component.gameObject = this;
			component.awoken = component.started = false;
			components.Add(component);
			if (activeInHierarchy) {
				component.Awaken();
			}
		}

		// This object and all below it, parents first.
		internal List<GameObject> Tree() {
			List<GameObject> tree = new List<GameObject> { this };
			for (int i = 0; i < tree.Count; i++) {
				tree.AddRange(All.Where(g => g.transform.parent == tree[i].transform));
			}
			return tree;
		}

		public void SetActive(bool value) {
			List<GameObject> tree = Tree();
			List<bool> before = tree.Select(g => g.activeInHierarchy).ToList();
			_activeSelf = value;
			for (int i = 0; i < tree.Count; i++) {
				if (tree[i].activeInHierarchy == before[i]) {
					continue;
				}
				foreach (Component c in tree[i].components.ToList()) {
					Behaviour b = c as Behaviour;
					if (value && !c.awoken) {
						c.Awaken();
					} else if (b != null && b.enabled) {
						PlayerLoop.Send(b, value ? "OnEnable" : "OnDisable");
					}
				}
			}
		}
	}

	public class Component : Object {
		internal bool awoken, started;

		public GameObject gameObject { get; internal set; }

		public override string name {
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public Transform transform {
			get { return gameObject.transform; }
		}

		public Camera camera {
			get { return gameObject.camera; }
		}

		public Rigidbody rigidbody {
			get { return GetComponent<Rigidbody>(); }
		}

		public T GetComponent<T>() where T : class {
			return gameObject.GetComponent<T>();
		}

		public T[] GetComponentsInChildren<T>() where T : class {
			return gameObject.Tree().Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
		}

		internal void Awaken() {
			PlayerLoop.Send(this, "Awake");
			awoken = true;
			Behaviour b = this as Behaviour;
			if (b != null && b.enabled) {
				PlayerLoop.Send(this, "OnEnable");
			}
		}
	}

	public class Behaviour : Component {
		bool _enabled = true;

		public bool enabled {
			get { return _enabled; }
			set {
				if (_enabled == value) {
					return;
				}
				_enabled = value;
				if (awoken && gameObject.activeInHierarchy) {
					PlayerLoop.Send(this, value ? "OnEnable" : "OnDisable");
				}
			}
		}
	}

	public class MonoBehaviour : Behaviour {
		// Runs at once up to the first yield; the player loop resumes it.
		public void StartCoroutine(IEnumerator routine) {
			PlayerLoop.Start(this, null, routine);
		}

		// Invokes the named method of this behaviour; parameters not given take their defaults.
		public void StartCoroutine(string methodName, object value = null) {
			MethodInfo method = PlayerLoop.Method(this, methodName);
			object[] args = method.GetParameters().Select((p, i) => i == 0 && value != null ? value : p.DefaultValue).ToArray();
			PlayerLoop.Start(this, methodName, (IEnumerator) method.Invoke(this, args));
		}

		public void StopCoroutine(string methodName) {
			PlayerLoop.Stop(this, methodName);
		}
	}

	public class WaitForSeconds {
		internal readonly float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	// Keeps the world pose; a parent only serves localRotation and the hierarchy.
	public class Transform : Component {
		public Transform parent;
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public Vector3 eulerAngles {
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Quaternion localRotation {
			get { return parent == null ? rotation : Quaternion.Inverse(parent.rotation) * rotation; }
			set { rotation = parent == null ? value : parent.rotation * value; }
		}
	}

	public class Camera : Behaviour {
		public float fieldOfView = 60;

		// Perspective with a vertical field of view; z is the depth along the camera's forward.
		public Vector3 WorldToScreenPoint(Vector3 point) {
			Vector3 local = Quaternion.Inverse(transform.rotation) * (point - transform.position);
			float focal = Screen.height / 2f / (float) Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
			return new Vector3(Screen.width / 2f + local.x * focal / local.z, Screen.height / 2f + local.y * focal / local.z, local.z);
		}
	}

	public class GUITexture : Behaviour {
		public Rect pixelInset;
		public Color color = new Color(.5f, .5f, .5f, .5f);
		public Texture texture;

		// The pixel rect at the transform's position (0..1 of the screen), offset by pixelInset.
		public bool HitTest(Vector3 screenPosition) {
			return new Rect(transform.position.x * Screen.width + pixelInset.x, transform.position.y * Screen.height + pixelInset.y, pixelInset.width, pixelInset.height).Contains(screenPosition);
		}
	}

	public class Rigidbody : Component {
		public bool freezeRotation;
	}

	public class Texture : Object {
	}

	public class Texture2D : Texture {
		/// <summary>
		/// The size is ignored and the texture holds no pixels, unlike Unity, whose Texture2D has
		/// this width and height.
		/// </summary>
		public Texture2D(int width, int height) {
		}
	}

	public class RenderTexture : Texture {
	}

	public class Shader : Object {
	}

	public class Material : Object {
		readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

		/// <summary>
		/// The shader is ignored, unlike Unity, where the material draws with it and starts from
		/// its property defaults.
		/// </summary>
		public Material(Shader shader) {
		}

		public void SetFloat(string propertyName, float value) {
			_floats[propertyName] = value;
		}

		public float GetFloat(string propertyName) {
			return _floats[propertyName];
		}
	}

	public static class Graphics {
		// Nothing is drawn here; the host reads which material the last frame went through.
		public static Material LastBlitMaterial;

		public static void Blit(Texture source, RenderTexture dest, Material material) {
			LastBlitMaterial = material;
		}
	}
}
