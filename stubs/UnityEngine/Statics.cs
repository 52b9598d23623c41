// Stand-in for the Unity engine: Time, Application, Input, Screen, SystemInfo, Debug, PlayerPrefs,
// AsyncOperation and WWW. The host and the tests drive their state through UnityEngine.Simulation.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.Simulation;

namespace UnityEngine
{
	public static class Time
	{
		static float frameDelta;
		public static float time { get; private set; }
		public static float deltaTime { get { return Engine.inFixedStep ? fixedDeltaTime : frameDelta; } }
		public static float timeScale = 1f;
		public static float fixedDeltaTime = 0.02f;
		public static float fixedTime;
		public static float realtimeSinceStartup { get; private set; }
		public static int frameCount { get; private set; }

		internal static void Reset()
		{
			time = 0; frameDelta = 0; timeScale = 1f; fixedDeltaTime = 0.02f; fixedTime = 0;
			realtimeSinceStartup = 0; frameCount = 0;
		}
		internal static void BeginFrame(float step)
		{
			frameCount++;
			// This advances by the simulated step rather than wall-clock time as in Unity, so it
			// stays in step with frameCount.
			realtimeSinceStartup += step;
			frameDelta = step * timeScale;
			time += frameDelta;
		}
	}

	public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

	public static class Application
	{
		/// <summary>The game's own Android path, always (see README).</summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static int loadedLevel { get; internal set; }
		public static string loadedLevelName { get; internal set; }

		public static void LoadLevel(int index) { Engine.RequestLoad(index, false, null); }
		public static void LoadLevel(string name) { Engine.RequestLoad(Index(name), false, null); }
		public static AsyncOperation LoadLevelAsync(int index) { return Async(index, false); }
		public static AsyncOperation LoadLevelAsync(string name) { return Async(Index(name), false); }
		public static AsyncOperation LoadLevelAdditiveAsync(int index) { return Async(index, true); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Async(Index(name), true); }
		static AsyncOperation Async(int index, bool additive)
		{
			AsyncOperation op = new AsyncOperation();
			if (!Engine.RequestLoad(index, additive, op)) op.isDone = true;
			return op;
		}
		static int Index(string name)
		{
			int i = Engine.SceneIndex(name);
			if (i < 0) Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
			return i;
		}
		/// <summary>
		/// This only logs the address, unlike Unity, which opens it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
		public static void Quit() { Engine.quitRequested = true; }
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		/// <summary>
		/// This is only ever 0 or 1 here, while Unity reports progress in between during a load.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public float deltaTime;
		public int tapCount;
		public TouchPhase phase;
	}

	public enum KeyCode
	{
		Escape = 27, Space = 32,
		Alpha0 = 48,
		A = 97, D = 100, E, Q = 113,
		Keypad0 = 256, Keypad4 = 260, Keypad6 = 262, Keypad7, Keypad9 = 265,
		Menu = 319
	}

	public static class Input
	{
		internal static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		internal static readonly bool[] mouseHeld = new bool[3], mouseDown = new bool[3], mouseUp = new bool[3];
		internal static List<Touch> touchList = new List<Touch>();
		internal static Touch lastTap;
		internal static float lastTapTime = -1f;
		public static Vector3 mousePosition { get; internal set; }

		internal static void Reset()
		{
			held.Clear(); up.Clear(); touchList.Clear(); lastTapTime = -1f;
			for (int i = 0; i < 3; i++) mouseHeld[i] = mouseDown[i] = mouseUp[i] = false;
			mousePosition = Vector3.zero;
		}
		internal static void EndFrame()
		{
			up.Clear();
			for (int i = 0; i < 3; i++) mouseDown[i] = mouseUp[i] = false;
			List<Touch> next = new List<Touch>();
			foreach (Touch t in touchList)
			{
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled) continue;
				Touch n = t; n.phase = TouchPhase.Stationary; n.deltaPosition = Vector2.zero;
				next.Add(n);
			}
			touchList = next;
		}

