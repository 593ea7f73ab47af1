// A small working replacement for BepInEx's plug-in base and configuration: only the members that Simple Meads calls.
// A plug-in's settings are kept in BepInEx/config/<GUID>.cfg under the current folder, which a player can edit between runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx {
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPluginAttribute : Attribute {
		/// <summary>
		/// The version argument is dropped in this stub, whereas BepInEx's attribute keeps it as a
		/// Version property.
		/// </summary>
		public BepInPluginAttribute(string GUID, string Name, string Version) {
			this.GUID = GUID;
			this.Name = Name;
		}
		public string GUID { get; }
		public string Name { get; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class BepInDependencyAttribute : Attribute {
		/// <summary>
		/// The dependency GUID is ignored in this stub, whereas BepInEx stores it and uses it to
		/// load plug-ins in dependency order.
		/// </summary>
		public BepInDependencyAttribute(string DependencyGUID) {
		}
	}

	public abstract class BaseUnityPlugin : MonoBehaviour {
		protected BaseUnityPlugin() {
			BepInPluginAttribute info = GetType().GetCustomAttribute<BepInPluginAttribute>();
			Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
			Logger = new ManualLogSource(info.Name);
		}
		public ConfigFile Config { get; }
		public ManualLogSource Logger { get; }
	}
}

namespace BepInEx.Logging {
	public class ManualLogSource {
		private readonly string sourceName;

		public ManualLogSource(string sourceName) {
			this.sourceName = sourceName;
		}
		public void LogWarning(object data) => Console.WriteLine($"[Warning:{sourceName}] {data}");
	}
}

namespace BepInEx.Configuration {
	public class ConfigFile {
		private readonly string path;
		private readonly Dictionary<string, string> saved = new Dictionary<string, string>();
		private readonly Dictionary<string, ConfigEntryBase> entries = new Dictionary<string, ConfigEntryBase>();

		public ConfigFile(string path) {
			this.path = path;
			if (!File.Exists(path)) {
				return;
			}
			string section = "";
			foreach (string line in File.ReadAllLines(path).Select(line => line.Trim())) {
				if (line.StartsWith("[") && line.EndsWith("]")) {
					section = line[1..^1];
				} else if (!line.StartsWith("#") && line.Contains('=')) {
					string[] pair = line.Split('=', 2);
					saved[section + "\n" + pair[0].Trim()] = pair[1].Trim();
				}
			}
		}
		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription description) {
			string id = section + "\n" + key;
			if (entries.TryGetValue(id, out ConfigEntryBase bound)) {
				return (ConfigEntry<T>)bound;
			}
			ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
			entries[id] = entry;
			if (saved.TryGetValue(id, out string text)) {
				try {
					entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
				} catch (FormatException) {
				} catch (OverflowException) {
				}
			}
			Save();
			return entry;
		}
		internal void Save() {
			StringBuilder text = new StringBuilder();
			foreach (IGrouping<string, ConfigEntryBase> section in entries.Values.GroupBy(entry => entry.Section)) {
				text.AppendLine($"[{section.Key}]").AppendLine();
				foreach (ConfigEntryBase entry in section) {
					// Only the description line is written here, whereas BepInEx also writes the
					// setting's type, its default value and its acceptable values as # lines.
					text.AppendLine("## " + entry.Description.Description);
					text.AppendLine($"{entry.Key} = {Convert.ToString(entry.BoxedValue, CultureInfo.InvariantCulture)}").AppendLine();
				}
			}
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text.ToString());
		}
	}

	public abstract class ConfigEntryBase {
		protected ConfigEntryBase(ConfigFile file, string section, string key, ConfigDescription description) {
			File = file;
			Section = section;
			Key = key;
			Description = description;
		}
		public ConfigFile File { get; }
		public string Section { get; }
		public string Key { get; }
		public ConfigDescription Description { get; }
		public abstract object BoxedValue { get; }
	}

	public sealed class ConfigEntry<T> : ConfigEntryBase {
		private T value;

		internal ConfigEntry(ConfigFile file, string section, string key, T defaultValue, ConfigDescription description) : base(file, section, key, description) {
			value = Clamp(defaultValue);
		}
		public event EventHandler SettingChanged;
		public override object BoxedValue => value;
		public T Value {
			get => value;
			set {
				T clamped = Clamp(value);
				if (EqualityComparer<T>.Default.Equals(clamped, this.value)) {
					return;
				}
				this.value = clamped;
				File.Save();
				SettingChanged?.Invoke(this, EventArgs.Empty);
			}
		}
		private T Clamp(T value) => Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
	}

	public class ConfigDescription {
		/// <summary>
		/// The tags are dropped in this stub, whereas BepInEx keeps them in the description's Tags
		/// property.
		/// </summary>
		public ConfigDescription(string description, AcceptableValueBase acceptableValues, params object[] tags) {
			Description = description;
			AcceptableValues = acceptableValues;
		}
		public string Description { get; }
		public AcceptableValueBase AcceptableValues { get; }
	}

	public abstract class AcceptableValueBase {
		public abstract object Clamp(object value);
	}

	public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable {
		private readonly T minValue, maxValue;

		/// <summary>
		/// The bounds are not checked in this stub, whereas BepInEx throws an ArgumentException
		/// when minValue is not lower than maxValue.
		/// </summary>
		public AcceptableValueRange(T minValue, T maxValue) {
			this.minValue = minValue;
			this.maxValue = maxValue;
		}
		public override object Clamp(object value) {
			if (minValue.CompareTo(value) > 0) {
				return minValue;
			}
			return maxValue.CompareTo(value) < 0 ? maxValue : value;
		}
	}
}
