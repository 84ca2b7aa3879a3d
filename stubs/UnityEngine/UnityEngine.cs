// A plain stand-in for the Unity engine, not the engine: just the members that Trench War!'s scripts
// call, doing just enough for them to run. A scene of objects, messages by name, coroutines, a frame
// loop with a fixed step, circle triggers, a click ray along +z, and a GUI that records its texts.
// Nothing is drawn and nothing is heard: a sound prints its clip's name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;
#pragma warning disable 660, 661

namespace UnityEngine;

// the host's side: the scene, the frame loop, the clicks
public static class Engine {
	public static List<GameObject> scene = new List<GameObject>();
	public static List<string> screen = new List<string>(); // the texts the GUI drew last frame
	public static Action<string> build; // builds a scene by name
	public static string level;
	internal static string pending;
	internal static int frame;
	static List<Routine> routines = new List<Routine>();
	static List<(GameObject, float)> destroys = new List<(GameObject, float)>();
	static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
	static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

	class Routine {
		public MonoBehaviour owner;
		public IEnumerator steps;
		public int frame;
		public float until;
	}

	public static void Load(string name) {
		scene.ForEach(Kill);
		scene.Clear();
		routines.Clear();
		destroys.Clear();
		touching.Clear();
		pending = null;
		frame = 0;
		level = name;
		build(name);
	}

	// a left click at screen pixels from the top-left, pressed and released in one frame
	public static void Click(float x, float y) {
		Input.mousePosition = new Vector3(x, Screen.height - y, 0);
		Input.click = true;
		Frame();
		Input.click = false;
	}

	public static void Frame() {
		frame++;
		foreach (MonoBehaviour b in Behaviours()) {
			if (!b.started) {
				b.started = true;
				Call(b, "Start");
			}
		}
		// FixedUpdate runs exactly once a frame here, each 0.02 s; Unity runs it zero or more
		// times a frame on its own fixed step.
		Send("FixedUpdate");
		Step();
		Send("Update");
		foreach (Routine r in routines.ToArray()) {
			if (r.owner.destroyed) {
				routines.Remove(r);
			} else if (r.frame < frame && Time.timeSinceLevelLoad + 0.001f >= r.until) {
				Next(r);
			}
		}
		screen.Clear();
		Send("OnGUI");
		foreach ((GameObject g, float at) in destroys.ToArray()) {
			if (Time.timeSinceLevelLoad + 0.001f >= at) {
				destroys.Remove((g, at));
				Kill(g);
				scene.Remove(g);
			}
		}
		if (pending != null) {
			Load(pending);
		}
	}

	static List<MonoBehaviour> Behaviours() {
		List<MonoBehaviour> all = new List<MonoBehaviour>();
		foreach (GameObject g in scene) {
			foreach (Component c in g.components) {
				if (c is MonoBehaviour b) {
					all.Add(b);
				}
			}
		}
		return all;
	}

	static void Send(string message) {
		foreach (MonoBehaviour b in Behaviours()) {
			if (b.started) {
				Call(b, message);
			}
		}
	}

	static void Send(GameObject g, string message, object arg) {
		foreach (Component c in g.components.ToArray()) {
			if (c is MonoBehaviour b && !b.destroyed) {
				Call(b, message, arg);
			}
		}
	}

	// as the engine does: by name, private or not; an exception ends only this call
	internal static object Call(MonoBehaviour b, string name, params object[] args) {
		(Type, string) key = (b.GetType(), name);
		if (!methods.TryGetValue(key, out MethodInfo m)) {
			methods[key] = m = key.Item1.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		}
		try {
			return m == null ? null : m.Invoke(b, args);
		} catch (TargetInvocationException e) {
			Console.WriteLine(e.InnerException);
			return null;
		}
	}

	internal static void StartRoutine(MonoBehaviour owner, IEnumerator steps) {
		Routine r = new Routine { owner = owner, steps = steps };
		routines.Add(r);
		Next(r);
	}

	// on to the next yield: null waits a frame, WaitForSeconds its time
	static void Next(Routine r) {
		bool more;
		try {
			more = r.steps.MoveNext();
		} catch (Exception e) {
			Console.WriteLine(e);
			more = false;
		}
		if (!more) {
			routines.Remove(r);
			return;
		}
		r.frame = frame;
		r.until = Time.timeSinceLevelLoad + (r.steps.Current is WaitForSeconds wait ? wait.seconds : 0);
	}

