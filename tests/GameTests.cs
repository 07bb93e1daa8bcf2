/*
 * Plays the scenes that Program builds, feeding Program.Run lines such as "30 0 60" (30 frames
 * with the mouse axes at 0 and 60), and checks the car's physics, its cosmetics, the camera rig,
 * the cones, the mission outcome and the timed clones. The constructor calls Program.Begin, which
 * resets input, screen size and the quit flag and reloads Level1, so each test starts on a fresh
 * scene, though Time.time keeps running. The helper properties read the car's parts from
 * Program.car on each use, and Call reaches private script methods by reflection to test them
 * without driving the car.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Object = UnityEngine.Object;

// The engine stand-in keeps static state, as Unity does.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test plays the scene that the example builds, through its input lines.
public class GameTests
{
	public GameTests() {
		Program.Begin();
	}

	/// <summary>
	/// Read anew each time, since a reload by R or by failure replaces Program.car.
	/// </summary>
	static CarController Ctrl => Program.car.GetComponent<CarController>();
	static Rigidbody Body => Program.car.GetComponent<Rigidbody>();
	static TireCosmetics Looks => Program.car.GetComponent<TireCosmetics>();
	static Transform View => Camera.main.transform;

	static void Run(params string[] lines) {
		Array.ForEach(lines, line => Program.Run(line));
	}

	/// <summary>
	/// Checks before each run and gives up after 300 runs of the line, failing the assert if the
	/// condition still does not hold.
	/// </summary>
	static void RunUntil(Func<bool> done, string line) {
		for (int i = 0; i < 300 && !done(); i++) {
			Run(line);
		}
		Assert.True(done());
	}

	/// <summary>
	/// Only non-public instance methods are found; any other name makes GetMethod return null and
	/// the call throw.
	/// </summary>
	static object Call(object target, string method, params object[] args) =>
		target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);

	[Fact]
	public void StartLocksTheCursorAndEscapeQuits() {
		Cursor.lockState = CursorLockMode.None;
		Cursor.visible = true;
		// The comment line is skipped, the first frame prints a status, the Escape frame prints
		// quit, and the loop then stops, so the last line is never read and only two lines come
		// out.
		Console.SetIn(new StringReader("# comment\n1 0 0\n1 0 0 Escape\n1 0 0\n"));
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		Program.Main();
		// Restores standard output so later tests do not write into the discarded StringWriter.
		Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
		string[] lines = output.ToString().Trim().Split('\n');
		Assert.Equal(2, lines.Length);
		Assert.Contains("scene=Level1 mission=playing", lines[0]);
		Assert.Contains("cursor=Locked,hidden", lines[0]);
		Assert.Equal("quit", lines[1]);
	}

	[Fact]
	public void GestureThrottlesAndSteersTheCar() {
		Run("1 0 -1000");
		Assert.Equal(0, Ctrl.throttleInput);
		Run("30 0 60");
		Assert.Equal(1, Ctrl.throttleInput);
		Assert.Equal(10, Ctrl.frontTire.currentThrottleAccel);
		Assert.Equal(10, Ctrl.backTire.currentThrottleAccel);
		Assert.True(Program.car.transform.position.z > 1 && Body.velocity.z > 5);
		// The test expects half steer to turn the front tire 22.5 degrees, that is 45 per unit of
		// steer.
		Run("1 126 0", "1 0 0");
		Assert.Equal(0.5f, Ctrl.steerInput, 3);
		Assert.Equal(22.5f, Ctrl.frontTire.transform.localEulerAngles.y, 3);
		Run("20 0 0");
		Assert.True(Program.car.transform.position.x > 0.5f && Program.car.transform.localEulerAngles.y > 10);
	}

	[Fact]
	public void ZRecentresTheGesture() {
		Run("20 5 20", "1 0 0 Z");
		Assert.Equal(0, Ctrl.steerInput);
		Assert.Equal(0, Ctrl.throttleInput);
	}

	[Fact]
	public void MouseButtonBrakesToAStopWithoutReversing() {
		// 40 frames of throttle, then 50 more with the right button held.
		Run("40 0 20", "50 0 20 Mouse1");
		Assert.Equal(0, Ctrl.throttleInput);
		Assert.True(Ctrl.brakeInput < -0.99f);
		float z = Program.car.transform.position.z;
		Run("50 0 20 Mouse0");
		Assert.True(Body.velocity.magnitude < 0.01f && Body.velocity.z >= 0);
		Assert.True(Program.car.transform.position.z >= z);
		Run("1 0 0");
		Assert.Equal(0, Ctrl.brakeInput);
	}

	[Fact]
	public void TyresGripSidewaysAndSkidPastTheirTractionLimit() {
		Run("1 0 0");
		Body.velocity = new Vector3(5, 0, 0);
		Run("50 0 0");
		Assert.True(Body.velocity.magnitude < 0.1f);
		Assert.Equal(0, Ctrl.frontTire.currentSkidStrength);
		Run("50 0 20", "10 252 20");
		Assert.InRange(Ctrl.frontTire.currentSkidStrength, 0.1f, 1);
	}

	[Fact]
	public void CosmeticsSteerSpinAndSkid() {
		Run("60 0 20", "12 252 20");
		Assert.Equal(2 * Ctrl.frontTire.transform.localEulerAngles.y, Looks.frontLeft.parent.localEulerAngles.y);
		float speed = Body.velocity.magnitude, spin = Looks.frontLeft.localEulerAngles.x;
		Run("1 0 0");
		// Each frame adds speed × 360 × deltaTime of spin: at 10 units a second that is 10 × 360 ×
		// 0.02 = 72 degrees.
		Assert.Equal(spin + speed * 360 * Time.deltaTime, Looks.frontLeft.localEulerAngles.x, 1);
		Assert.Equal(-Looks.frontLeft.localEulerAngles.x, Looks.frontRight.localEulerAngles.x);
		float skid = Math.Max(Ctrl.frontTire.currentSkidStrength, Ctrl.backTire.currentSkidStrength);
		// A skid above 0.2 on either tire selects the big effect.
		string effect = skid > 0.2f ? "BigSkidFX(Clone)" : "SmallSkidFX(Clone)";
		int effects = Program.Count(effect);
		Run("1 0 0");
		// Volume follows 0.3 + 0.7 × skid: a skid of 0.5 gives 0.65.
		Assert.Equal(0.3f + 0.7f * skid, Looks.skidAudio.volume, 3);
		Assert.Equal(effects + 1, Program.Count(effect));
		Assert.True(Program.Count("SkidMark(Clone)") > 0);
		Assert.All(Object.FindObjectsOfType<DestroyAfterTime>(), d => Assert.True(d.gameObject.name != "SkidMark(Clone)" || d.transform.position.y == 0));
	}

	[Fact]
	public void EnginePitchAndRumbleFollowThrottle() {
		Run("1 0 126", "5 0 0");
		Assert.Equal(1.5f, Ctrl.engineAudio.pitch, 3);
		// The chassis bobs by cos(3 × fixedTime) × 0.2.
		Assert.Equal(MathF.Cos(Time.fixedTime * 3) * 0.2f, Ctrl.Chassis.localPosition.y, 3);
	}

	[Fact]
	public void CameraRigEasesWithInputAndQMirrorsTheSwivel() {
		Run("1 252 252");
		CameraJuice juice = View.GetComponent<CameraJuice>();
		Assert.Equal(0.4f, juice.slideRail.localPosition.x, 3);
		Assert.Equal(4.8f, juice.swivelPivot.localEulerAngles.y, 3);
		Assert.Equal(-0.4f, juice.swingPivot.localEulerAngles.x, 3);
		// With the mouse centred and Q down, the swivel turns to the other side.
		Run("1 0 0 Q");
		Assert.Equal(-3.84f, juice.swivelPivot.localEulerAngles.y, 3);
	}

	/// <summary>
	/// 1024×768 is narrower than 16:9, so the view keeps the full width and 1024 × 9/16 = 576 rows,
	/// 576/768 = 0.75, centred at y 0.125; 2100×900 is wider, so 900 × 16/9 = 1600 columns,
	/// 1600/2100 ≈ 0.762, centred at x ≈ 0.119.
	/// </summary>
	[Theory]
	[InlineData(1024, 768, 0, 0.125f, 1, 0.75f)]
	[InlineData(2100, 900, 0.119f, 0, 0.762f, 1)]
	public void CameraIsFittedTo16By9(int width, int height, float x, float y, float w, float h) {
		Run("1 0 0", $"screen {width} {height}", "1 0 0");
		Rect rect = Camera.main.rect;
		Assert.Equal(new[] { x, y, w, h }, new[] { rect.x, rect.y, rect.width, rect.height }, (a, b) => Math.Abs(a - b) < 0.001f);
	}

	[Fact]
	public void InputMarkerSitsAheadOfTheCameraOffsetByTheGesture() {
		Run("1 0 0");
		Transform marker = Ctrl.GetComponent<CarInput>().inputIndicator.transform;
		// The marker sits 2 units ahead of the camera and faces back at it.
		Assert.True((marker.position - (View.position + 2 * View.forward)).magnitude < 0.001f);
		Assert.True((marker.forward + View.forward).magnitude < 0.001f);
		Run("1 126 0");
		Assert.True(Vector3.Dot(marker.position - View.position, View.rotation * Vector3.right) > 0.1f);
	}

	[Fact]
	public void FailConeFailsOnceAndTheSceneRestarts() {
		Run("1 0 0");
		// A hit by anything but the car leaves the mission running.
		Call(Object.FindObjectsOfType<FailCone>()[0], "OnCollisionEnter", new Collision { gameObject = new GameObject("Ball") });
		Assert.False(Mission.isFailed());
		RunUntil(Mission.isFailed, "1 252 20");
		Assert.Equal(1, Program.Count("FailFX(Clone)"));
		FailCone other = Object.FindObjectsOfType<FailCone>()[0];
		// A second hit on another cone after failing adds no FailFX.
		Call(other, "OnCollisionEnter", new Collision { gameObject = Program.car });
		Assert.Equal(1, Program.Count("FailFX(Clone)"));
		// 45 frames are 0.9 seconds, after which the same level has been rebuilt with the car at
		// the origin.
		Run("45 0 0");
		Assert.Equal("Level1", SceneManager.GetActiveScene().name);
		Assert.Equal(Vector3.zero, Program.car.transform.position);
		Run("1 0 0");
		Assert.False(Mission.isFailed());
	}

	[Fact]
	public void VictoryConeWinsBrakesClearsFailConesAndLoadsTheNextLevel() {
		Run("1 0 0");
		FailCone cone = Object.FindObjectsOfType<FailCone>()[0];
		// Driving straight ahead reaches the victory cone at z 45.
		RunUntil(Mission.isVictory, "1 0 20");
		Assert.Equal(1, Program.Count("VictoryFX(Clone)"));
		Call(cone, "OnCollisionEnter", new Collision { gameObject = Program.car });
		Assert.False(Mission.isFailed());
		Assert.Equal(0, Program.Count("FailFX(Clone)"));
		Run("1 0 20");
		Assert.True(Ctrl.brakeInput < 0 && Ctrl.throttleInput == 0);
		Assert.Empty(Object.FindObjectsOfType<FailCone>());
		// 55 frames are 1.1 seconds, after which the next level, Level2, is active.
		Run("55 0 0");
		Assert.Equal("Level2", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void RKeyReloadsAtOnce() {
		GameObject before = Program.car;
		Run("20 0 20", "1 0 0 R");
		Assert.NotSame(before, Program.car);
		Assert.Equal(Vector3.zero, Program.car.transform.position);
		Assert.Equal("Level1", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void SpawnerLinesTheWallsAndRemovesItself() {
		Run("1 0 0");
		FailCone[] cones = Object.FindObjectsOfType<FailCone>();
		// Both walls run 40 units with cones every 2, giving 42, with one at the shared middle
		// point.
		Assert.Equal(42, cones.Length);
		Assert.Contains(cones, c => c.transform.position == new Vector3(-4, 0, 20));
		Run("55 0 0");
		Assert.Empty(Object.FindObjectsOfType<Spawner>());
		Assert.Equal(42, Object.FindObjectsOfType<FailCone>().Length);
	}

	[Fact]
	public void SkidMarksAndEffectsAreRemovedAfterTheirLifetime() {
		Run("1 0 0");
		GameObject car = Program.car;
		// Turned 90 degrees while moving along z, the car slides fully sideways and so skids.
		car.transform.localEulerAngles = new Vector3(0, 90, 0);
		Body.velocity = new Vector3(0, 0, 12);
		Run("5 0 0");
		Assert.True(Program.Count("SkidMark(Clone)") > 0 && Program.Count("SkidFX(Clone)") > 0);
		// 200 frames are 4 seconds, past the 3-second skid marks and 0.3-second effects; "(Clone)"
		// matches every timed clone.
		Run("200 0 0");
		Assert.Same(car, Program.car);
		Assert.Equal(0, Program.Count("(Clone)"));
	}

	[Fact]
	public void TractionLimitCompressesTheExcessInBands() {
		Run("1 0 0");
		Tire tire = Ctrl.frontTire;
		// 19 comes back unchanged with no skid; 24 comes back as 21.6 with skid 0.2; 100 as 25.32
		// with skid 1.
		Assert.Equal(new Vector3(19, 0, 0), Call(tire, "ModifyForTractionLimits", new Vector3(19, 0, 0)));
		Assert.Equal(0, tire.currentSkidStrength);
		Vector3 kept = (Vector3)Call(tire, "ModifyForTractionLimits", new Vector3(0, 0, 24));
		Assert.Equal(21.6f, kept.z, 3);
		Assert.Equal(0.2f, tire.currentSkidStrength, 3);
		kept = (Vector3)Call(tire, "ModifyForTractionLimits", new Vector3(0, 0, 100));
		Assert.Equal(20 + 1 + 1.8f + 0.9f + 0.42f + 1.2f, kept.z, 3);
		Assert.Equal(1, tire.currentSkidStrength);
	}

	[Fact]
	public void BrakingIsCappedAtFiveTimesTheSpeed() {
		Run("1 0 0");
		Tire tire = Ctrl.backTire;
		// With brake 20 and speed 1 the braking is capped at 5 × 1 = 5; at speed 10 the cap of 50
		// exceeds 20, so the full 20 applies.
		tire.currentBrake = 20;
		Body.velocity = new Vector3(0, 0, 1);
		Assert.Equal(new Vector3(0, 0, -5), Call(tire, "GetBrakingAccel"));
		Body.velocity = new Vector3(0, 0, 10);
		Assert.Equal(new Vector3(0, 0, -20), Call(tire, "GetBrakingAccel"));
		Assert.Equal(Vector3.zero, Call(tire, "GetRollingResistanceAccel"));
	}

	[Fact]
	public void SpawnerSkipsUsedAndNearPointsAndCapsAZeroInterval() {
		GameObject marker = new GameObject("Marker", false);
		marker.AddComponent<DestroyAfterTime>().lifetime = 100;
		Spawner spawner = new GameObject("Spawner").AddComponent<Spawner>();
		spawner.prefab = marker.transform;
		// The third chain repeats the first and the second starts 0.3 past the first's end; the
		// test expects 6 markers from these.
		spawner.spawnPointChains = new() {
			Chain(new Vector3(0, 0, 0), new Vector3(0, 0, 3)),
			Chain(new Vector3(0, 0, 3.3f), new Vector3(0, 0, 5.3f)),
			Chain(new Vector3(0, 0, 0), new Vector3(0, 0, 3)),
		};
		Run("1 0 0");
		Assert.Equal(6, Program.Count("Marker(Clone)"));
		spawner = new GameObject("Spawner").AddComponent<Spawner>();
		spawner.prefab = marker.transform;
		// With intervalDist 0 the five-unit chain is expected to add just one marker, for 7 in
		// all.
		spawner.intervalDist = 0;
		spawner.spawnPointChains = new() { Chain(new Vector3(9, 0, 0), new Vector3(9, 0, 5)) };
		Run("1 0 0");
		Assert.Equal(7, Program.Count("Marker(Clone)"));
	}

	/// <summary>
	/// Each point is a scene object placed in world space.
	/// </summary>
	static SpawnPointChain Chain(params Vector3[] points) {
		SpawnPointChain chain = new SpawnPointChain { points = new() };
		foreach (Vector3 p in points) {
			chain.points.Add(new GameObject("Point").transform);
			chain.points[^1].position = p;
		}
		return chain;
	}

	[Theory]
	[InlineData(true, "Level1")]
	[InlineData(false, "Level2")]
	public void FailAndVictoryExcludeEachOther(bool failFirst, string nextScene) {
		Run("1 0 0");
		// Whichever of Fail and Victory is called first holds, and 60 frames (1.2 seconds) later
		// the scene is the same level after a failure or the next after a victory.
		Action first = failFirst ? Mission.Fail : Mission.Victory, second = failFirst ? Mission.Victory : Mission.Fail;
		first();
		second();
		Assert.Equal(failFirst, Mission.isFailed());
		Assert.Equal(!failFirst, Mission.isVictory());
		Run("60 0 0");
		Assert.Equal(nextScene, SceneManager.GetActiveScene().name);
	}
}
