// Stand-in for Unity's engine, which these machines lack: time, screen, application, debug output
// and input, as the host feeds them.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { WindowsPlayer, IPhonePlayer }
	public enum KeyCode { Return, Escape }
	public enum TouchPhase { Began, Moved, Ended, Canceled }

	public static class Time
	{
		internal static float s_time, s_deltaTime;
		internal static int s_frameCount;

		public static float timeScale = 1;
		public static float time { get { return s_time; } }
		public static float deltaTime { get { return s_deltaTime; } }
		public static int frameCount { get { return s_frameCount; } }
	}

	public static class Screen
	{
		public static int width { get { return 1024; } }
		public static int height { get { return 768; } }
	}

	public class AsyncOperation
	{
	}

	public static class Application
	{
		/// <summary>A folder under the user's home, or the one that PERSISTENT_DATA_PATH names.</summary>
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path))
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".config", "unity3d", "Player");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static bool isEditor { get { return Host.Editor; } }
		public static bool isPlaying { get { return true; } }
		public static RuntimePlatform platform { get { return Host.IPhone ? RuntimePlatform.IPhonePlayer : RuntimePlatform.WindowsPlayer; } }
		public static string loadedLevelName { get { return Host.s_loadedLevel; } }

		// There is no browser: the address is printed.
		public static void OpenURL(string url) { Host.Print("OpenURL: " + url); }

		// The level loads at the end of the frame.
		public static AsyncOperation LoadLevelAsync(string levelName)
		{
			Host.RequestLevel(levelName);
			return new AsyncOperation();
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Host.Print(message.ToString()); }
		public static void LogWarning(object message) { Host.Print("Warning: " + message); }

		public static void LogError(object message)
		{
			Host.Errors++;
			Host.Print("Error: " + message);
		}
	}

	/// <summary>Editor drawing; the editor's scene view is not rebuilt, and these are never called.</summary>
	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	public struct Touch
	{
		public int fingerId { get; internal set; }
		public Vector2 position { get; internal set; }
		public Vector2 deltaPosition { get; internal set; }
		public float deltaTime { get; internal set; }
		public int tapCount { get; internal set; }
		public TouchPhase phase { get; internal set; }
	}

	public static class Input
	{
		internal static bool s_down, s_held, s_up;
		internal static Vector3 s_mousePosition;
		internal static HashSet<KeyCode> s_keys = new HashSet<KeyCode>();
		internal static string s_inputString = string.Empty;
		internal static Touch[] s_touches = new Touch[0];

		public static Vector3 mousePosition { get { return s_mousePosition; } }
		public static bool GetMouseButtonDown(int button) { return button == 0 && s_down; }
		public static bool GetMouseButton(int button) { return button == 0 && s_held; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && s_up; }
		public static bool GetKeyDown(KeyCode key) { return s_keys.Contains(key); }
		public static bool anyKeyDown { get { return s_keys.Count > 0 || s_inputString.Length > 0 || s_down; } }
		public static string inputString { get { return s_inputString; } }
		public static Touch[] touches { get { return s_touches; } }

		// On an iPhone the press is a touch of finger 0, which also moves and presses the mouse.
		internal static void Press(Vector3 position, TouchPhase phase)
		{
			s_down = phase == TouchPhase.Began;
			s_held = s_down;
			s_up = !s_down;
			s_mousePosition = position;
			if (Host.IPhone)
				s_touches = new Touch[] { new Touch { fingerId = 0, position = position, tapCount = 1, phase = phase } };
		}

		internal static void EndFrame()
		{
			s_down = s_up = false;
			s_keys.Clear();
			s_inputString = string.Empty;
			s_touches = new Touch[0];
		}
	}
}
