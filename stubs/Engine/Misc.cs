// Stand-in for Unity's static services: Debug, Time, Application, PlayerPrefs, Screen, Input,
// Handheld, the Android bridge, SceneManager and the EventSystem.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Debug
	{
		private static void Write(string line)
		{
			Player.Log.Add(line);
			if (Player.Echo) Console.WriteLine(line);
		}
		public static void Log(object message) { Write(message?.ToString() ?? "Null"); }
		public static void LogWarning(object message) { Write("Warning: " + message); }
		public static void LogError(object message) { Write("Error: " + message); }
		public static void LogException(Exception e) { Write("Exception: " + e); }
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
	}

	public static class Application
	{
		/// <summary>The device's data folder; the host sets it.</summary>
		public static string persistentDataPath = Path.Combine(Path.GetTempPath(), "app-data");
		/// <summary>The addresses that OpenURL was asked to open, in order.</summary>
		public static readonly List<string> OpenedUrls = new List<string>();

		public static void OpenURL(string url)
		{
			OpenedUrls.Add(url);
			Debug.Log("OpenURL: " + url);
		}
	}

	public static class PlayerPrefs
	{
		private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

		internal static void Clear() { values.Clear(); }
		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static void DeleteKey(string key) { values.Remove(key); }
		public static void DeleteAll() { values.Clear(); }
		public static int GetInt(string key, int defaultValue = 0) { return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
		public static void SetInt(string key, int value) { values[key] = value; }
		public static void SetString(string key, string value) { values[key] = value; }

		/// <summary>Writes the preferences to a file in the data folder.</summary>
		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllLines(Path.Combine(Application.persistentDataPath, "playerprefs.txt"), values.Select(p => p.Key + "=" + p.Value));
		}
	}

	public static class Screen
	{
		public static int width = 1080;
		public static int height = 1920;
	}

	public enum KeyCode { None = 0, E = 101 }

	public struct Touch
	{
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
	}

	/// <summary>Input as the host presses it: keys held and released, and touches, for the frames to come.</summary>
	public static class Input
	{
		private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), released = new HashSet<KeyCode>();
		private static readonly HashSet<KeyCode> releaseNext = new HashSet<KeyCode>();
		public static readonly List<Touch> touches = new List<Touch>();

		/// <summary>Presses a key; Release lets it go on the next frame.</summary>
		public static void Press(KeyCode key) { held.Add(key); }
		public static void Release(KeyCode key) { releaseNext.Add(key); }

		internal static void Reset() { held.Clear(); released.Clear(); releaseNext.Clear(); touches.Clear(); }
		internal static void BeginFrame()
		{
			released.Clear();
			foreach (KeyCode k in releaseNext) { held.Remove(k); released.Add(k); }
			releaseNext.Clear();
		}

		public static bool GetKey(KeyCode key) { return held.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return released.Contains(key); }
		public static int touchCount { get { return touches.Count; } }
		public static Touch GetTouch(int index) { return touches[index]; }
	}

	public static class Handheld
	{
		public static bool PlayFullScreenMovie(string path)
		{
			Debug.Log("PlayFullScreenMovie: " + path);
			return true;
		}
	}

	/// <summary>The Android bridge: no Android here, so every call answers the data folder.</summary>
	public class AndroidJavaObject
	{
		public ReturnType Call<ReturnType>(string methodName, params object[] args) { return (ReturnType)Answer(typeof(ReturnType)); }
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return (ReturnType)Answer(typeof(ReturnType)); }
		private static object Answer(Type t) { return t == typeof(string) ? Application.persistentDataPath : t == typeof(AndroidJavaObject) ? new AndroidJavaObject() : null; }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) { }
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		/// <summary>The scene the host has loaded, and the build indexes the scripts asked to load since.</summary>
		public static string ActiveSceneName = "Principal";
		public static readonly List<int> LoadedScenes = new List<int>();

		internal static void Reset() { LoadedScenes.Clear(); ActiveSceneName = "Principal"; }
		public static Scene GetActiveScene() { return new Scene { name = ActiveSceneName }; }
		public static void LoadScene(int sceneBuildIndex)
		{
			LoadedScenes.Add(sceneBuildIndex);
			Debug.Log("LoadScene: " + sceneBuildIndex);
		}
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem
	{
		public static EventSystem current { get; } = new EventSystem();
		public GameObject currentSelectedGameObject { get; set; }
	}
}
