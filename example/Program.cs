// The example host: it does the engine's part for the tour viewer's scripts and no more. It builds the
// scene that a Unity scene file would hold, reads commands, feeds the stand-in's input, steps frames and
// prints what the program did.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Assets.Navigation.Scripts;
using Assets.Scripts.BlueprintsViewer;
using UnityEngine;

/// <summary>
/// Reads commands from standard input one line at a time, turning them into a scene before "start"
/// and into simulated touches, frames and printed state after it. The constructor resets the shared
/// engine state and parks the graph inactive. Pin lines hang pins under the graph, and Start wires
/// cameras, the image effect and the GUI around it before activating everything and running one
/// frame. After that, every Press, Release, drag step and Wait advances PlayerLoop by whole frames
/// of FrameTime, so printed times are multiples of a thirtieth of a second. A line that fails to
/// parse or names an unknown pin is reported as unreadable, and the run goes on.
/// </summary>
public class Tour {
	/// <summary>
	/// Fixed frame length of 30 frames per simulated second, so "wait 1" steps 30 frames and a
	/// click takes two.
	/// </summary>
	public const float FrameTime = 1f / 30;

	/// <summary>
	/// Holds pins under the name given on their pin line. Link, unlink, unlinkall and mode look
	/// names up here, and an unknown name throws KeyNotFoundException, which Execute reports as
	/// unreadable.
	/// </summary>
	public readonly Dictionary<string, PointAndClickPin> Pins = new Dictionary<string, PointAndClickPin>();

	public readonly PointAndClickGraph Graph;

	public NavigationManager Navigation;

	public BlueprintsViewer Blueprints;

	public MobileGUI Menu;

	public SaturationCorrection Saturation;

	readonly GameObject _graphObject;

	/// <summary>
	/// Set by Start. Before that, only scene lines and link commands pass; after it, only the rest
	/// do.
	/// </summary>
	bool _started;

	public static void Main() {
		// Makes printed numbers such as time and fov use a dot whatever the machine's culture;
		// parsing goes through Number with the invariant culture anyway.
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Tour tour = new Tour();
		string line;
		while ((line = Console.ReadLine()) != null) {
			tour.Execute(line);
		}
	}

	// A new tour unloads the previous scene; the graph waits, inactive, for its pins.
	public Tour() {
		PlayerLoop.Unload();
		Screen.width = 1024;
		Screen.height = 768;
		Screen.dpi = 0;
		SystemInfo.deviceModel = "PC";
		_graphObject = new GameObject("Graph");
		// A component added to an inactive object gets no Awake yet. The graph and the pins added
		// under it therefore wake only when Start activates it, after Camera and
		// NavigationPinPrefab are assigned.
		_graphObject.SetActive(false);
		Graph = _graphObject.AddComponent<PointAndClickGraph>();
		// The event is static, so removing first keeps a second Tour from printing each change
		// twice.
		PointAndClickGraph.EventPinChanged -= OnPinChanged;
		PointAndClickGraph.EventPinChanged += OnPinChanged;
	}

	static void OnPinChanged(PointAndClickPin pin) {
		Console.WriteLine("pin changed: " + pin.name);
	}

