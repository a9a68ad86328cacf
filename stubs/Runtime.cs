// Stand-in for Unity's runtime services (Time, Input, Debug, Application, Screen, PlayerPrefs,
// AudioSettings, GUI): only the members the game's scripts call. Values are fed by UnityStandIn.Engine.
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float timeScale { get; set; } = 1;
	}

	public enum KeyCode { A, D, E, F, G, H, J, K, S, T, U, W, X, Y, Z }

	public class Gyroscope
	{
		public bool enabled;
		public Vector3 userAcceleration;
	}

	public static class Input
	{
		internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		public static Vector3 acceleration;
		public static Gyroscope gyro = new Gyroscope();

		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return up.Contains(key); }

		/// <summary>
		/// An axis that was never set gives 0 here; Unity throws for an axis that is not set up.
		/// </summary>
		public static float GetAxis(string axisName)
		{
			float v;
			return axes.TryGetValue(axisName, out v) ? v : 0;
		}
	}

	public enum LogType { Log, Exception }

	public enum RuntimePlatform { Android, IPhonePlayer, LinuxPlayer }

	public static class Debug
	{
		public static void Log(object message)
		{
			Write(message == null ? "Null" : message.ToString(), "", LogType.Log);
		}

		internal static void Write(string message, string stackTrace, LogType type)
		{
			Console.WriteLine(message);
			Application.Raise(message, stackTrace, type);
		}
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

		internal static void Raise(string condition, string stackTrace, LogType type)
		{
			LogCallback handlers = logMessageReceived;
			if (handlers != null) handlers(condition, stackTrace, type);
		}
	}

	public static class Screen
	{
		public static int width = 800, height = 600;
	}

	public static class PlayerPrefs
	{
		static readonly Dictionary<string, string> strings = new Dictionary<string, string>();
		static readonly Dictionary<string, int> ints = new Dictionary<string, int>();

		public static string GetString(string key)
		{
			string v;
			return strings.TryGetValue(key, out v) ? v : "";
		}

		public static int GetInt(string key)
		{
			int v;
			return ints.TryGetValue(key, out v) ? v : 0;
		}

		public static void SetString(string key, string value) { strings[key] = value; }
		public static void SetInt(string key, int value) { ints[key] = value; }
		// Kept in memory only, so there is nothing to write.
		public static void Save() { }
	}

	public static class AudioSettings
	{
		public static int outputSampleRate { get { return 44100; } }
	}

	public enum TextAnchor { UpperLeft }

	public class GUIStyleState
	{
		public Color textColor;
	}

	public class GUIStyle
	{
		public TextAnchor alignment;
		public int fontSize;
		public GUIStyleState normal = new GUIStyleState();
	}

	public class GUISkin : Object { }

	public static class GUI
	{
		public static void Label(Rect position, string text, GUIStyle style)
		{
			Engine.AddLabel(position, text);
		}
	}
}
