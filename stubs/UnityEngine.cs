// Stand-in for the Unity engine's API (UnityEngine), which can't be had on these machines: only the
// members the ad layer calls, with the frame loop played by Engine (Engine.cs) in simulated time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;

		/// <summary>
		/// As in Unity, a destroyed object counts as false.
		/// </summary>
		public static implicit operator bool(Object exists)
		{
			return (object)exists != null && !exists.destroyed;
		}

		/// <summary>
		/// The stand-in has no scenes to load, so every object already outlives them.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
		}
	}

	public class GameObject : Object
	{
		public readonly string name;
		internal readonly List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			Engine.objects.Add(this);
		}

		public T AddComponent<T>() where T : Component
		{
			T component = (T)Activator.CreateInstance(typeof(T), true);
			component.gameObject = this;
			components.Add(component);
			return component;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
	}

	public class Behaviour : Component
	{
	}

	public class MonoBehaviour : Behaviour
	{
		internal readonly List<KeyValuePair<string, float>> invokes = new List<KeyValuePair<string, float>>();
		internal readonly List<KeyValuePair<IEnumerator, float>> coroutines = new List<KeyValuePair<IEnumerator, float>>();

		/// <summary>
		/// Runs the routine at once up to its first yield, as Unity does; Engine resumes it.
		/// </summary>
		public void StartCoroutine(IEnumerator routine)
		{
			Resume(routine);
		}

		internal void Resume(IEnumerator routine)
		{
			if (routine.MoveNext()) {
				WaitForSeconds wait = routine.Current as WaitForSeconds;
				coroutines.Add(new KeyValuePair<IEnumerator, float>(routine, Time.time + ((wait != null) ? wait.seconds : Time.deltaTime)));
			}
		}

		public void Invoke(string methodName, float time)
		{
			invokes.Add(new KeyValuePair<string, float>(methodName, Time.time + time));
		}

		public bool IsInvoking(string methodName)
		{
			return invokes.Exists(i => i.Key == methodName);
		}

		/// <summary>
		/// Calls a parameterless method by name, as Unity's messages do: found on the component's
		/// type or its base types, private ones included; a missing one is skipped.
		/// </summary>
		internal void SendMessage(string methodName)
		{
			for (Type type = GetType(); type != null; type = type.BaseType) {
				MethodInfo method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (method != null) {
					method.Invoke(this, null);
					return;
				}
			}
		}
	}

	public class WaitForSeconds
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public static class Time
	{
		/// <summary>
		/// Fixed frame length; 1/64 s adds up without rounding, so delays land on whole frames.
		/// </summary>
		public static float deltaTime { get { return 1f / 64f; } }

		public static float time { get; internal set; }
	}

	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public static class Mathf
	{
		public static bool Approximately(float a, float b)
		{
			return Math.Abs(a - b) <= 1e-6f * Math.Max(1f, Math.Max(Math.Abs(a), Math.Abs(b)));
		}

		public static float Sqrt(float f)
		{
			return MathF.Sqrt(f);
		}

		public static float Pow(float f, float p)
		{
			return MathF.Pow(f, p);
		}
	}

	/// <summary>
	/// The device's screen, which a caller sets; a dpi of 0 is a screen that reports none.
	/// </summary>
	public static class Screen
	{
		public static int width { get; set; }
		public static int height { get; set; }
		public static float dpi { get; set; }
	}

	/// <summary>
	/// Saved to a file in the working directory, and read back from it by the next run.
	/// </summary>
	public static class PlayerPrefs
	{
		private const string path = "PlayerPrefs.json";
		private static Dictionary<string, string> values = File.Exists(path)
			? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
			: new Dictionary<string, string>();

		public static string GetString(string key)
		{
			string value;
			return values.TryGetValue(key, out value) ? value : "";
		}

		public static void SetString(string key, string value)
		{
			values[key] = value;
		}

		public static bool HasKey(string key)
		{
			return values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			values.Remove(key);
		}

		public static void Save()
		{
			File.WriteAllText(path, JsonSerializer.Serialize(values));
		}
	}

	public enum NetworkReachability
	{
		NotReachable,
		ReachableViaLocalAreaNetwork
	}

	public static class Application
	{
		/// <summary>
		/// Read from the machine's network interfaces.
		/// </summary>
		public static NetworkReachability internetReachability
		{
			get {
				return NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
			}
		}
	}
}