	public void Execute(string line) {
		// A null separator array splits on any whitespace. A blank or all-space line leaves no
		// words and is skipped without an echo.
		string[] words = line.Split((char[]) null, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) {
			return;
		}
		Console.WriteLine("> " + line.Trim());
		try {
			// Scene lines only come before start; of the commands, only the links may.
			bool sceneLine = words[0] == "screen" || words[0] == "pin" || words[0] == "start";
			// Before start, a line is refused unless it is a scene line or its command contains
			// "link" (link, unlink, unlinkall). After start, scene lines are refused and
			// everything else reaches the switch.
			if (_started ? sceneLine : !sceneLine && !words[0].Contains("link")) {
				throw new FormatException();
			}
			switch (words[0]) {
				case "screen":
					Screen.width = int.Parse(words[1]);
					Screen.height = int.Parse(words[2]);
					Screen.dpi = Number(words[3]);
					SystemInfo.deviceModel = words.Length > 4 ? words[4] : "PC";
					break;
				case "pin":
					AddPin(words);
					break;
				case "start":
					Start();
					break;
				case "link":
					Graph.AddLink(Pins[words[1]], Pins[words[2]]);
					break;
				case "unlink":
					Graph.RemoveLink(Pins[words[1]], Pins[words[2]]);
					break;
				case "unlinkall":
					Graph.RemoveLinks(Pins[words[1]]);
					break;
				case "wait":
					Wait(Number(words[1]));
					break;
				case "click":
					Press(Number(words[1]), Number(words[2]));
					Release();
					break;
				case "drag":
					Press(Number(words[1]), Number(words[2]));
					// Ten frames move the pointer in equal steps, because t = 1/(11 - i) takes
					// that share of what remains. For example, from x 0 to 100, i = 1 gives 10, i
					// = 2 goes 1/9 of 90 to reach 20, and i = 10 uses t = 1 to land exactly on the
					// end.
					for (int i = 1; i <= 10; i++) {
						Input.mousePosition = Vector3.Lerp(Input.mousePosition, new Vector3(Number(words[3]), Number(words[4]), 0), 1f / (11 - i));
						PlayerLoop.Step(FrameTime);
					}
					Release();
					break;
				case "gyro":
					Input.gyro.attitude = Quaternion.Euler(Number(words[1]), Number(words[2]), Number(words[3]));
					break;
				case "mode":
					// The mode name must match an ECameraMoveMode member exactly, or Enum.Parse
					// throws ArgumentException. The optional third word names a pin to pass along.
					Graph.ChangeCameraMode((PointAndClickGraph.ECameraMoveMode) Enum.Parse(typeof(PointAndClickGraph.ECameraMoveMode), words[1]), false, words.Length > 2 ? Pins[words[2]] : null);
					break;
				case "idle":
					// "idle off" disables switching to automatic mode and sets the delay to 0;
					// "idle 5" enables it with a 5-second delay.
					Graph.SwitchToAutoModeEnabled = words[1] != "off";
					Graph.SwitchToAutoModeDelay = Graph.SwitchToAutoModeEnabled ? Number(words[1]) : 0;
					break;
				case "blueprint":
					Blueprints.ShowBlueprint();
					break;
				case "saturation":
					// "saturation own 0.7" gives this camera its own ratio; "saturation 0.7" turns
					// the own setting off and sets the shared GeneralRatio.
					Saturation.UseOwnSetting = words[1] == "own";
					if (Saturation.UseOwnSetting) {
						Saturation.Ratio = Number(words[2]);
					} else {
						SaturationCorrection.GeneralRatio = Number(words[1]);
					}
					break;
				case "show":
					Show();
					break;
				default:
					throw new FormatException();
			}
		} catch (Exception e) {
			// Only parse and lookup failures are reported and skipped; any other exception is
			// rethrown and ends Main.
			if (!(e is FormatException || e is IndexOutOfRangeException || e is KeyNotFoundException || e is ArgumentException)) {
				throw;
			}
			Console.WriteLine("cannot read: " + line.Trim());
		}
	}

	static float Number(string word) {
		return float.Parse(word, CultureInfo.InvariantCulture);
	}