		internal static KeyCode Parse(string name)
		{
			string n = name.Trim().ToLowerInvariant();
			foreach (KeyCode k in Enum.GetValues(typeof(KeyCode))) if (k.ToString().ToLowerInvariant() == n) return k;
			if (n.Length == 1 && char.IsDigit(n[0])) return KeyCode.Alpha0 + (n[0] - '0');
			if (n.StartsWith("[") && n.EndsWith("]") && n.Length == 3 && char.IsDigit(n[1])) return KeyCode.Keypad0 + (n[1] - '0');
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}

		public static bool GetKey(KeyCode k) { return held.Contains(k); }
		public static bool GetKeyUp(KeyCode k) { return up.Contains(k); }
		public static bool GetKeyUp(string k) { return GetKeyUp(Parse(k)); }
		public static bool GetMouseButton(int b) { return mouseHeld[b]; }
		public static bool GetMouseButtonDown(int b) { return mouseDown[b]; }
		public static bool GetMouseButtonUp(int b) { return mouseUp[b]; }
		public static int touchCount { get { return touchList.Count; } }
		public static Touch GetTouch(int i) { return touchList[i]; }
	}

	public static class Screen
	{
		/// <summary>
		/// The size is fixed at 960 by 640 here, while Unity reports the real display's size.
		/// </summary>
		public static int width { get; private set; } = 960;
		public static int height { get; private set; } = 640;
	}

	public static class SystemInfo
	{
		public static string deviceName { get { return "Stand-in device"; } }
		public static string graphicsDeviceName { get { return "Stand-in renderer"; } }
	}

	public static class Debug
	{
		/// <summary>Where log lines go; standard output unless the host or a test says otherwise.</summary>
		public static Action<string> output = Console.WriteLine;
		public static void Log(object message) { output(message == null ? "Null" : message.ToString()); }
		public static void Log(object message, Object context) { Log(message); }
		public static void LogWarning(object message) { Log("Warning: " + message); }
		public static void LogWarning(object message, Object context) { LogWarning(message); }
		public static void LogError(object message) { Log("Error: " + message); }
		/// <summary>
		/// This does nothing here, unlike Unity, which pauses the editor.
		/// </summary>
		public static void Break() { }
	}

	/// <summary>Kept in one file between runs: written by Save and at exit, read on first use.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> values;
		static string file = Environment.GetEnvironmentVariable("PLAYERPREFS_FILE")
			?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "siege-game", "PlayerPrefs.json");

		/// <summary>The file; setting it drops what is held and reads the new file on next use.</summary>
		public static string path { get { return file; } set { file = value; values = null; } }

		static Dictionary<string, JsonElement> Values()
		{
			if (values != null) return values;
			values = new Dictionary<string, JsonElement>();
			if (File.Exists(file))
			{
				try { values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)); }
				catch (JsonException) { Debug.LogWarning("PlayerPrefs: unreadable file " + file); }
			}
			return values;
		}
		static JsonElement Box<T>(T v) { return JsonSerializer.SerializeToElement(v); }

		public static void SetInt(string key, int v) { Values()[key] = Box(v); }
		public static void SetFloat(string key, float v) { Values()[key] = Box(v); }
		public static void SetString(string key, string v) { Values()[key] = Box(v ?? ""); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int def)
		{
			JsonElement e;
			int i;
			return Values().TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out i) ? i : def;
		}
		public static float GetFloat(string key, float def)
		{
			JsonElement e;
			return Values().TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : def;
		}
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string def)
		{
			JsonElement e;
			return Values().TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : def;
		}
		public static bool HasKey(string key) { return Values().ContainsKey(key); }
		public static void DeleteKey(string key) { Values().Remove(key); }
		public static void Save()
		{
			string dir = Path.GetDirectoryName(file);
			if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
			File.WriteAllText(file, JsonSerializer.Serialize(Values()));
		}
	}
}
