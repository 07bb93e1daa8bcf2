// The engine's part: builds the scenes in code from the game's scripts, feeds input read from
// standard input, runs frames and prints what the game shows.
using System;
using System.Globalization;
using System.Linq;
using ScrambleKit;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// The car of the scene built last: Build replaces it on every load, and Status, AddTire, Wheel and
/// the tests read it, so a reference kept from before a reload points at a car that Engine.Clear
/// has marked destroyed.
/// </summary>
public static class Program
{
	public static GameObject car;

	public static void Main() {
		Begin();
		string line;
		// Stops at the end of input or once a frame has quit the game, so lines after the quitting
		// one are never read.
		while (!Application.hasQuit && (line = Console.ReadLine()) != null) {
			string shown = Run(line);
			if (shown != null) {
				Console.WriteLine(shown);
			}
		}
	}

	// Registers both levels, resets the host's input and screen, and loads Level1.
	public static void Begin() {
		// Invariant culture makes float.TryParse take a dot as the decimal point and the F2 fields
		// print one, whatever the machine's locale.
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		// Each level's builder names the other as the victory's next scene, so a win in Level1
		// loads Level2 and a win there loads Level1.
		SceneManager.builders["Level1"] = () => Build("Level2");
		SceneManager.builders["Level2"] = () => Build("Level1");
		// Begin runs again before every test, so the static input sets, screen size and quit flag
		// are reset here rather than kept from the previous run.
		Input.down.Clear();
		Input.held.Clear();
		Input.axes.Clear();
		(Screen.width, Screen.height) = (1280, 720);
		Application.hasQuit = false;
		SceneManager.LoadScene("Level1");
	}

	// Runs one input line and returns what it prints: null for none.
	public static string Run(string line) {
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		// Blank lines and lines starting with # print nothing and run no frames.
		if (words.Length == 0 || words[0].StartsWith("#")) {
			return null;
		}
		// A line such as "screen 1024 768" only resizes the screen; it runs no frame and prints
		// nothing.
		if (words.Length == 3 && words[0] == "screen" && int.TryParse(words[1], out int w) && int.TryParse(words[2], out int h)) {
			(Screen.width, Screen.height) = (w, h);
			return null;
		}
		// Any other line must be frames, mouse X, mouse Y, then key names: "30 0 60 Mouse1" runs
		// 30 frames with the axes at 0 and 60 and the right button held; a word that is no KeyCode
		// name rejects the whole line.
		if (words.Length < 3 || !int.TryParse(words[0], out int frames) || !float.TryParse(words[1], out float x)
				|| !float.TryParse(words[2], out float y) || words.Skip(3).Except(Enum.GetNames<KeyCode>()).Any()) {
			Console.Error.WriteLine("cannot read: " + line);
			return null;
		}
		// The axes are never cleared, so they keep their values into later lines until a line sets
		// them again.
		Input.axes["Mouse X"] = x;
		Input.axes["Mouse Y"] = y;
		foreach (KeyCode key in words.Skip(3).Select(Enum.Parse<KeyCode>)) {
			(key >= KeyCode.Mouse0 ? Input.held : Input.down).Add(key);
		}
		for (int i = 0; i < frames && !Application.hasQuit; i++) {
			Engine.Frame();
			Input.down.Clear();
		}
		// Held buttons last only for the line that names them.
		Input.held.Clear();
		return Application.hasQuit ? "quit" : Status();
	}