	// pin NAME X Y Z YAW FOV [first] [travel] [keepfov] [level LEVEL]
	void AddPin(string[] words) {
		Vector3 position = new Vector3(Number(words[2]), Number(words[3]), Number(words[4]));
		float yaw = Number(words[5]), fieldOfView = Number(words[6]);
		// Flags after the FOV may come in any order. "level" takes the word after it, so "level"
		// as the last word is refused.
		List<string> flags = words.Skip(7).ToList();
		int level = flags.IndexOf("level");
		// Both checks run before any object is made, so a refused line, including one that repeats
		// a name, leaves no half-built pin.
		if (Pins.ContainsKey(words[1]) || level >= 0 && level + 1 >= flags.Count) {
			throw new FormatException();
		}
		GameObject pinObject = new GameObject(words[1]);
		pinObject.transform.parent = _graphObject.transform;
		pinObject.transform.position = position;
		pinObject.transform.eulerAngles = new Vector3(0, yaw, 0);
		pinObject.AddComponent<Camera>().fieldOfView = fieldOfView;
		PointAndClickPin pin = pinObject.AddComponent<PointAndClickPin>();
		pin.IsFirst = flags.Contains("first");
		// Flags only turn these off: travel clears UseCamOrientation and keepfov clears UseCamFOV,
		// and without flags both stay true.
		pin.UseCamOrientation = !flags.Contains("travel");
		pin.UseCamFOV = !flags.Contains("keepfov");
		if (level >= 0) {
			pinObject.AddComponent<SceneSwitcherPin>().Level = flags[level + 1];
		}
		Pins.Add(words[1], pin);
	}

	// Activates the scene: the main camera, the graph with its pins, the aerial and ground-plane cameras
	// and the GUI, then runs the first frame.
	void Start() {
		GameObject mainCamera = new GameObject("Main Camera");
		mainCamera.AddComponent<Camera>();
		Saturation = mainCamera.AddComponent<SaturationCorrection>();
		Saturation.shader = new Shader();
		GUITexture pinPrefab = new GameObject("Pin").AddComponent<GUITexture>();
		pinPrefab.texture = Blank("Pin");
		pinPrefab.pixelInset = new Rect(0, 0, 32, 32);
		Graph.Camera = mainCamera.camera;
		Graph.NavigationPinPrefab = pinPrefab;
		// Activation wakes the graph and every pin under it in one go, now that the camera and
		// prefab it uses are set.
		_graphObject.SetActive(true);

		Vector3 centre = Vector3.zero;
		foreach (PointAndClickPin pin in Pins.Values) {
			// The mean of the pin positions. Pins at (0, 0, 0) and (10, 0, 0) give (5, 0, 0),
			// which puts the aerial camera at (5, 60, -60) looking down at 45 degrees. With no
			// pins, the loop never runs and the centre stays at the origin.
			centre = centre + pin.transform.position * (1f / Pins.Count);
		}
		GameObject aerialCamera = new GameObject("Aerial Camera");
		aerialCamera.AddComponent<Camera>();
		aerialCamera.transform.position = centre + new Vector3(0, 60, -60);
		aerialCamera.transform.rotation = Quaternion.LookRotation(centre - aerialCamera.transform.position);
		GameObject groundPlaneCamera = new GameObject("Ground Plane Camera");
		groundPlaneCamera.AddComponent<Camera>();
		groundPlaneCamera.transform.position = centre + new Vector3(0, 50, 0);
		groundPlaneCamera.transform.eulerAngles = new Vector3(90, 0, 0);
		groundPlaneCamera.AddComponent<GroundPlaneManager>();

		GameObject gui = new GameObject("GUI");
		// The GUI stays inactive while its fields are filled, since BlueprintsViewer.Awake already
		// reads Blueprint. All three scripts wake when it is activated below.
		gui.SetActive(false);
		Navigation = gui.AddComponent<NavigationManager>();
		Navigation.NavigationModes = new[] { NavigationManager.ENavigationMode.PointAndClick, NavigationManager.ENavigationMode.PointAndClickAuto, NavigationManager.ENavigationMode.Aerial };
		Navigation.Graph = Graph;
		Navigation.AerialCamera = aerialCamera;
		Blueprints = gui.AddComponent<BlueprintsViewer>();
		Blueprints.Graph = Graph;
		Blueprints.Blueprint = Blank("Blueprint");
		Blueprints.Viewpoint = new GameObject("Blueprint Viewpoint").transform;
		// Sits 20 units above the first pin that Pins yields, or above the origin when there are
		// none.
		Blueprints.Viewpoint.position = (Pins.Count > 0 ? Pins.Values.First().transform.position : Vector3.zero) + new Vector3(0, 20, 0);
		Blueprints.Viewpoint.eulerAngles = new Vector3(90, 0, 0);
		Menu = gui.AddComponent<MobileGUI>();
		Menu.Background = Blank("Background");
		Menu.ModeBackground = Blank("Mode Background");
		// Each value is the menu's own ButtonTextures object, so these assignments change the
		// menu's buttons directly.
		foreach (KeyValuePair<string, MobileGUI.ButtonTextures> button in Buttons()) {
			button.Value.Normal = Blank(button.Key + " Normal");
			button.Value.Active = Blank(button.Key + " Active");
		}
		Menu.GroundPlaneCamera = groundPlaneCamera;
		gui.SetActive(true);
		_started = true;
		PlayerLoop.Step(FrameTime);
	}