	internal static void Destroy(GameObject g, float t) => destroys.Add((g, Time.timeSinceLevelLoad + t));

	static void Kill(GameObject g) {
		g.destroyed = true;
		g.components.ForEach(c => c.destroyed = true);
	}

	// bodies move by their velocity; circles that start or stop overlapping are told so
	static void Step() {
		List<Collider2D> circles = new List<Collider2D>();
		foreach (GameObject g in scene) {
			Rigidbody2D body = g.GetComponent<Rigidbody2D>();
			if (body != null) {
				g.transform.position += body.velocity * Time.deltaTime;
			}
			Collider2D circle = g.GetComponent<Collider2D>();
			if (circle != null) {
				circles.Add(circle);
			}
		}
		HashSet<(Collider2D, Collider2D)> now = new HashSet<(Collider2D, Collider2D)>();
		for (int i = 0; i < circles.Count; i++) {
			for (int j = i + 1; j < circles.Count; j++) {
				Vector3 d = circles[i].transform.position - circles[j].transform.position;
				// Every overlapping pair is told here, whether or not either has a Rigidbody2D;
				// Unity sends trigger messages only when one of the two has a Rigidbody2D and one
				// collider is a trigger.
				if (Math.Sqrt(d.x * d.x + d.y * d.y) < circles[i].radius + circles[j].radius) {
					now.Add((circles[i], circles[j]));
				}
			}
		}
		Tell(now, touching, "OnTriggerEnter2D");
		Tell(touching, now, "OnTriggerExit2D");
		touching = now;
	}

	// each pair in these and not in those
	static void Tell(HashSet<(Collider2D, Collider2D)> these, HashSet<(Collider2D, Collider2D)> those, string message) {
		foreach ((Collider2D a, Collider2D b) in these) {
			if (!those.Contains((a, b))) {
				Send(a.gameObject, message, b);
				Send(b.gameObject, message, a);
			}
		}
	}
}

public class Object {
	public string name;
	internal bool destroyed;

	// a destroyed object counts as null
	public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || ((a is null || a.destroyed) && (b is null || b.destroyed));
	public static bool operator !=(Object a, Object b) => !(a == b);

	// clones the original's object, with all its parts, into the scene
	public static Object Instantiate(Object original) {
		// Only a component can be cloned here: a GameObject passed in fails this cast, though
		// Unity accepts one.
		GameObject from = ((Component) original).gameObject;
		GameObject copy = new GameObject(from.name, from.tag, false);
		copy.components.Clear();
		Object found = null;
		foreach (Component c in from.components) {
			Component clone = (Component) c.MemberwiseClone();
			clone.gameObject = copy;
			copy.components.Add(clone);
			if (ReferenceEquals(c, original)) {
				found = clone;
			}
		}
		Engine.scene.Add(copy);
		return found;
	}

	public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
		Component copy = (Component) Instantiate(original);
		copy.transform.position = position;
		copy.transform.rotation = rotation;
		return copy;
	}

	/// <summary>
	/// Only a GameObject can be destroyed here: a component passed in fails the cast, whereas Unity
	/// removes just that component.
	/// </summary>
	public static void Destroy(Object obj, float t = 0f) => Engine.Destroy((GameObject) obj, t);
}

public class GameObject : Object {
	public string tag;
	internal List<Component> components = new List<Component>();

	public GameObject(string name, string tag = "Untagged", bool inScene = true) {
		this.name = name;
		this.tag = tag;
		AddComponent<Transform>();
		if (inScene) {
			Engine.scene.Add(this);
		}
	}

	public Transform transform => GetComponent<Transform>();

	public T AddComponent<T>() where T : Component, new() {
		T c = new T();
		c.gameObject = this;
		components.Add(c);
		return c;
	}

	public T GetComponent<T>() where T : Component => (T) components.Find(c => c is T);

	public bool CompareTag(string tag) => this.tag == tag;

	public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.scene.FindAll(g => g.tag == tag).ToArray();
}