	public static string Status() {
		CarController ctrl = car.GetComponent<CarController>();
		TireCosmetics looks = car.GetComponent<TireCosmetics>();
		Camera view = Camera.main;
		CameraJuice juice = view.GetComponent<CameraJuice>();
		// With no Mission instance the status reads playing; failure is checked before victory.
		string mission = Mission.instance == null ? "playing" : Mission.isFailed() ? "failed" : Mission.isVictory() ? "victory" : "playing";
		Vector3 p = car.transform.position, indicator = car.GetComponent<CarInput>().inputIndicator.transform.position;
		Rect r = view.rect;
		// Values print with two decimals; the wheel's spin angle is taken % 360 so its growth
		// stays readable.
		return $"t={Time.time:F2} scene={SceneManager.GetActiveScene().name} mission={mission} car={p.x:F2},{p.z:F2}"
			+ $" speed={car.GetComponent<Rigidbody>().velocity.magnitude:F2} yaw={car.transform.localEulerAngles.y:F2}"
			+ $" steer={ctrl.steerInput:F2} throttle={ctrl.throttleInput:F2} brake={ctrl.brakeInput:F2}"
			+ $" pitch={ctrl.engineAudio.pitch:F2} chassis={ctrl.Chassis.localPosition.y:F2}"
			+ $" skid={ctrl.frontTire.currentSkidStrength:F2},{ctrl.backTire.currentSkidStrength:F2} skidVolume={looks.skidAudio.volume:F2}"
			+ $" skidMarks={Count("SkidMark(Clone)")} effects={Count("FX(Clone)")}"
			+ $" failCones={Object.FindObjectsOfType<FailCone>().Length} victoryCones={Object.FindObjectsOfType<VictoryCone>().Length}"
			+ $" cursor={Cursor.lockState},{(Cursor.visible ? "visible" : "hidden")} camera={r.x:F2},{r.y:F2},{r.width:F2},{r.height:F2}"
			+ $" rig={juice.slideRail.localPosition.x:F2},{juice.swivelPivot.localEulerAngles.y:F2},{juice.swingPivot.localEulerAngles.x:F2}"
			+ $" wheel={looks.frontLeft.parent.localEulerAngles.y:F2},{looks.frontLeft.localEulerAngles.x % 360:F2}"
			+ $" indicator={indicator.x:F2},{indicator.y:F2},{indicator.z:F2}";
	}

	// Counts the timed clones (skid marks and effects) whose name ends so.
	public static int Count(string nameEnd) =>
		Object.FindObjectsOfType<DestroyAfterTime>().Count(d => d.gameObject.name.EndsWith(nameEnd));

