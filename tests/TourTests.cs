using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// The engine's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TourTests {
	readonly StringWriter _output = new StringWriter();

	public TourTests() {
		Console.SetOut(_output);
	}

	// Runs the lines through the example's own command code, on a new tour unless one is given.
	static Tour Play(string lines, Tour tour = null) {
		tour = tour ?? new Tour();
		foreach (string line in lines.Split('\n')) {
			tour.Execute(line);
		}
		return tour;
	}

	static void AssertNear(Vector3 expected, Vector3 actual) {
		Assert.True(Math.Abs(expected.x - actual.x) < 1e-3 && Math.Abs(expected.y - actual.y) < 1e-3 && Math.Abs(expected.z - actual.z) < 1e-3, expected + " != " + actual);
	}

	[Fact]
	public void TapOnAShownPinGlidesThere() {
		Tour tour = Play("pin A 0 1 0 0 60\npin B 0 1 10 0 50\nlink A B\nstart");
		AssertNear(new Vector3(0, 1, 0), tour.Graph.Camera.transform.position);
		Play("wait 1\nclick 512 384\nwait 2.5", tour);
		AssertNear(new Vector3(0, 1, 10), tour.Graph.Camera.transform.position);
		Assert.Equal(tour.Pins["B"], tour.Graph.CurrentPin);
		Assert.Contains("pin changed: B", _output.ToString());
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
	public void GlideEndsOnTheDestinationsPose() {
		Tour tour = Play("pin A 0 1 0 0 60 first\npin B 0 1 10 30 50\nlink A B\nstart\nwait 1");
		// Steps that don't add up to 1: the last one overshoots.
		tour.Graph.CameraAnimationDuration = .45f;
		Play("click 512 384\nwait 1", tour);
		AssertNear(new Vector3(0, 1, 10), tour.Graph.Camera.transform.position);
		AssertNear(new Vector3(0, 30, 0), tour.Graph.Camera.transform.eulerAngles);
		Assert.Equal(50, tour.Graph.Camera.fieldOfView, 3);
	}

	[Fact]
	public void SwipeOfMoreThanHalfATurnBetweenFramesEnds() {
		Tour tour = Play("pin A 0 1 0 0 60 first\nstart");
		Assert.True(Task.Run(() => Play("drag 0 300 7000 300\nwait 3", tour)).Wait(10000));
		Assert.Equal(60, tour.Graph.Camera.transform.eulerAngles.y, 1);
	}
}
