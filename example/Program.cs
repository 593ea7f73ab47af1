using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BepInEx;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using UnityEngine;

// The start: does for Simple Meads what BepInEx, Jotunn and the game do, in the order they do it.
// Arguments: a status effect's name gives it to the player, a number runs that many seconds of game time.
public static class Program {
	/// <summary>
	/// Single throws unless exactly one type in SimpleMeads carries [BepInPlugin], so a second
	/// plugin class would stop the load here.
	/// </summary>
	public static BaseUnityPlugin LoadMod() {
		// As BepInEx's loader: the class marked [BepInPlugin] becomes a component, so its Awake runs.
		Type pluginType = Assembly.Load("SimpleMeads").GetTypes().Single(type => type.GetCustomAttribute<BepInPluginAttribute>() != null);
		BaseUnityPlugin plugin = (BaseUnityPlugin)new GameObject("BepInEx_Manager").AddComponent(pluginType);
		// As the game: its own status effects.
		ObjectDB.instance.m_StatusEffects.Add(new SE_Rested { name = "Rested", m_ttl = 480f });
		// Rested and Wet go in before the prefabs-registered event fires, so anything that event
		// runs can find them in ObjectDB.
		ObjectDB.instance.m_StatusEffects.Add(new StatusEffect { name = "Wet", m_ttl = 120f });
		// As Jotunn: the game's prefabs are in.
		PrefabManager.InvokeOnPrefabsRegistered();
		return plugin;
	}

	// As the game: a player carrying copper ore, which is not teleportable.
	public static Player CreatePlayer() {
		GameObject gameObject = new GameObject("Player");
		Player player = gameObject.AddComponent<Player>();
		gameObject.AddComponent<Animator>();
		gameObject.AddComponent<CharacterAnimEvent>();
		gameObject.AddComponent<VisEquipment>().m_rightHand = new GameObject("RightHand").transform;
		ItemDrop.ItemData ore = new ItemDrop.ItemData();
		ore.m_shared.m_name = "CopperOre";
		ore.m_shared.m_teleportable = false;
		player.m_inventory.Add(ore);
		return player;
	}

	public static void Main(string[] args) {
		LoadMod();
		foreach (CustomItem item in ItemManager.Instance.Items) {
			// Indexing the first icon throws for an item registered without one.
			Console.WriteLine($"item {item.ItemPrefab.name}, icon {item.ItemDrop.m_itemData.m_shared.m_icons[0].name}");
		}
		foreach (CustomStatusEffect effect in ItemManager.Instance.StatusEffects) {
			Console.WriteLine($"status effect {effect.StatusEffect.name}, ttl {effect.StatusEffect.m_ttl} s");
		}
		foreach (CustomRecipe recipe in ItemManager.Instance.Recipes) {
			Console.WriteLine($"recipe at {recipe.Recipe.CraftingStation}: {recipe.Recipe.Item} from {string.Join(", ", recipe.Recipe.Requirements.Select(requirement => $"{requirement.Amount} {requirement.Item}"))}");
		}
		foreach (CustomItemConversion conversion in ItemManager.Instance.ItemConversions) {
			Console.WriteLine($"fermenter: {conversion.Config.FromItem} -> {conversion.Config.ProducedItems} {conversion.Config.ToItem}");
		}
		Console.WriteLine("Lingering Health: " + LocalizationManager.Instance.GetLocalization().TryTranslate("English", "sm_greater_health_effect_tooltip"));

		Player player = CreatePlayer();
		foreach (string arg in args) {
			// Invariant culture makes "1.5" mean one and a half seconds on any locale; an argument
			// that parses as a number is never taken as an effect name.
			if (float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)) {
				// Seconds become whole fixed steps: with a 0.02 s step, 10 gives 500 calls and
				// 0.01 rounds to none; zero or negative runs nothing.
				for (int step = (int)MathF.Round(seconds / Time.fixedDeltaTime); step > 0; step--) {
					player.FixedUpdate();
				}
			} else {
				// Effects are looked up by the stable hash of their name, so the argument must
				// match the name exactly.
				player.GetSEMan().AddStatusEffect(arg.GetStableHashCode());
			}
		}
		foreach (StatusEffect effect in player.GetSEMan().GetStatusEffects()) {
			Console.WriteLine($"active {effect.name}, {effect.GetRemaningTime():0.##} s left");
		}
		Console.WriteLine($"teleportable with ore: {player.IsTeleportable()}");
		Console.WriteLine($"hard death: {player.HardDeath()}");
		player.OnSwimming(new Vector3(0f, 0f, 1f), Time.fixedDeltaTime);
		Console.WriteLine($"swim speed: {player.m_swimSpeed}");
		player.GetComponent<CharacterAnimEvent>().CustomFixedUpdate(Time.fixedDeltaTime);
		Console.WriteLine($"attack animation speed: {player.GetComponent<Animator>().speed}, stamina: {player.m_stamina}");
		float noise = 10f;
		// The step starts at 10, so the printed value shows what the active effects make of it.
		player.GetSEMan().ModifyNoise(10f, ref noise);
		Console.WriteLine($"noise of a step of 10: {noise}");
	}
}
