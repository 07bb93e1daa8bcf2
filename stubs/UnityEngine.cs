// Plain stand-in for the Unity engine, which no registry here serves: just the members that the
// game's scripts and the example call, so that the scripts run in a console program. Nothing is
// rendered or played; the physics moves bodies on the ground plane (position and yaw).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine
{
	public record struct Vector2(float x, float y)
	{
		public static Vector2 zero => default;
		public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
		public static Vector2 operator *(float f, Vector2 a) => new(f * a.x, f * a.y);
	}

	public record struct Vector3(float x, float y, float z)
	{
		public static Vector3 zero => default;
		public static Vector3 up => new(0, 1, 0);
		public static Vector3 right => new(1, 0, 0);
		public float magnitude => MathF.Sqrt(Dot(this, this));
		public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : zero;
		public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => a + -b;
		public static Vector3 operator *(Vector3 a, float f) => new(a.x * f, a.y * f, a.z * f);
		public static Vector3 operator *(float f, Vector3 a) => a * f;
		public override string ToString() => $"({x}, {y}, {z})";
	}

	// Euler angles are in degrees, applied about z, then x, then y.
	public struct Quaternion
	{
		const float Deg = 180 / MathF.PI;
		N.Quaternion q;

		Quaternion(N.Quaternion q) { this.q = q; }
		public static Quaternion identity => new(N.Quaternion.Identity);
		public static Quaternion Euler(float x, float y, float z) => new(N.Quaternion.CreateFromYawPitchRoll(y / Deg, x / Deg, z / Deg));
		// A zero direction gives the identity.
		public static Quaternion LookRotation(Vector3 f) =>
			Euler(-MathF.Atan2(f.y, MathF.Sqrt(f.x * f.x + f.z * f.z)) * Deg, MathF.Atan2(f.x, f.z) * Deg, 0);
		public static Quaternion Inverse(Quaternion r) => new(N.Quaternion.Inverse(r.q));
		public static Quaternion operator *(Quaternion a, Quaternion b) => new(a.q * b.q);
		public static Vector3 operator *(Quaternion r, Vector3 v) {
			N.Vector3 n = N.Vector3.Transform(new N.Vector3(v.x, v.y, v.z), r.q);
			return new Vector3(n.X, n.Y, n.Z);
		}
		public Vector3 eulerAngles {
			get {
				Vector3 f = this * new Vector3(0, 0, 1), r = this * Vector3.right, u = this * Vector3.up;
				// Yaw and roll come out between -180 and 180 and pitch between -90 and 90, unlike
				// Unity, which returns every angle in 0 to 360.
				return new Vector3(MathF.Asin(Math.Clamp(-f.y, -1, 1)) * Deg, MathF.Atan2(f.x, f.z) * Deg, MathF.Atan2(r.y, u.y) * Deg);
			}
		}
	}

	public static class Mathf
	{
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
		public static float Clamp01(float v) => Clamp(v, 0, 1);
		public static float Min(float a, float b) => Math.Min(a, b);
		public static float Max(float a, float b) => Math.Max(a, b);
		public static float Cos(float f) => MathF.Cos(f);
	}

	public record struct Rect(float x, float y, float width, float height);

	public record struct Color(float r, float g, float b)
	{
		public static Color black => new(0, 0, 0);
		public static Color red => new(1, 0, 0);
		public static Color green => new(0, 1, 0);
		public static Color yellow => new(1, 1, 0);
		public static Color cyan => new(0, 1, 1);
		public static Color magenta => new(1, 0, 1);
	}

	public class Object
	{
		// Clones the prefab's object, with its components and children, into the scene.
		public static Transform Instantiate(Transform original, Vector3 position, Quaternion rotation) {
			Transform clone = Clone(original, null);
			clone.gameObject.name += "(Clone)";
			clone.position = position;
			clone.rotation = rotation;
			return clone;
		}

		static Transform Clone(Transform original, Transform parent) {
			GameObject o = original.gameObject, c = new GameObject(o.name) { tag = o.tag };
			// Components are copied field by field, so a reference to an object inside the prefab
			// still points at the prefab's object, where Unity points it at the clone's.
			c.components.AddRange(o.components.Select(k => k.CloneTo(c)));
			c.transform.parent = parent;
			c.transform.localPosition = original.localPosition;
			c.transform.localEulerAngles = original.localEulerAngles;
			foreach (Transform child in original.children.ToList()) {
				Clone(child, c.transform);
			}
			return c.transform;
		}

		public static void Destroy(GameObject obj, float t = 0) {
			Engine.destroys.Add((obj, Time.time + t));
		}

		public static T[] FindObjectsOfType<T>() =>
			Engine.objects.Where(o => o.alive).SelectMany(o => o.components.OfType<T>()).ToArray();
	}

	public class GameObject : Object
	{
		public string name;
		public string tag = "Untagged";
		public readonly Transform transform;
		internal readonly List<Component> components = new();
		internal bool destroyed;

		// A prefab is made with inScene false: it runs no scripts and is only cloned.
		public GameObject(string name, bool inScene = true) {
			this.name = name;
			transform = new Transform { gameObject = this };
			if (inScene) {
				Engine.objects.Add(this);
			}
		}

		internal bool alive => !destroyed && (transform.parent == null || transform.parent.gameObject.alive);

		/// <summary>
		/// Calls no Awake or OnEnable here; the script's first call is Start at the next Frame,
		/// unlike Unity, which runs Awake during AddComponent.
		/// </summary>
		public T AddComponent<T>() where T : Component, new() {
			T c = new T { gameObject = this };
			components.Add(c);
			return c;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();

		internal Component CloneTo(GameObject owner) {
			Component c = (Component)MemberwiseClone();
			c.gameObject = owner;
			return c;
		}
	}

	public class MonoBehaviour : Component
	{
		public void Invoke(string methodName, float time) {
			Engine.invokes.Add((this, methodName, Time.time + time));
		}

		// Calls the script's own method of that name, public or private, where it has one.
		internal void Send(string method, params object[] args) {
			GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
		}
	}

	// A child moves and turns with its parent.
	public class Transform : Component
	{
		public Vector3 localPosition;
		public Vector3 localEulerAngles;
		internal readonly List<Transform> children = new();
		Transform parentTransform;

		public Transform parent {
			get => parentTransform;
			set {
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
			}
		}

		public Transform root => parent == null ? this : parent.root;
		Quaternion parentRotation => parent == null ? Quaternion.identity : parent.rotation;
		Vector3 parentPosition => parent == null ? Vector3.zero : parent.position;

		public Quaternion rotation {
			get => parentRotation * Quaternion.Euler(localEulerAngles.x, localEulerAngles.y, localEulerAngles.z);
			set => localEulerAngles = (Quaternion.Inverse(parentRotation) * value).eulerAngles;
		}

		public Vector3 position {
			get => parentPosition + parentRotation * localPosition;
			set => localPosition = Quaternion.Inverse(parentRotation) * (value - parentPosition);
		}

		public Vector3 forward => rotation * new Vector3(0, 0, 1);

		// Adds the turn to the Euler angles: exact for an object turned about that one axis.
		public void Rotate(Vector3 axis, float angle) {
			localEulerAngles += axis * angle;
		}

		public void LookAt(Vector3 target) {
			rotation = Quaternion.LookRotation(target - position);
		}
	}

	public class SphereCollider : Component
	{
		public float radius = 0.5f;
	}

	public class Collision
	{
		public GameObject gameObject;
	}

	// Moves on the ground plane with no gravity; turns about y with the inertia of its sphere
	// collider. Calls OnCollisionEnter on the scripts of each collider it starts to touch.
	public class Rigidbody : Component
	{
		public float mass = 1;
		public Vector3 velocity;
		float yawRate;
		Vector3 force;
		float torque;
		readonly HashSet<GameObject> touching = new();

		public void AddForceAtPosition(Vector3 f, Vector3 at) {
			Vector3 r = at - transform.position;
			force += f;
			torque += r.z * f.x - r.x * f.z;
		}

		public Vector3 GetPointVelocity(Vector3 at) {
			Vector3 r = at - transform.position;
			return velocity + yawRate * new Vector3(r.z, 0, -r.x);
		}

		internal void Step(float dt) {
			float radius = GetComponent<SphereCollider>().radius;
			velocity += force * (dt / mass);
			yawRate += torque * dt / (0.4f * mass * radius * radius);
			force = Vector3.zero;
			torque = 0;
			transform.position += velocity * dt;
			transform.localEulerAngles += new Vector3(0, yawRate * dt * 180 / MathF.PI, 0);

			foreach (SphereCollider c in FindObjectsOfType<SphereCollider>()) {
				if (c.transform.root == transform) {
					continue;
				}
				if ((c.transform.position - transform.position).magnitude >= c.radius + radius) {
					touching.Remove(c.gameObject);
				} else if (touching.Add(c.gameObject)) {
					// Only scripts on the touched collider's object get OnCollisionEnter; Unity
					// sends it to the moving body's own scripts as well.
					foreach (MonoBehaviour s in c.gameObject.components.OfType<MonoBehaviour>().ToList()) {
						s.Send("OnCollisionEnter", new Collision { gameObject = gameObject });
					}
				}
			}
		}
	}

	public class Camera : Component
	{
		public Rect rect = new(0, 0, 1, 1);
		public float fieldOfView = 60;

		public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.gameObject.tag == "MainCamera");
		public int pixelWidth => (int)(rect.width * Screen.width);
		public int pixelHeight => (int)(rect.height * Screen.height);

		// Screen x and y are pixels within the camera's view; z is the distance in front of it.
		public Vector3 ScreenToWorldPoint(Vector3 p) {
			float half = p.z * MathF.Tan(fieldOfView / 360 * MathF.PI);
			Vector3 local = new((2 * p.x / pixelWidth - 1) * half * pixelWidth / pixelHeight, (2 * p.y / pixelHeight - 1) * half, p.z);
			return transform.position + transform.rotation * local;
		}
	}

	public class AudioSource : Component
	{
		public float pitch = 1;
		public float volume = 1;
	}

	// No renderer here: these draw nothing.
	public static class GL
	{
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
	}

	public static class Debug
	{
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}

	public static class Time
	{
		/// <summary>
		/// deltaTime stays at the fixed step for good; Unity measures it anew each frame.
		/// </summary>
		public static float time, fixedTime, deltaTime = Engine.Step;
	}

	public enum KeyCode { Q, R, Z, Escape, Mouse0, Mouse1 }

	// Holds what the host sets: keys that went down this frame, keys and buttons held, axes.
	public static class Input
	{
		public static readonly HashSet<KeyCode> down = new(), held = new();
		public static readonly Dictionary<string, float> axes = new();
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
		public static float GetAxis(string axisName) => axes.GetValueOrDefault(axisName);
	}

	public static class Screen
	{
		public static int width = 1280, height = 720;
	}

	public static class Application
	{
		public static bool isEditor => false;
		public static bool hasQuit;
		/// <summary>
		/// Only sets the flag that the host's loop checks, where Unity ends the player.
		/// </summary>
		public static void Quit() { hasQuit = true; }
	}

	public enum CursorLockMode { None, Locked }

	public static class Cursor
	{
		public static CursorLockMode lockState;
		public static bool visible = true;
	}

	// The frame loop that the host calls: one fixed step of Step seconds and one Update a frame.
	public static class Engine
	{
		public const float Step = 0.02f;
		internal static readonly List<GameObject> objects = new();
		internal static readonly List<(MonoBehaviour target, string method, float time)> invokes = new();
		internal static readonly List<(GameObject obj, float time)> destroys = new();
		static readonly HashSet<MonoBehaviour> started = new();

		static void Send(string method, Func<GameObject, bool> which) {
			foreach (MonoBehaviour s in Object.FindObjectsOfType<MonoBehaviour>().Where(s => started.Contains(s) && which(s.gameObject))) {
				if (s.gameObject.alive) {
					s.Send(method);
				}
			}
		}

		public static void Frame() {
			Time.time += Step;
			Time.fixedTime = Time.time;
			foreach (MonoBehaviour s in Object.FindObjectsOfType<MonoBehaviour>()) {
				if (s.gameObject.alive && started.Add(s)) {
					s.Send("Start");
				}
			}
			Send("FixedUpdate", o => true);
			foreach (Rigidbody rb in Object.FindObjectsOfType<Rigidbody>()) {
				rb.Step(Step);
			}
			Send("Update", o => true);
			foreach (var i in invokes.Where(i => i.time <= Time.time).ToList()) {
				invokes.Remove(i);
				if (i.target.gameObject.alive) {
					i.target.Send(i.method);
				}
			}
			Send("OnPreCull", o => o.GetComponent<Camera>() != null);
			foreach (var d in destroys.Where(d => d.time <= Time.time).ToList()) {
				destroys.Remove(d);
				d.obj.destroyed = true;
			}
			objects.RemoveAll(o => !o.alive);
			started.RemoveWhere(s => !s.gameObject.alive);
		}

		internal static void Clear() {
			objects.ForEach(o => o.destroyed = true);
			objects.Clear();
			invokes.Clear();
			destroys.Clear();
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name;
	}

	// Loading clears the scene and builds the named one with the builder the host registered.
	public static class SceneManager
	{
		public static readonly Dictionary<string, Action> builders = new();
		static Scene active;

		public static Scene GetActiveScene() => active;

		public static void LoadScene(string sceneName) {
			// Clears and builds at once, inside the calling frame, while Unity's LoadScene
			// completes in the next frame.
			Engine.Clear();
			active.name = sceneName;
			builders[sceneName]();
		}
	}
}
