// A plain stand-in for the Unity engine: only the members that Simple Meads and the other stand-ins call.
// There is no scene, frame loop or renderer: a GameObject keeps its components in a list, and a coroutine runs through at once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public string name { get; set; }

		// Calls a Unity message (Awake, OnEnable) where the object's class declares one, whatever its access.
		internal static void SendMessage(object target, string message) {
			for (Type type = target.GetType(); type != null; type = type.BaseType) {
				MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (method != null) {
					method.Invoke(target, null);
					return;
				}
			}
		}
	}

	public class ScriptableObject : Object {
	}

	public class GameObject : Object {
		private readonly List<Component> components = new List<Component>();

		public GameObject(string name) {
			this.name = name;
			AddComponent<Transform>();
		}
		public Transform transform => GetComponent<Transform>();
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type) {
			Component component = (Component)Activator.CreateInstance(type, true);
			component.name = name;
			component.gameObject = this;
			components.Add(component);
			SendMessage(component, "Awake");
			return component;
		}
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		// This stand-in keeps no hierarchy: the object's own components are searched.
		public T GetComponentInChildren<T>() => gameObject.GetComponent<T>();
	}

	public class Transform : Component {
	}

	public class MonoBehaviour : Component {
		// Runs the routine through to its end at once: each yield stands for one frame.
		public void StartCoroutine(IEnumerator routine) {
			while (routine.MoveNext()) {
			}
		}
	}

	public class Animator : Component {
		public float speed = 1f;
	}

	public class Sprite : Object {
	}

	// Reads the plain text placeholder of a bundle: one asset a line, "name Type [Component ...] [field=value ...]".
	public class AssetBundle : Object {
		private readonly Dictionary<string, string[]> lines = new Dictionary<string, string[]>();
		private readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

		public static AssetBundle LoadFromStream(Stream stream) {
			AssetBundle bundle = new AssetBundle();
			using StreamReader reader = new StreamReader(stream);
			for (string line = reader.ReadLine(); line != null; line = reader.ReadLine()) {
				string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				if (words.Length > 1 && !words[0].StartsWith("#")) {
					bundle.lines[words[0]] = words;
				}
			}
			return bundle;
		}
		public T LoadAsset<T>(string name) where T : Object {
			if (!assets.TryGetValue(name, out Object asset) && lines.TryGetValue(name, out string[] words)) {
				asset = assets[name] = Create(words);
			}
			return asset as T;
		}
		private static Object Create(string[] words) {
			Type type = FindType(words[1]);
			Object asset = type == typeof(GameObject) ? new GameObject(words[0]) : (Object)Activator.CreateInstance(type, true);
			asset.name = words[0];
			foreach (string word in words.Skip(2)) {
				string[] field = word.Split('=', 2);
				if (field.Length == 1) {
					((GameObject)asset).AddComponent(FindType(word));
				} else {
					FieldInfo info = type.GetField(field[0], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					info.SetValue(asset, Convert.ChangeType(field[1], info.FieldType, CultureInfo.InvariantCulture));
				}
			}
			SendMessage(asset, "OnEnable");
			return asset;
		}
		// Finds a class by its name in the loaded assemblies written against this engine, the mod's own included.
		private static Type FindType(string name) {
			string engine = typeof(Object).Assembly.GetName().Name;
			return AppDomain.CurrentDomain.GetAssemblies()
				.Where(assembly => !assembly.IsDynamic && (assembly == typeof(Object).Assembly || assembly.GetReferencedAssemblies().Any(reference => reference.Name == engine)))
				.SelectMany(assembly => assembly.GetTypes())
				.First(type => type.Name == name && typeof(Object).IsAssignableFrom(type));
		}
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3(float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}

	public struct Quaternion {
		private System.Numerics.Quaternion value;

		// Unity's order: z, then x, then y, in degrees.
		public static Quaternion Euler(float x, float y, float z) {
			return new Quaternion { value = System.Numerics.Quaternion.CreateFromYawPitchRoll(y * MathF.PI / 180f, x * MathF.PI / 180f, z * MathF.PI / 180f) };
		}
		public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion { value = a.value * b.value };
	}

	public static class Debug {
		public static void Log(object message) => Console.WriteLine(message);
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HeaderAttribute : Attribute {
		public HeaderAttribute(string header) {
		}
	}

	public static class Time {
		public static float fixedDeltaTime = 0.02f;
	}
}
