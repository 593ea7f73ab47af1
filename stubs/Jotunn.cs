// A small working replacement for Jotunn, the Valheim modding library: only the members that Simple Meads calls.
// Its managers keep what a mod registers, so that the host can read it back; RenderManager is a plain stand-in, as no renderer runs here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn {
	public static class Main {
		public const string ModGuid = "com.jotunn.jotunn";
	}
}

namespace Jotunn.Utils {
	public enum CompatibilityLevel {
		NotEnforced
	}

	public enum VersionStrictness {
		Minor
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class NetworkCompatibilityAttribute : Attribute {
		/// <summary>
		/// Both arguments are ignored in this stub, whereas Jotunn records them and checks the
		/// mod's version against the server's when a player connects.
		/// </summary>
		public NetworkCompatibilityAttribute(CompatibilityLevel enforce, VersionStrictness strictness) {
		}
	}

	public static class AssetUtils {
		public static AssetBundle LoadAssetBundleFromResources(string bundleName, Assembly resourceAssembly) {
			string resource = resourceAssembly.GetManifestResourceNames().FirstOrDefault(name => name.EndsWith(bundleName));
			return resource == null ? null : AssetBundle.LoadFromStream(resourceAssembly.GetManifestResourceStream(resource));
		}
	}
}

namespace Jotunn.Extensions {
	public static class StringExtensions {
		// FNV-1a over the string's characters: the same number on every run.
		public static int GetStableHashCode(this string str) {
			// This is not the game's own stable hash, so a hash taken here matches only other
			// hashes taken with this method.
			uint hash = 2166136261;
			foreach (char c in str) {
				hash = (hash ^ c) * 16777619u;
			}
			return (int)hash;
		}
	}
}

namespace Jotunn.Configs {
	public class RecipeConfig {
		public string CraftingStation { get; set; }
		public string Item { get; set; }
		public List<RequirementConfig> Requirements { get; } = new List<RequirementConfig>();
		public void AddRequirement(RequirementConfig requirementConfig) => Requirements.Add(requirementConfig);
	}

	public class RequirementConfig {
		public RequirementConfig(string item, int amount) {
			Item = item;
			Amount = amount;
		}
		public string Item { get; }
		public int Amount { get; }
	}

	public class FermenterConversionConfig {
		public string FromItem { get; set; }
		public string ToItem { get; set; }
		public int ProducedItems { get; set; }
	}

	public class ConfigurationManagerAttributes {
		public bool IsAdminOnly;
	}
}

namespace Jotunn.Entities {
	public class CustomItem {
		/// <summary>
		/// fixReference is ignored in this stub, whereas Jotunn uses it to replace the prefab's
		/// mock references with the game's real objects.
		/// </summary>
		public CustomItem(GameObject prefab, bool fixReference) {
			ItemPrefab = prefab;
			ItemDrop = prefab.GetComponent<ItemDrop>();
		}
		public GameObject ItemPrefab { get; }
		public ItemDrop ItemDrop { get; }
	}

	public class CustomStatusEffect {
		public CustomStatusEffect(StatusEffect statusEffect, bool fixReference) {
			StatusEffect = statusEffect;
		}
		public StatusEffect StatusEffect { get; }
	}

	public class CustomRecipe {
		public CustomRecipe(RecipeConfig recipeConfig) {
			Recipe = recipeConfig;
		}
		public RecipeConfig Recipe { get; }
	}

	public class CustomItemConversion {
		public CustomItemConversion(FermenterConversionConfig config) {
			Config = config;
		}
		public FermenterConversionConfig Config { get; }
	}

	public class CustomLocalization {
		private readonly Dictionary<string, Dictionary<string, string>> translations = new Dictionary<string, Dictionary<string, string>>();

		public void AddTranslation(string language, Dictionary<string, string> tokens) {
			if (!translations.TryGetValue(language, out Dictionary<string, string> known)) {
				known = translations[language] = new Dictionary<string, string>();
			}
			foreach (KeyValuePair<string, string> token in tokens) {
				known[token.Key] = token.Value;
			}
		}
		// The text of the key in that language, else null.
		public string TryTranslate(string language, string key) {
			return translations.TryGetValue(language, out Dictionary<string, string> known) && known.TryGetValue(key, out string text) ? text : null;
		}
	}
}

namespace Jotunn.Managers {
	public class ItemManager {
		public static ItemManager Instance { get; } = new ItemManager();
		public List<CustomItem> Items { get; } = new List<CustomItem>();
		public List<CustomStatusEffect> StatusEffects { get; } = new List<CustomStatusEffect>();
		public List<CustomRecipe> Recipes { get; } = new List<CustomRecipe>();
		public List<CustomItemConversion> ItemConversions { get; } = new List<CustomItemConversion>();

		/// <summary>
		/// No null, duplicate or validity check is made in this stub, whereas Jotunn logs a warning
		/// and rejects such an item.
		/// </summary>
		public void AddItem(CustomItem customItem) => Items.Add(customItem);
		public void AddStatusEffect(CustomStatusEffect customStatusEffect) {
			StatusEffects.Add(customStatusEffect);
			// The effect goes into ObjectDB at once in this stub, whereas Jotunn adds custom
			// status effects to ObjectDB only when the game's ObjectDB wakes.
			ObjectDB.instance.m_StatusEffects.Add(customStatusEffect.StatusEffect);
		}
		public void AddRecipe(CustomRecipe customRecipe) => Recipes.Add(customRecipe);
		public void AddItemConversion(CustomItemConversion customItemConversion) => ItemConversions.Add(customItemConversion);
	}

	public static class PrefabManager {
		public static event Action OnPrefabsRegistered;

		// Raised by the host once the game's prefabs are in.
		public static void InvokeOnPrefabsRegistered() => OnPrefabsRegistered?.Invoke();

		public static class Cache {
			/// <summary>
			/// Only prefabs that a mod registered through ItemManager are searched in this stub,
			/// whereas Jotunn's cache also holds the game's own prefabs.
			/// </summary>
			public static T GetPrefab<T>(string name) where T : UnityEngine.Object {
				IEnumerable<UnityEngine.Object> prefabs = ItemManager.Instance.Items.Select(item => item.ItemPrefab);
				return prefabs.Concat(ItemManager.Instance.StatusEffects.Select(effect => effect.StatusEffect)).OfType<T>().FirstOrDefault(prefab => prefab.name == name);
			}
		}
	}

	public class LocalizationManager {
		private readonly CustomLocalization localization = new CustomLocalization();

		public static LocalizationManager Instance { get; } = new LocalizationManager();
		public CustomLocalization GetLocalization() => localization;
	}

	// A plain stand-in: no renderer runs here, so a render is a new blank Sprite named after its target.
	public class RenderManager {
		public static readonly Quaternion IsometricRotation = Quaternion.Euler(30f, 45f, 0f);
		public static RenderManager Instance { get; } = new RenderManager();

		public Sprite Render(RenderRequest renderRequest) => new Sprite { name = renderRequest.Target.name };

		public class RenderRequest {
			public RenderRequest(GameObject target) {
				Target = target;
			}
			public GameObject Target { get; }
			public int Width { get; set; }
			public int Height { get; set; }
			public Quaternion Rotation { get; set; }
		}
	}
}