	static Texture2D Blank(string name) {
		return new Texture2D(32, 32) { name = name };
	}

	/// <summary>
	/// Maps the printed button names to the menu's button objects. Show lists a button as on when
	/// its current texture is its Active one.
	/// </summary>
	Dictionary<string, MobileGUI.ButtonTextures> Buttons() {
		return new Dictionary<string, MobileGUI.ButtonTextures> {
			{ "Aerial", Menu.AerialButton }, { "Interest points", Menu.InterestPointsButton }, { "Ground plane", Menu.GroundPlaneButton },
			{ "Automatic", Menu.AutomaticButton }, { "Tactile", Menu.TactileButton }, { "Immersive", Menu.ImmersiveButton }
		};
	}

	public void Wait(float seconds) {
		// Seconds round to whole frames: 0.1 gives 3 frames, 0.5 gives 15, and zero or a negative
		// time gives none.
		for (int i = 0; i < Math.Round(seconds / FrameTime); i++) {
			PlayerLoop.Step(FrameTime);
		}
	}

	static void Press(float x, float y) {
		Input.mousePosition = new Vector3(x, y, 0);
		// This frame runs with the button held, so PlayerLoop marks it as the press; Release's
		// frame marks the release.
		PlayerLoop.MouseButton = true;
		PlayerLoop.Step(FrameTime);
	}

	static void Release() {
		PlayerLoop.MouseButton = false;
		PlayerLoop.Step(FrameTime);
	}

	void Show() {
		// Reads the gyro component from the graph's camera, so show expects a PointAndClickGyro
		// there.
		PointAndClickGyro gyro = Graph.Camera.GetComponent<PointAndClickGyro>();
		Transform view = Graph.Camera.transform;
		Console.WriteLine("time {0:0.##}: navigation {1}, camera {2}, control {3}, pin {4}", Time.time, Navigation.CurrentNavigationMode, Graph.CameraMode, gyro.enabled ? "Gyro" : "Touch", Graph.CurrentPin == null ? "-" : Graph.CurrentPin.name);
		Console.WriteLine("camera at {0}, angles {1}, fov {2:0.##}", view.position, view.eulerAngles, Graph.Camera.fieldOfView);
		// A pin counts as shown while its marker has any colour but clear. Its position is a
		// fraction of the screen, scaled here to pixels, so 0.5 on a 1024-wide screen prints 512.
		foreach (PointAndClickPin pin in Pins.Values.Where(p => p.PinTexture.color != Color.clear)) {
			Console.WriteLine("pin {0} shown at ({1:0}, {2:0})", pin.name, pin.PinTexture.transform.position.x * Screen.width, pin.PinTexture.transform.position.y * Screen.height);
		}
		Console.WriteLine("menu: " + string.Join(", ", Buttons().Where(b => b.Value.Texture.texture == b.Value.Active).Select(b => b.Key)));
		Console.WriteLine("blueprint " + (Blueprints.IsShowingBlueprint ? "open" : "closed"));
		// "-" means no image effect has run since the scene was loaded.
		Console.WriteLine("saturation " + (Graphics.LastBlitMaterial == null ? "-" : Graphics.LastBlitMaterial.GetFloat("_Saturation").ToString("0.##")));
	}
}