public class Component : Object {
	public GameObject gameObject;
	public Transform transform => gameObject.transform;
	public AudioSource audio => GetComponent<AudioSource>();
	public Renderer renderer => GetComponent<Renderer>();
	public Rigidbody2D rigidbody2D => GetComponent<Rigidbody2D>();

	public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
}

public class Transform : Component {
	public Vector3 position;
	public Quaternion rotation = Quaternion.identity;
	public Vector3 localScale = Vector3.one;
	public Vector3 right => rotation * new Vector3(1, 0, 0);

	/// <summary>
	/// Only the z angle is used here; Unity also turns about x and y.
	/// </summary>
	public void Rotate(Vector3 eulerAngles) => rotation = rotation * Quaternion.AngleAxis(eulerAngles.z, Vector3.forward);
}

public class MonoBehaviour : Component {
	internal bool started;

	public void StartCoroutine(string methodName) => StartCoroutine((IEnumerator) Engine.Call(this, methodName));
	public void StartCoroutine(IEnumerator routine) => Engine.StartRoutine(this, routine);
}

public class WaitForSeconds {
	internal float seconds;

	public WaitForSeconds(float seconds) => this.seconds = seconds;
}

public class Renderer : Component {
	public bool enabled = true;
}

public class SpriteRenderer : Renderer {
	public Color color = Color.white;
}

public class AudioClip : Object {
}

public class AudioSource : Component {
	public AudioClip clip;

	public void Play() => PlayOneShot(clip);
	public void PlayOneShot(AudioClip clip, float volume = 1f) => Console.WriteLine("Sound: " + clip.name);
}

// a circle in the xy plane
public class Collider2D : Component {
	public float radius = 0.5f;
}

public class Rigidbody2D : Component {
	public float mass = 1f;
	public Vector3 velocity;

	public void AddForce(Vector3 force) => velocity += force * (Time.deltaTime / mass);
}

// a box around its transform, for the click ray
public class Collider : Component {
	public Vector3 size = Vector3.one;
}

// from the camera along +z
public struct Ray {
	public Vector3 origin;
}

public struct RaycastHit {
	public Vector3 point;
}

public static class Physics {
	// the nearest box face that the ray meets within the distance
	public static bool Raycast(Ray ray, out RaycastHit hit, float distance) {
		hit = new RaycastHit();
		bool found = false;
		foreach (GameObject g in Engine.scene) {
			Collider box = g.GetComponent<Collider>();
			if (box == null) {
				continue;
			}
			Vector3 at = g.transform.position, from = ray.origin;
			float face = at.z - box.size.z / 2;
			if (face >= from.z && face - from.z <= distance && Math.Abs(from.x - at.x) <= box.size.x / 2 && Math.Abs(from.y - at.y) <= box.size.y / 2) {
				distance = face - from.z;
				hit.point = new Vector3(from.x, from.y, face);
				found = true;
			}
		}
		return found;
	}
}

// orthographic, looking along +z
public class Camera : Component {
	public float orthographicSize = 5f;

	public static Camera main => Engine.scene.Find(g => g.tag == "MainCamera")?.GetComponent<Camera>();

	public Ray ScreenPointToRay(Vector3 point) {
		float unit = 2 * orthographicSize / Screen.height;
		return new Ray { origin = transform.position + new Vector3((point.x - Screen.width / 2f) * unit, (point.y - Screen.height / 2f) * unit, 0) };
	}
}

public static class Screen {
	public const int width = 1024, height = 576;
}

public static class Input {
	internal static bool click;
	public static Vector3 mousePosition;

	public static bool GetMouseButtonDown(int button) => click && button == 0;
	public static bool GetMouseButtonUp(int button) => click && button == 0;
}

public static class Time {
	/// <summary>
	/// Fixed at 0.02 s here, however long a frame takes; outside FixedUpdate, Unity gives the real
	/// time of the last frame.
	/// </summary>
	public static float deltaTime => 0.02f;
	public static float timeSinceLevelLoad => Engine.frame * deltaTime;
}

public struct Rect {
	public float x, y, width, height;

	public Rect(float x, float y, float width, float height) => (this.x, this.y, this.width, this.height) = (x, y, width, height);
}

public class GUIStyle {
	public int fontSize;
}

