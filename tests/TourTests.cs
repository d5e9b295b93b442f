/*
 * Each test drives a Tour through text commands, one per line, and checks the camera, pins, menu
 * and printed output that result. Play feeds the lines to Execute in order and can continue an
 * existing tour. Show and Printed both read the console output captured in _output. Show clears
 * that buffer first, so a later Printed call only counts lines printed after the last Show. Pin
 * lines read as name, x y z position, yaw, field of view, then options, as the asserted poses
 * below show.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Assets.Navigation.Scripts;
using Assets.Scripts.BlueprintsViewer;
using UnityEngine;
using Xunit;

// The engine's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays lines through the example's own scene and command code, as the program does.
public class TourTests {
	/// <summary>
	/// Pin A stands at (0, 1, 0) and is marked first, and B stands 10 ahead of it on z. Only A
	/// links to B, so a tour started here can move only from A to B.
	/// </summary>
	const string TwoPins = "pin A 0 1 0 0 60 first\npin B 0 1 10 0 60\nlink A B\nstart\n";

	/// <summary>
	/// xUnit builds a new class instance per test, so each test starts with an empty capture
	/// buffer.
	/// </summary>
	readonly StringWriter _output = new StringWriter();

	public TourTests() {
		Console.SetOut(_output);
	}

	/// <summary>
	/// Passing a tour continues it, so a test can assert, play more lines, and assert again on the
	/// same state.
	/// </summary>
	static Tour Play(string lines, Tour tour = null) {
		tour = tour ?? new Tour();
		foreach (string line in lines.Split('\n')) {
			tour.Execute(line);
		}
		return tour;
	}

	string Show(Tour tour) {
		// Clearing first makes the returned string hold only what "show" printed.
		_output.GetStringBuilder().Clear();
		tour.Execute("show");
		return _output.ToString();
	}

	int Printed(string line) {
		// Counts whole lines that match exactly, so "pin changed: B" printed twice gives 2.
		return _output.ToString().Split('\n').Count(l => l == line);
	}

	static void AssertNear(Vector3 expected, Vector3 actual) {
		// Each axis may differ by less than 0.001, and a failure message lists both vectors.
		Assert.True(Math.Abs(expected.x - actual.x) < 1e-3 && Math.Abs(expected.y - actual.y) < 1e-3 && Math.Abs(expected.z - actual.z) < 1e-3, expected + " != " + actual);
	}

	static Transform View(Tour tour) {
		return tour.Graph.Camera.transform;
	}

	[Fact]
	public void StartStandsOnTheFirstPinAndFadesInItsLinks() {
		// B is marked first although A is declared first. C lies straight ahead of B on yaw 0, so
		// it is expected at the screen centre, (512, 384).
		Tour tour = Play("pin A 0 1 0 0 60\npin B 0 1 5 0 60 first\npin C 0 1 15 0 60\nlink B C\nstart\nwait 1");
		AssertNear(new Vector3(0, 1, 5), View(tour).position);
		string shown = Show(tour);
		Assert.Contains("navigation PointAndClick, camera Free, control Touch, pin B\n", shown);
		Assert.Contains("pin C shown at (512, 384)\n", shown);
	}

	[Fact]
	public void StartWithoutAFirstPinTakesTheFirstChildAndWithoutPinsWarns() {
		// With no pin marked first, the first declared pin, A, becomes current.
		Assert.Equal("A", Play("pin A 0 1 3 0 60\npin B 0 1 10 0 60\nstart").Graph.CurrentPin.name);
		// With no pins at all, start prints a warning, leaves no current pin and leaves the camera
		// at the origin.
		Tour tour = Play("start");
		Assert.Contains("warning: Null destination", _output.ToString());
		Assert.Null(tour.Graph.CurrentPin);
		AssertNear(Vector3.zero, View(tour).position);
	}

	[Fact]
	public void PinTextureAndMenusScaleByDpiAndMoreOnAnIpad() {
		// At 326 dpi on an iPad4,1, a 32-wide pin and a 130-wide aerial button both scale by 1.96.
		// At 480 dpi with no device name, a pin is 64 wide, which is twice 32.
		Tour tour = Play("screen 1024 768 326 iPad4,1\npin A 0 1 0 0 60\nstart");
		Assert.Equal(32 * 1.96f, tour.Pins["A"].PinTexture.pixelInset.width, 3);
		Assert.Equal(130 * 1.96f, tour.Menu.AerialButton.Texture.pixelInset.width, 3);
		Assert.Equal(64, Play("screen 1024 768 480\npin A 0 1 0 0 60\nstart").Pins["A"].PinTexture.pixelInset.width, 3);
	}

	[Fact]
	public void TapOnAShownPinGlidesOntoItsPose() {
		// The one-second wait lets B fade in before the click at its projected screen position.
		Tour tour = Play("pin A 0 1 0 0 60 first\npin B 0 1 10 30 50\nlink A B\nstart\nwait 1");
		AssertNear(new Vector3(0, 1, 0), View(tour).position);
		// Steps that don't add up to 1: the last one overshoots.
		tour.Graph.CameraAnimationDuration = .45f;
		Play("click 512 384\nwait 1", tour);
		AssertNear(new Vector3(0, 1, 10), View(tour).position);
		AssertNear(new Vector3(0, 30, 0), View(tour).eulerAngles);
		Assert.Equal(50, tour.Graph.Camera.fieldOfView, 3);
		Assert.Equal(tour.Pins["B"], tour.Graph.CurrentPin);
		// The pin change must be reported exactly once, even though the glide takes several steps.
		Assert.Equal(1, Printed("pin changed: B"));
	}

	[Fact]
	public void GlideToAPinWithoutItsOwnOrientationFacesTheTravelAndKeepsTheFov() {
		// B has no orientation of its own, so the view faces the travel direction. That yaw is
		// atan(2 / 10) = 11.31 degrees. keepfov keeps A's 60 rather than B's 30.
		Tour tour = Play("pin A 0 1 0 0 60 first\npin B 2 1 10 0 30 travel keepfov\nlink A B\nstart\nwait 1\nclick 645 384\nwait 2.5");
		Assert.Equal(tour.Pins["B"], tour.Graph.CurrentPin);
		Assert.Equal(11.31, View(tour).eulerAngles.y, 2);
		Assert.Equal(60, tour.Graph.Camera.fieldOfView);
	}

	[Fact]
	public void OnlyLinkedPinsInFrontFadeInAfterHalfASecondAndFadeOutOnDrag() {
		// C is in front but not linked, and D is linked but behind at z = -10. After 0.4 s B is
		// still clear. By 1.0 s B has the prefab colour, while C and D stay clear.
		Tour tour = Play("pin A 0 1 0 0 60 first\npin B 0 1 10 0 60\npin C 2 1 10 0 60\npin D 0 1 -10 0 60\nlink A B\nlink A D\nstart\nwait 0.4");
		Assert.Equal(Color.clear, tour.Pins["B"].PinTexture.color);
		Play("wait 0.6", tour);
		Assert.Equal(tour.Graph.NavigationPinPrefab.color, tour.Pins["B"].PinTexture.color);
		Assert.Equal(Color.clear, tour.Pins["C"].PinTexture.color);
		Assert.Equal(Color.clear, tour.Pins["D"].PinTexture.color);
		Play("drag 500 300 499 300", tour);
		Assert.Equal(Color.clear, tour.Pins["B"].PinTexture.color);
	}

	[Fact]
	public void PinFarBesideTheScreenIsNotShown() {
		Tour tour = Play("pin A 0 1 0 60 60 first\npin B 0 1 10 0 60\nlink A B\nstart\ndrag 300 300 500 300\nwait 2");
		Assert.NotEqual(Color.clear, tour.Pins["B"].PinTexture.color);
		// Locked snaps the view back to A's own yaw, which leaves B 60 degrees aside.
		Play("mode Locked\nwait 0.1", tour);
		Assert.Equal(Color.clear, tour.Pins["B"].PinTexture.color);
	}

	[Fact]
	public void DragTurnsTheViewButNotFromTheMenuNorWhenLocked() {
		// A 200-pixel drag to the left ends at yaw 60. A 700-pixel drag downward ends at pitch 90.
		Tour tour = Play("pin A 0 1 0 0 60 first\nstart\ndrag 500 300 300 300\ndrag 500 300 500 1000\nwait 2");
		AssertNear(new Vector3(90, 60, 0), View(tour).eulerAngles);
		// This drag starts over the menu at (100, 700), so the yaw stays at 60.
		Play("drag 100 700 400 700\nwait 1", tour);
		Assert.Equal(60, View(tour).eulerAngles.y, 2);
		// Locked restores A's own orientation and ignores the drag.
		Play("mode Locked\ndrag 500 300 300 300\nwait 1", tour);
		AssertNear(Vector3.zero, View(tour).eulerAngles);
	}

	[Fact]
	public void SwipeOfMoreThanHalfATurnBetweenFramesEnds() {
		Tour tour = Play("pin A 0 1 0 0 60 first\nstart");
		// Running on a task with a 10-second limit turns a hang on this 7000-pixel swipe into a
		// test failure rather than a stuck run.
		Assert.True(Task.Run(() => Play("drag 0 300 7000 300\nwait 3", tour)).Wait(10000));
		Assert.Equal(60, View(tour).eulerAngles.y, 1);
	}

	[Fact]
	public void ImmersiveHandsTheViewToTheGyroAndTactileGivesItBack() {
		// The click at (109, 263) selects Immersive, after the drag has turned the view to yaw 60.
		Tour tour = Play("pin A 0 1 0 0 60 first\nstart\ndrag 500 300 300 300\nwait 2\nclick 109 263\ngyro 0 30 0\nwait 0.1");
		Quaternion tilted = View(tour).rotation;
		Play("gyro 0 40 0\nwait 0.1", tour);
		// Moving the gyro from 30 to 40 degrees turns the view by the same 10 degrees.
		Assert.Equal(10, Quaternion.Angle(tilted, View(tour).rotation), 2);
		Assert.Contains("control Gyro", Show(tour));
		// Tactile brings back the orientation the drag set, (0, 60, 0).
		Play("click 109 313\nwait 0.1", tour);
		AssertNear(new Vector3(0, 60, 0), View(tour).eulerAngles);
		Assert.Contains("control Touch", Show(tour));
		// With no graph listening for moves, the gyro still turns the view.
		new Tour();
		PointAndClickGyro gyro = new GameObject("Lone").AddComponent<Camera>().gameObject.AddComponent<PointAndClickGyro>();
		gyro.enabled = true;
		Input.gyro.attitude = Quaternion.Euler(0, 30, 0);
		PlayerLoop.Step(Tour.FrameTime);
		// The quaternion (0, 0, 1, 0) is a half turn about z, so the camera should match the gyro
		// attitude with that turn applied.
		Assert.Equal(0, Quaternion.Angle(Input.gyro.attitude * new Quaternion(0, 0, 1, 0), gyro.transform.localRotation), 0);
	}

	[Fact]
	public void AutomaticGlidesToALinkedPin() {
		// The click at (109, 480) selects Automatic, which moves from A to its only link, B.
		Tour tour = Play(TwoPins + "click 109 480\nwait 4.5");
		Assert.Equal(tour.Pins["B"], tour.Graph.CurrentPin);
		Assert.Contains("navigation PointAndClickAuto, camera Auto", Show(tour));
	}

	[Fact]
	public void TourSkipsThePreviousAndSceneSwitchingPinsAndGoesBackAtADeadEnd() {
		Play("pin A 0 1 0 0 60 first\npin B 0 1 10 0 60\npin C 10 1 10 0 60\npin S 0 1 20 0 60 level Next\nlink A B\nlink B A\nlink B S\nlink B C\nlink C B\nstart\nclick 109 480\nwait 15");
		// From B, the tour skips A because it was the previous pin and S because it switches
		// level. It goes to C, and since C's only link leads back, it returns to B.
		Assert.Contains("> wait 15\npin changed: B\npin changed: C\npin changed: B\n", _output.ToString());
	}

	[Fact]
	public void IdleStartsTheTourOnlyAfterTheDelaySinceTheLastMove() {
		// Each drag restarts the 2-second idle delay. One second after the second drag the mode is
		// unchanged. At 2.5 s it has switched.
		Tour tour = Play("pin A 0 1 0 0 60 first\nstart\nidle 2\ndrag 500 300 400 300\nwait 1.5\ndrag 500 300 400 300\nwait 1");
		Assert.Contains("navigation PointAndClick,", Show(tour));
		Play("wait 1.5", tour);
		Assert.Contains("navigation PointAndClickAuto,", Show(tour));
	}

	[Fact]
	public void IdleSwitchesOnlyFromPointAndClickWithAutoEnabledAndNoBlueprint() {
		// The mode stays unchanged when a blueprint is open, when Aerial is chosen at (109, 618),
		// and when the mode list lacks PointAndClickAuto.
		const string moved = "pin A 0 1 0 0 60 first\nstart\nidle 1\ndrag 500 300 400 300\n";
		Assert.Contains("navigation PointAndClick,", Show(Play(moved + "blueprint\nwait 2")));
		Assert.Contains("navigation Aerial,", Show(Play(moved + "click 109 618\nwait 2")));
		Tour tour = Play("pin A 0 1 0 0 60 first\nstart");
		tour.Navigation.NavigationModes = new[] { NavigationManager.ENavigationMode.PointAndClick };
		Assert.Contains("navigation PointAndClick,", Show(Play("idle 1\ndrag 500 300 400 300\nwait 2", tour)));
	}

	[Fact]
	public void PressDuringTheTourReturnsToPointAndClick() {
		// A press away from the menu during the automatic tour hands control back.
		Tour tour = Play(TwoPins + "click 109 480\nwait 0.5\nclick 600 200\nwait 0.1");
		Assert.Contains("navigation PointAndClick, camera Free", Show(tour));
	}

	[Fact]
	public void AerialShowsTheAerialCameraHidesPinsAndLocksTheDrag() {
		Tour tour = Play(TwoPins + "wait 1\nclick 109 618\ndrag 500 300 300 300\nwait 1");
		Assert.True(tour.Navigation.AerialCamera.activeInHierarchy);
		Assert.False(tour.Graph.Camera.enabled);
		Assert.Equal(Color.clear, tour.Pins["B"].PinTexture.color);
		AssertNear(Vector3.zero, View(tour).eulerAngles);
	}

	[Fact]
	public void GroundPlaneTapOnAPinEntersPointAndClickThere() {
		// The click at (109, 518) opens the ground-plane view.
		Tour tour = Play("pin A 0 1 0 0 60 first\npin B 0 1 10 0 60\nstart\nclick 109 518\nwait 0.2");
		Assert.True(tour.Menu.GroundPlaneCamera.activeInHierarchy);
		Assert.Contains("navigation None, camera Locked", Show(tour));
		// The ground-plane camera looks down on the pins' centre: B is 5 above it on the screen.
		Play("click 512 450\nwait 0.1", tour);
		Assert.False(tour.Menu.GroundPlaneCamera.activeInHierarchy);
		Assert.Contains("navigation PointAndClick, camera Free, control Touch, pin B\n", Show(tour));
	}

	[Fact]
	public void MenuLightsTheButtonsOfTheCurrentModes() {
		Tour tour = Play("pin A 0 1 0 0 60 first\nstart");
		Assert.Contains("menu: Interest points, Tactile\n", Show(tour));
		Assert.Contains("menu: Tactile\n", Show(Play("blueprint\nwait 0.1", tour)));
		Assert.Contains("menu: Ground plane, Immersive\n", Show(Play("click 109 518\nclick 109 263\nwait 0.1", tour)));
		Assert.Contains("menu: Automatic, Tactile\n", Show(Play("click 109 480\nwait 0.1", tour)));
	}

	[Fact]
	public void BlueprintClosesByInterestPointsAerialAndAutomatic() {
		// Opening a blueprint while Aerial is on closes it at once.
		Tour tour = Play("pin A 0 1 0 0 60 first\nstart\nclick 109 618\nblueprint\nwait 0.1");
		Assert.Contains("blueprint closed", Show(tour));
		int closed = 0;
		Action onClosed = () => closed++;
		BlueprintsViewer.EventBlueprintClosed += onClosed;
		// After Interest points at (109, 568), the mode returns to PointAndClick while the
		// blueprint stays open. It closes during the next two seconds, raising
		// EventBlueprintClosed exactly once.
		Play("click 109 568\nblueprint\nwait 2\nclick 109 568\nwait 0.1", tour);
		Assert.Contains("navigation PointAndClick,", Show(tour));
		Assert.Contains("blueprint open", Show(tour));
		Play("wait 2", tour);
		BlueprintsViewer.EventBlueprintClosed -= onClosed;
		Assert.Equal(1, closed);
		Assert.Contains("blueprint closed", Show(tour));
		AssertNear(new Vector3(0, 1, 0), View(tour).position);
		Assert.Contains("navigation Aerial,", Show(Play("blueprint\nwait 2\nclick 109 618", tour)));
		Assert.Contains("blueprint closed", Show(tour));
		// Automatic is still PointAndClick after 0.5 s and has switched by 2 s, with the blueprint
		// closed.
		Play("click 109 568\nblueprint\nwait 2\nclick 109 480\nwait 0.5", tour);
		Assert.Contains("navigation PointAndClick,", Show(tour));
		Play("wait 1.5", tour);
		Assert.Contains("navigation PointAndClickAuto,", Show(tour));
		Assert.Contains("blueprint closed", Show(tour));
	}

	[Fact]
	public void LinksAreAddedOnceAndRemovedOneOrAll() {
		// The duplicate "link A B" is ignored, and "unlink A C" removes only that link, leaving A
		// with just B.
		Tour tour = Play("pin A 0 1 0 0 60\npin B 0 1 5 0 60\npin C 0 1 9 0 60\nlink A B\nlink A B\nlink A C\nlink B A\nlink C A\nunlink A C\nstart");
		Assert.Equal(new[] { tour.Pins["B"] }, tour.Pins["A"].LinkedPins);
		// unlinkall clears every pin's links, including B's and C's links back to A.
		Play("unlinkall A", tour);
		Assert.True(tour.Pins.Values.All(p => p.LinkedPins.Count == 0));
	}

	[Fact]
	public void ChangeCameraModeJumpsToItsDestinationOnce() {
		// Locked B jumps to B and reports it. Free B and Auto keep B without reporting the change
		// again.
		Tour tour = Play("pin A 0 1 0 0 60 first\npin B 0 1 10 90 60\nstart\nmode Locked B\nmode Free B\nmode Auto");
		AssertNear(new Vector3(0, 1, 10), View(tour).position);
		Assert.Equal(1, Printed("pin changed: B"));
		Assert.Contains("camera Auto, control Touch, pin B", Show(tour));
	}

	[Fact]
	public void TapOnASceneSwitchingPinLoadsItsLevel() {
		// S sits at the screen centre, and tapping it loads the Cellar level while A stays
		// current.
		Tour tour = Play("pin A 0 1 0 0 60 first\npin S 0 1 10 0 60 level Cellar\nlink A S\nstart\nwait 1\nclick 512 384\nwait 2.5");
		Assert.Equal("Cellar", Application.loadedLevelName);
		Assert.Equal(tour.Pins["A"], tour.Graph.CurrentPin);
	}

	[Fact]
	public void FramesGoThroughTheSharedSaturationOrTheEffectsOwn() {
		Tour tour = Play("pin A 0 1 0 0 60 first\nstart\nsaturation 0.4\nwait 0.1");
		Assert.Contains("saturation 0.4\n", Show(tour));
		Assert.Contains("saturation 0.7\n", Show(Play("saturation own 0.7\nwait 0.1", tour)));
	}
}
