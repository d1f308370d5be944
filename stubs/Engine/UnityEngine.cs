// Stand-in for the Unity engine's core (UnityEngine), not the engine itself: one scene of game
// objects and components, the frame loop (Start, Update, coroutines), RectTransform layout, input,
// time, PlayerPrefs and WWW. Nothing is rendered. It holds the members the client's scripts call,
// and in Engine the few calls a host makes where the engine API has none.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine.Events;

namespace UnityEngine
{
	public class Object
	{
		public virtual string name { get; set; }

		// Takes effect at the end of the frame, as in the engine.
		public static void Destroy(Object obj)
		{
			// Only a GameObject is queued here. A Component passed in is ignored, unlike Unity,
			// which removes that component.
			if (obj is GameObject gameObject) Engine.destroyed.Add(gameObject);
		}

		/// <summary>
		/// Only GameObjects can be copied here: passing a Component throws InvalidCastException.
		/// Unity instead copies the component's object and returns the copied component.
		/// </summary>
		public static Object Instantiate(Object original) => Engine.Copy((GameObject)original);

		public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelf = true;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			AddComponent<RectTransform>();
			Engine.scene.Add(this);
		}

		public Transform transform => (Transform)components[0];

		public bool active { get => activeSelf; set => activeSelf = value; }

		internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));

		public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

		// As the scene's deserialisation does, null public strings become "" and null public arrays empty.
		public T AddComponent<T>() where T : Component, new()
		{
			T component = new T { owner = this };
			foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				if (field.GetValue(component) != null) continue;
				if (field.FieldType == typeof(string)) field.SetValue(component, "");
				else if (field.FieldType.IsArray) field.SetValue(component, System.Array.CreateInstance(field.FieldType.GetElementType(), 0));
			}
			components.Add(component);
			return component;
		}

		// A name anywhere in the scene, or a path from a root; active objects only.
		public static GameObject Find(string name)
		{
			string[] parts = name.Split('/', 2);
			foreach (GameObject gameObject in Engine.scene)
			{
				if (gameObject.name != parts[0] || !gameObject.activeInHierarchy || (parts.Length > 1 && gameObject.transform.parent != null)) continue;
				Transform found = parts.Length == 1 ? gameObject.transform : gameObject.transform.FindChild(parts[1]);
				if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
			}
			return null;
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject owner;

		public GameObject gameObject => owner;

		public Transform transform => owner.transform;

		public override string name { get => owner.name; set => owner.name = value; }

		public T GetComponent<T>() where T : Component => owner.GetComponent<T>();
	}

	public class MonoBehaviour : Component
	{
		[NonSerialized] internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine) => Engine.Run(routine);

		public static void print(object message) => Console.Error.WriteLine(message);
	}

	public sealed class Coroutine
	{
		internal readonly IEnumerator routine;
		internal bool done;

		internal Coroutine(IEnumerator routine) { this.routine = routine; }

		internal bool ready => routine.Current switch
		{
			WaitForSeconds wait => Time.time >= wait.until,
			WWW www => www.isDone,
			Coroutine coroutine => coroutine.done,
			_ => true
		};

		internal void Step()
		{
			try { done = !routine.MoveNext(); }
			catch (Exception e) { Console.Error.WriteLine(e); done = true; }
		}
	}

	public sealed class WaitForSeconds
	{
		internal readonly float until;

		/// <summary>
		/// The wait is timed from construction here, while Unity counts from when the coroutine
		/// yields it.
		/// </summary>
		public WaitForSeconds(float seconds) { until = Time.time + seconds; }
	}

	public class Transform : Component
	{
		[NonSerialized] internal Transform parentTransform;
		[NonSerialized] internal readonly List<Transform> children = new List<Transform>();
		public Vector3 position;

		public Transform parent { get => parentTransform; set => SetParent(value); }

		public int childCount => children.Count;

		public void SetParent(Transform parent)
		{
			parentTransform?.children.Remove(this);
			parentTransform = parent;
			parent?.children.Add(this);
		}

		public Transform GetChild(int index) => children[index];

		public Transform FindChild(string name)
		{
			Transform found = this;
			foreach (string part in name.Split('/'))
			{
				found = found.children.FirstOrDefault(child => child.name == part);
				if (found == null) return null;
			}
			return found;
		}
	}

	public sealed class RectTransform : Transform
	{
		public enum Edge { Left, Right, Top, Bottom }

		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);
		public Vector2 anchoredPosition;
		public Vector2 sizeDelta = new Vector2(100, 100);

		public Rect rect
		{
			get
			{
				Rect parentRect = parent is RectTransform rectParent ? rectParent.rect : new Rect();
				float width = parentRect.width * (anchorMax.x - anchorMin.x) + sizeDelta.x;
				float height = parentRect.height * (anchorMax.y - anchorMin.y) + sizeDelta.y;
				return new Rect(-pivot.x * width, -pivot.y * height, width, height);
			}
		}

		public Vector2 offsetMin
		{
			get => new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y);
			set
			{
				Vector2 offset = value - offsetMin;
				sizeDelta -= offset;
				anchoredPosition += new Vector2(offset.x * (1 - pivot.x), offset.y * (1 - pivot.y));
			}
		}

		public Vector2 offsetMax
		{
			get => new Vector2(anchoredPosition.x + sizeDelta.x * (1 - pivot.x), anchoredPosition.y + sizeDelta.y * (1 - pivot.y));
			set
			{
				Vector2 offset = value - offsetMax;
				sizeDelta += offset;
				anchoredPosition += new Vector2(offset.x * pivot.x, offset.y * pivot.y);
			}
		}

		public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
		{
			int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
			bool end = edge == Edge.Top || edge == Edge.Right;
			anchorMin[axis] = anchorMax[axis] = end ? 1 : 0;
			sizeDelta[axis] = size;
			anchoredPosition[axis] = end ? -inset - size * (1 - pivot[axis]) : inset + size * pivot[axis];
		}
	}

	public struct Rect
	{
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y) { this.x = x; this.y = y; }

		public float this[int index]
		{
			get => index == 0 ? x : y;
			set { if (index == 0) x = value; else y = value; }
		}

		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);

		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);

		public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public static class Mathf
	{
		public static int Clamp(int value, int min, int max) => Math.Clamp(value, min, max);

		public static float Round(float f) => MathF.Round(f);

		public static float Abs(float f) => Math.Abs(f);
	}

	// Settings, a phone's by default.
	public static class Screen
	{
		public static int width = 1080;
		public static int height = 1920;
		public static float dpi = 480;
	}

	public enum RuntimePlatform { WindowsEditor, Android }

	public static class Application
	{
		public static bool quitRequested;

		/// <summary>
		/// Always Android here, unlike Unity, which reports the platform actually running.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.Android;

		/// <summary>
		/// Only sets the flag the host's loop checks, whereas Unity closes the running player.
		/// </summary>
		public static void Quit() => quitRequested = true;
	}

	public static class Time
	{
		public static float time;
		public static float deltaTime;
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode { None, Escape }

	public struct Touch
	{
		public int fingerId;
		public TouchPhase phase;
	}

	// The host sets the touches, the mouse position and the key pressed this frame.
	public static class Input
	{
		public static Touch[] touches = new Touch[0];
		public static Vector3 mousePosition;
		public static KeyCode keyDown;

		public static int touchCount => touches.Length;

		public static Touch GetTouch(int index) => touches[index];

		public static bool GetKeyDown(KeyCode key) => key != KeyCode.None && key == keyDown;
	}

	// Kept in memory; Save writes them to the file at path, which later runs read back.
	public static class PlayerPrefs
	{
		public static string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");
		internal static Dictionary<string, string> values;

		static Dictionary<string, string> Values => values ??= File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();

		public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out string value) ? int.Parse(value) : defaultValue;

		public static void SetInt(string key, int value) => Values[key] = value.ToString();

		public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out string value) ? value : defaultValue;

		public static void SetString(string key, string value) => Values[key] = value;

		public static void Save() => File.WriteAllText(path, JsonSerializer.Serialize(Values));
	}

	// Fields sent as a url-encoded POST body.
	public sealed class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

		public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
	}

	// A real HTTP GET of the URL, or a POST with a form; a coroutine that yields it resumes once it is done.
	public sealed class WWW
	{
		static readonly HttpClient client = new HttpClient();
		readonly Task<(string text, string error)> result;

		public WWW(string url) { result = Get(url, null); }

		public WWW(string url, WWWForm form) { result = Get(url, form); }

		static async Task<(string, string)> Get(string url, WWWForm form)
		{
			try
			{
				using HttpResponseMessage response = await (form == null ? client.GetAsync(url) : client.PostAsync(url, new FormUrlEncodedContent(form.fields))).ConfigureAwait(false);
				string body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				return response.IsSuccessStatusCode ? (body, null) : ("", (int)response.StatusCode + " " + response.ReasonPhrase);
			}
			catch (Exception e) { return ("", e.Message); }
		}

		internal bool isDone => result.IsCompleted;

		public string text => result.Result.text;

		public string error => result.Result.error;

		public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

		public static string UnEscapeURL(string s) => WebUtility.UrlDecode(s);
	}

	public class Font : Object { }

	// What a host does that the engine API has no call for.
	public static class Engine
	{
		internal static readonly List<GameObject> scene = new List<GameObject>();
		internal static readonly HashSet<GameObject> destroyed = new HashSet<GameObject>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Coroutine> startedThisFrame = new List<Coroutine>();

		internal static Coroutine Run(IEnumerator routine)
		{
			Coroutine coroutine = new Coroutine(routine);
			coroutine.Step();
			if (!coroutine.done) startedThisFrame.Add(coroutine);
			return coroutine;
		}

		// One frame: Start where due, Update, then the coroutines started before this frame; then destroys.
		public static void Frame(float deltaTime)
		{
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			// Only Start and Update are called here. Awake, OnEnable, LateUpdate, OnDisable and
			// OnDestroy, which Unity also calls, never run.
			List<MonoBehaviour> behaviours = scene.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
			foreach (MonoBehaviour behaviour in behaviours.Where(b => !b.started))
			{
				behaviour.started = true;
				if (Call(behaviour, "Start") is IEnumerator routine) Run(routine);
			}
			foreach (MonoBehaviour behaviour in behaviours) Call(behaviour, "Update");
			foreach (Coroutine coroutine in coroutines.ToList())
				if (!coroutine.done && coroutine.ready) coroutine.Step();
			coroutines.RemoveAll(c => c.done);
			coroutines.AddRange(startedThisFrame);
			startedThisFrame.Clear();
			foreach (GameObject gameObject in destroyed)
			{
				gameObject.transform.SetParent(null);
				// A destroyed object is just dropped from the scene list. Unlike in Unity,
				// references to it do not then compare equal to null.
				Remove(gameObject);
			}
			destroyed.Clear();
			Input.keyDown = KeyCode.None;
		}

		// Empties the scene and the engine's state for a new run; PlayerPrefs are read from their file again.
		public static void Reset()
		{
			scene.Clear();
			destroyed.Clear();
			coroutines.Clear();
			startedThisFrame.Clear();
			Time.time = 0;
			PlayerPrefs.values = null;
			Application.quitRequested = false;
			Input.touches = new Touch[0];
			OneSignal.inBackground = false;
		}

		static object Call(MonoBehaviour behaviour, string method)
		{
			try { return behaviour.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, Type.EmptyTypes)?.Invoke(behaviour, null); }
			catch (TargetInvocationException e) { Console.Error.WriteLine(e.InnerException); return null; }
		}

		static void Remove(GameObject gameObject)
		{
			scene.Remove(gameObject);
			foreach (Transform child in gameObject.transform.children) Remove(child.gameObject);
		}

		// Instantiate: the tree with its components; references inside it point at the copies.
		internal static GameObject Copy(GameObject original)
		{
			Dictionary<object, object> copies = new Dictionary<object, object>();
			GameObject copy = Clone(original, copies);
			foreach (KeyValuePair<object, object> pair in copies)
			{
				if (!(pair.Key is Component)) continue;
				// Every field not marked NonSerialized is copied by reference, private ones
				// included, so a list is shared between original and copy. Unity serialises what
				// it copies, which gives the copy its own lists and skips private fields that lack
				// SerializeField.
				for (Type type = pair.Key.GetType(); type != typeof(Component); type = type.BaseType)
					foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
					{
						if (field.IsNotSerialized) continue;
						object value = field.GetValue(pair.Key);
						if (value is UnityEventBase) value = Activator.CreateInstance(value.GetType());
						else if (value is Object && copies.TryGetValue(value, out object inside)) value = inside;
						field.SetValue(pair.Value, value);
					}
			}
			copy.name = original.name + "(Clone)";
			return copy;
		}

		static GameObject Clone(GameObject original, Dictionary<object, object> copies)
		{
			GameObject copy = new GameObject(original.name) { activeSelf = original.activeSelf };
			copies[original] = copy;
			copies[original.transform] = copy.transform;
			foreach (Component component in original.components.Skip(1))
			{
				Component copied = (Component)Activator.CreateInstance(component.GetType());
				copied.owner = copy;
				copy.components.Add(copied);
				copies[component] = copied;
			}
			foreach (Transform child in original.transform.children) Clone(child.gameObject, copies).transform.SetParent(copy.transform);
			return copy;
		}
	}
}