public class GUISkin : Object {
	public GUIStyle label = new GUIStyle(), button = new GUIStyle(), box = new GUIStyle();
}

public static class GUI {
	public static GUISkin skin;

	public static void Box(Rect position, string text) => Engine.screen.Add(text);
	public static void Label(Rect position, string text) => Engine.screen.Add(text);

	// GUI rects run from the top-left
	public static bool Button(Rect position, string text) {
		Engine.screen.Add(text);
		float x = Input.mousePosition.x - position.x, y = Screen.height - Input.mousePosition.y - position.y;
		return Input.click && x >= 0 && x <= position.width && y >= 0 && y <= position.height;
	}
}

public static class Debug {
	public static void Log(object message) => Console.WriteLine(message);
	public static void LogWarning(object message) => Console.WriteLine(message);
}

public static class Application {
	// done at the frame's end
	public static void LoadLevel(string name) => Engine.pending = name;
}

// kept in memory for the run
public static class PlayerPrefs {
	static Dictionary<string, object> prefs = new Dictionary<string, object>();

	public static void SetInt(string key, int value) => prefs[key] = value;
	public static void SetFloat(string key, float value) => prefs[key] = value;
	public static int GetInt(string key) => prefs.TryGetValue(key, out object value) ? (int) value : 0;
	public static float GetFloat(string key) => prefs.TryGetValue(key, out object value) ? (float) value : 0f;
	public static void Save() {
	}
}

// a blocking HTTP GET
public class WWW {
	static HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
	public bool isDone = true;
	public string error, text;

	public WWW(string url) {
		try {
			HttpResponseMessage response = client.GetAsync(url).Result;
			text = response.Content.ReadAsStringAsync().Result;
			if (!response.IsSuccessStatusCode) {
				error = (int) response.StatusCode + " " + response.ReasonPhrase;
			}
		} catch (Exception e) {
			error = e.GetBaseException().Message;
		}
	}

	public static string EscapeURL(string s) => System.Net.WebUtility.UrlEncode(s);
}

public static class SystemInfo {
	public static string operatingSystem => System.Runtime.InteropServices.RuntimeInformation.OSDescription;
}

public static class Random {
	static System.Random random = new System.Random();

	public static int Range(int min, int max) => random.Next(min, max);
	public static float Range(float min, float max) => min + (float) random.NextDouble() * (max - min);
}

public static class Mathf {
	public const float Rad2Deg = (float) (180 / Math.PI);

	public static int Min(int a, int b) => Math.Min(a, b);
	public static float Round(float f) => (float) Math.Round(f); // half to even
	public static float Atan2(float y, float x) => (float) Math.Atan2(y, x);
}

public struct Vector2 {
	public float x, y;

	public Vector2(float x, float y) => (this.x, this.y) = (x, y);
}

public struct Vector3 {
	public float x, y, z;

	public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

	public static Vector3 zero => new Vector3(0, 0, 0);
	public static Vector3 one => new Vector3(1, 1, 1);
	public static Vector3 forward => new Vector3(0, 0, 1);
	public float magnitude => (float) Math.Sqrt(x * x + y * y + z * z);

	public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
	public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
	public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
	public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
	public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

	public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

	public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta) {
		float d = Distance(current, target);
		return d <= maxDistanceDelta ? target : current + (target - current) * (maxDistanceDelta / d);
	}
}

// the game is flat: a turn about z, by its angle
public struct Quaternion {
	internal float angle;

	public static Quaternion identity => new Quaternion();

	public static Quaternion AngleAxis(float angle, Vector3 axis) => new Quaternion { angle = angle * axis.z };
	public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion { angle = a.angle + b.angle };

	public static Vector3 operator *(Quaternion q, Vector3 v) {
		double r = q.angle * Math.PI / 180, cos = Math.Cos(r), sin = Math.Sin(r);
		return new Vector3((float) (v.x * cos - v.y * sin), (float) (v.x * sin + v.y * cos), v.z);
	}
}

public struct Color {
	public float r, g, b, a;

	public Color(float r, float g, float b, float a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);

	public static Color white => new Color(1, 1, 1, 1);
	public static Color yellow => new Color(1, 1, 0, 1);
}
