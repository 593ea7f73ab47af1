/*
 * Simple Meads is loaded once through the example's Program.LoadMod. The tests then check what it
 * registered and how its status effects act on players built by Program.CreatePlayer. The Mod
 * helper keeps the single plugin behind a Lazy, so whichever test touches it first triggers
 * loading, and every test after that reads or changes the same managers, prefabs and settings.
 * Tests that change a setting set it back in a finally block, so the others still see the default.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SimpleMeads.Tests {
	// Harmony's patches and the managers are process-wide: the mod is loaded once a run, as the example's host does it, from a new config file.
	public static class Mod {
		public const string ConfigPath = "BepInEx/config/peldelia.SimpleMeads.cfg";
		private static readonly Lazy<BaseUnityPlugin> plugin = new Lazy<BaseUnityPlugin>(() => {
			// The old config file is deleted before loading, so the mod writes its defaults again
			// and the values asserted below cannot come from an earlier run.
			if (File.Exists(ConfigPath)) {
				File.Delete(ConfigPath);
			}
			return Program.LoadMod();
		});

		public static BaseUnityPlugin Plugin => plugin.Value;
		// Reaches a setting as an in-game config manager does, by binding its section and key again.
		public static ConfigEntry<T> Setting<T>(string section, string key) => Plugin.Config.Bind(section, key, default(T), new ConfigDescription("", null));
		public static Player PlayerWith(params string[] effects) {
			// Reading Plugin first makes sure the mod and the game's Rested and Wet effects are
			// registered before any effect is added by its name's stable hash.
			_ = Plugin;
			Player player = Program.CreatePlayer();
			foreach (string effect in effects) {
				player.GetSEMan().AddStatusEffect(effect.GetStableHashCode());
			}
			return player;
		}
		/// <summary>
		/// The cast throws if the player's effect is not a T. Tests change fields on the returned
		/// effect to move its clock or its settings.
		/// </summary>
		public static T Effect<T>(Player player, string name) where T : StatusEffect => (T)player.GetSEMan().GetStatusEffect(name.GetStableHashCode());
	}

	public class LoadingTests {
		[Fact]
		public void RegistersMeadsEffectsRecipesConversionsStringsAndSettings() {
			_ = Mod.Plugin;
			ItemManager manager = ItemManager.Instance;
			// The indexes used below, recipe 0 and conversion 7, depend on the order in which the
			// mod registers them.
			Assert.Equal((22, 12, 11, 11), (manager.Items.Count, manager.StatusEffects.Count, manager.Recipes.Count, manager.ItemConversions.Count));
			RecipeConfig recipe = manager.Recipes[0].Recipe;
			Assert.Equal(("piece_cauldron", "sm_base_greaterhealth"), (recipe.CraftingStation, recipe.Item));
			Assert.Equal(new[] { "20 Honey", "10 Bloodbag", "10 Onion", "6 FreezeGland" }, recipe.Requirements.Select(requirement => $"{requirement.Amount} {requirement.Item}"));
			FermenterConversionConfig conversion = manager.ItemConversions[7].Config;
			Assert.Equal(("sm_base_silent", 6, "sm_silent"), (conversion.FromItem, conversion.ProducedItems, conversion.ToItem));
			Assert.Equal("Restores 4 health every 10 seconds for 300 seconds.", LocalizationManager.Instance.GetLocalization().TryTranslate("English", "sm_greater_health_effect_tooltip"));
			// Each "key = value" line in the freshly written file is one setting, so this counts
			// the settings the load bound.
			Assert.Equal(20, File.ReadLines(Mod.ConfigPath).Count(line => line.Contains(" = ")));
		}
	}

	public class PrefabsRegisteredTests {
		[Fact]
		public void SettingsReachTheEffectsAndLaterChangesFollow() {
			_ = Mod.Plugin;
			SE_Stats health = PrefabManager.Cache.GetPrefab<SE_Stats>("SM_Health_Greater");
			Assert.Equal((300f, 4f, 10f), (health.m_ttl, health.m_healthPerTick, health.m_tickInterval));
			ConfigEntry<int> duration = Mod.Setting<int>("Greater Health", "LingeringHealthDuration");
			// Changing the setting after load is expected to reach the already cached prefab, so
			// the mod must follow setting changes and not only read them at load.
			duration.Value = 100;
			try {
				Assert.Equal(100f, health.m_ttl);
			} finally {
				duration.Value = 300;
			}
		}

		[Fact]
		public void SilentButDeadlyIsTheSilentRunningScriptLastingSBDDuration() {
			_ = Mod.Plugin;
			SE_Stats silent = PrefabManager.Cache.GetPrefab<SE_Stats>("SM_Noise_Reduction");
			// The prefab is fetched as SE_Stats, but the object itself must be the
			// SE_SilentRunning subclass.
			Assert.IsType<SE_SilentRunning>(silent);
			Assert.Equal(Mod.Setting<int>("Silent But Deadly", "SBDDuration").Value, silent.m_ttl);
		}

		[Fact]
		public void EachMeadCarriesItsRenderedIcon() {
			_ = Mod.Plugin;
			// Only the first eleven items are checked, on the expectation that the meads come
			// first among the 22.
			foreach (CustomItem mead in ItemManager.Instance.Items.Take(11)) {
				Assert.Equal(mead.ItemPrefab.name, mead.ItemDrop.m_itemData.m_shared.m_icons[0].name);
			}
		}
	}

	public class EffectTests {
		[Fact]
		public void MinersDelightTeleportsOre() {
			// A plain player fails because CreatePlayer gives it copper ore, which is not
			// teleportable.
			Assert.False(Mod.PlayerWith().IsTeleportable());
			Assert.True(Mod.PlayerWith("SM_Teleport_Anything").IsTeleportable());
		}

		[Fact]
		public void CheatDeathSparesTheSkills() {
			Assert.True(Mod.PlayerWith().HardDeath());
			Assert.False(Mod.PlayerWith("SM_Soft_Death").HardDeath());
		}

		[Theory]
		[InlineData(0f, "SM_Rested", "Rested")]
		[InlineData(500f, "Rested", "SM_Rested")]
		public void TheRestedEffectWithMoreTimeLeftStays(float comfortsOfHomeTimeRun, string stays, string removed) {
			Player player = Mod.PlayerWith("Rested", "SM_Rested");
			// m_time is how long SM_Rested has run, and the game's Rested has a 480 s ttl. At 0,
			// SM_Rested is expected to outlast Rested. At 500, its remaining time is expected to
			// fall below Rested's, so it is the one removed.
			Mod.Effect<StatusEffect>(player, "SM_Rested").m_time = comfortsOfHomeTimeRun;
			player.FixedUpdate();
			Assert.True(player.GetSEMan().HaveStatusEffect(stays));
			Assert.False(player.GetSEMan().HaveStatusEffect(removed));
		}

		[Fact]
		public void QuickDryRemovesWet() {
			Player wet = Mod.PlayerWith("Wet");
			Player dried = Mod.PlayerWith("Wet", "SM_Quick_Dry");
			wet.FixedUpdate();
			dried.FixedUpdate();
			Assert.True(wet.GetSEMan().HaveStatusEffect("Wet"));
			Assert.False(dried.GetSEMan().HaveStatusEffect("Wet"));
		}

		[Fact]
		public void AUtilityEffectRunningOutStartsThePotionCooldown() {
			Player player = Mod.PlayerWith("SM_Fast_Attack");
			player.FixedUpdate();
			Assert.False(player.GetSEMan().HaveStatusEffect("SM_Potion_Cooldown"));
			StatusEffect fastAttack = Mod.Effect<StatusEffect>(player, "SM_Fast_Attack");
			// This leaves 0.03 s of the effect, just over one 0.02 s fixed step.
			fastAttack.m_time = fastAttack.m_ttl - 0.03f;
			player.FixedUpdate();
			Assert.True(player.GetSEMan().HaveStatusEffect("SM_Potion_Cooldown"));
		}

		[Fact]
		public void SpeedyRetreatSwimsFaster() {
			Player player = Mod.PlayerWith("SM_Speed_Buff");
			player.OnSwimming(new Vector3(0f, 0f, 1f), Time.fixedDeltaTime);
			Assert.Equal(Mod.Setting<float>("Speedy Retreat", "SpeedyRetreatSwimSpeed").Value, player.m_swimSpeed);
			player.GetSEMan().RemoveStatusEffect("SM_Speed_Buff".GetStableHashCode());
			player.OnSwimming(new Vector3(0f, 0f, 1f), Time.fixedDeltaTime);
			// 2 is the swim speed without the effect, so the mod must put the speed back once the
			// effect is gone.
			Assert.Equal(2f, player.m_swimSpeed);
		}

		[Fact]
		public void FastAttackSpeedsTheAnimatorWithinItsRangeAndGivesStamina() {
			static (float, float) Attack(Player player) {
				player.GetComponent<CharacterAnimEvent>().CustomFixedUpdate(Time.fixedDeltaTime);
				return (player.GetComponent<Animator>().speed, player.m_stamina);
			}
			Assert.Equal((1f, 0f), Attack(Mod.PlayerWith()));
			Player player = Mod.PlayerWith("SM_Fast_Attack");
			// Stamina adds up on the same player: the first call gives 4, and the next call, at
			// 9f, brings it to 8. The speed of 9 is held to 3, the top of its range.
			Assert.Equal((1.8f, 4f), Attack(player));
			ConfigEntry<float> speed = Mod.Setting<float>("Fast Attack", "FastAttackSpeed");
			speed.Value = 9f;
			try {
				Assert.Equal((3f, 8f), Attack(player));
			} finally {
				speed.Value = 1.8f;
			}
		}
	}

	public class SilentButDeadlyTests {
		private static float NoiseOfAStep(Player player) {
			float noise = 10f;
			// Starting from 10, silent running gives 0. With it off and a modifier of 0.5, the
			// result is 10 + 10 × 0.5 = 15.
			player.GetSEMan().ModifyNoise(10f, ref noise);
			return noise;
		}

		[Fact]
		public void SilentRunningMakesNoNoiseAndIsNotAddedTwice() {
			Player player = Mod.PlayerWith("SM_Noise_Reduction");
			Assert.Equal(0f, NoiseOfAStep(player));
			SE_Stats silent = PrefabManager.Cache.GetPrefab<SE_Stats>("SM_Noise_Reduction");
			Assert.False(silent.CanAdd(player));
			Assert.True(silent.CanAdd(Mod.PlayerWith()));
		}

		[Fact]
		public void WithSilentRunningOffTheNoiseModifierAddsToTheNoise() {
			Player player = Mod.PlayerWith("SM_Noise_Reduction");
			SE_SilentRunning silent = Mod.Effect<SE_SilentRunning>(player, "SM_Noise_Reduction");
			silent.m_silentrunning = false;
			silent.m_noiseModifier = 0.5f;
			Assert.Equal(15f, NoiseOfAStep(player));
		}

		[Fact]
		public void TheWeaponsHitNoiseDropsWhileTheEffectLasts() {
			Player player = Mod.PlayerWith("SM_Noise_Reduction");
			SE_SilentRunning silent = Mod.Effect<SE_SilentRunning>(player, "SM_Noise_Reduction");
			silent.m_weaponNoiseReduction = 4f;
			player.FixedUpdate();
			GameObject club = new GameObject("Club");
			ItemDrop.ItemData weapon = club.AddComponent<ItemDrop>().m_itemData;
			weapon.m_shared.m_attack.m_attackHitNoise = 10f;
			player.GetComponent<VisEquipment>().m_rightHand = club.transform;
			// A ttl of 0.1 s is five steps of 0.02 s. The eight FixedUpdate calls in this test
			// come to 0.16 s, past it. The club gets into the hand only after the first step, and
			// its hit noise of 10 is expected to drop by 4 to 6 while the effect runs and to
			// return to 10 once it is removed.
			silent.m_ttl = 0.1f;
			player.FixedUpdate();
			player.FixedUpdate();
			Assert.Equal(6f, weapon.m_shared.m_attack.m_attackHitNoise);
			for (int step = 0; step < 5; step++) {
				player.FixedUpdate();
			}
			Assert.False(player.GetSEMan().HaveStatusEffect("SM_Noise_Reduction"));
			Assert.Equal(10f, weapon.m_shared.m_attack.m_attackHitNoise);
		}
	}
}