	// One layout for both levels: a car at the origin facing +z between two walls of fail cones,
	// and a victory cone past their end.
	static void Build(string nextScene) {
		// The Mission object comes first and takes the name of the scene its victory loads.
		new GameObject("Mission").AddComponent<Mission>().victoryNextScene = nextScene;

		car = new GameObject("Car") { tag = "Player" };
		car.AddComponent<Rigidbody>().mass = 1000;
		car.AddComponent<SphereCollider>().radius = 1;
		CarController ctrl = car.AddComponent<CarController>();
		ctrl.engineAudio = car.AddComponent<AudioSource>();
		ctrl.Chassis = Child("Chassis", car.transform, Vector3.zero);
		// Tires sit 1 unit ahead of and behind the car's centre on its axis; AddTire reads car, so
		// car must be set before this.
		ctrl.frontTire = AddTire("FrontTire", 1);
		ctrl.backTire = AddTire("BackTire", -1);
		// The indicator is a root object of its own, not a child of the car.
		car.AddComponent<CarInput>().inputIndicator = new GameObject("InputIndicator").AddComponent<InputIndicator>();
		TireCosmetics looks = car.AddComponent<TireCosmetics>();
		looks.skidAudio = car.AddComponent<AudioSource>();
		looks.frontPhysics = ctrl.frontTire;
		looks.backPhysics = ctrl.backTire;
		// Skid marks last 3 seconds; the two skid effects below last 0.3 seconds.
		looks.skidMarkPrefab = Prefab("SkidMark", 3);
		looks.frontLeft = Wheel(-0.8f, 1);
		looks.frontRight = Wheel(0.8f, 1);
		looks.backLeft = Wheel(-0.8f, -1);
		looks.backRight = Wheel(0.8f, -1);
		looks.bigSkidSFX = Effect("BigSkidFX", 0.3f);
		looks.smallSkidSFX = Effect("SmallSkidFX", 0.3f);
		car.AddComponent<ReloadSceneKey>();

		// The mount sits 3 up and 7 behind the car, pitched 15 degrees down.
		Transform mount = Child("CameraMount", car.transform, new Vector3(0, 3, -7));
		mount.localEulerAngles = new Vector3(15, 0, 0);
		GameObject view = new GameObject("Main Camera") { tag = "MainCamera" };
		CameraJuice juice = view.AddComponent<CameraJuice>();
		juice.car = ctrl;
		juice.slideRail = Child("SlideRail", mount, Vector3.zero);
		juice.swivelPivot = Child("SwivelPivot", juice.slideRail, Vector3.zero);
		juice.swingPivot = Child("SwingPivot", juice.swivelPivot, Vector3.zero);
		// The camera hangs under car, mount, SlideRail, SwivelPivot and SwingPivot in that order,
		// so the offsets CameraJuice gives each stage add to the mount's pose.
		view.transform.parent = juice.swingPivot;
		view.AddComponent<Camera>();
		view.AddComponent<CameraResolution>();

		// The cone is a prefab outside the scene: only the spawner's clones run FailCone and can
		// be hit.
		GameObject cone = new GameObject("FailCone", false);
		cone.AddComponent<SphereCollider>().radius = 0.25f;
		cone.AddComponent<FailCone>().failFX = Effect("FailFX", 1);
		Spawner spawner = new GameObject("Spawner").AddComponent<Spawner>();
		spawner.prefab = cone.transform;
		spawner.intervalDist = 2;
		// Both left chains share LeftMiddle at z 20, so the left wall is cut in two at its middle,
		// while the right wall is one chain from z 0 to 40.
		Transform middle = Child("LeftMiddle", spawner.transform, new Vector3(-4, 0, 20));
		spawner.spawnPointChains = new() {
			new SpawnPointChain { name = "LeftNear", points = new() { Child("LeftStart", spawner.transform, new Vector3(-4, 0, 0)), middle } },
			new SpawnPointChain { name = "LeftFar", points = new() { middle, Child("LeftEnd", spawner.transform, new Vector3(-4, 0, 40)) } },
			new SpawnPointChain { name = "Right", points = new() {
				Child("RightStart", spawner.transform, new Vector3(4, 0, 0)), Child("RightEnd", spawner.transform, new Vector3(4, 0, 40)) } },
		};

		GameObject victory = new GameObject("VictoryCone");
		// The victory cone stands 5 past the ends of the walls at z 40.
		victory.transform.position = new Vector3(0, 0, 45);
		victory.AddComponent<SphereCollider>().radius = 0.25f;
		victory.AddComponent<VictoryCone>().victoryFX = Effect("VictoryFX", 1);
	}

	static Transform Child(string name, Transform parent, Vector3 localPosition) {
		Transform t = new GameObject(name).transform;
		t.parent = parent;
		t.localPosition = localPosition;
		return t;
	}

	static Tire AddTire(string name, float z) {
		Tire tire = Child(name, car.transform, new Vector3(0, 0, z)).gameObject.AddComponent<Tire>();
		tire.car = car.transform;
		return tire;
	}

	// A visual wheel under a pivot of its own, which TireCosmetics steers.
	static Transform Wheel(float x, float z) {
		// Wheels sit 0.8 to each side and 0.35 up at the tires' z of ±1; the wheel stays at its
		// pivot's origin, so steering turns the pivot and spin turns the wheel.
		return Child("Wheel", Child("WheelPivot", car.transform, new Vector3(x, 0.35f, z)), Vector3.zero);
	}

	static Transform Prefab(string name, float lifetime) {
		GameObject prefab = new GameObject(name, false);
		prefab.AddComponent<DestroyAfterTime>().lifetime = lifetime;
		return prefab.transform;
	}

	/// <summary>
	/// The trigger is in the scene and its prefab of the same name is not, so each clone it spawns
	/// is named name + "(Clone)", which Count matches, and is removed after lifetime seconds.
	/// </summary>
	static FXTrigger Effect(string name, float lifetime) {
		FXTrigger fx = new GameObject(name).AddComponent<FXTrigger>();
		fx.effectPrefab = Prefab(name, lifetime);
		return fx;
	}
}
