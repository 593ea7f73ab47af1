/*
 * Registers this mod's meads with Valheim through Jotunn and binds their tuning to BepInEx config.
 * Awake runs a fixed sequence: Harmony patches, config entries, the embedded asset bundle, item
 * prefabs, status effects, cauldron recipes, fermenter conversions and English text. The bundle
 * must load before the asset and effect steps, and config must exist before the localization reads
 * its values. Once Jotunn's OnPrefabsRegistered fires, loadCustomValues copies config onto the
 * cached status-effect prefabs and keeps them in sync through SettingChanged, and DoRendering
 * replaces the finished meads' icons. The static faSpeed and swimSpeed connect this class to the
 * Harmony patches, which read them during play.
 */
using BepInEx;
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using HarmonyLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace SimpleMeads {
	/// <summary>
	/// Plugin entry point; the BepInDependency attribute makes BepInEx load Jotunn before this
	/// plugin.
	/// </summary>
	[BepInPlugin(PluginGUID, PluginName, PluginVersion)]
	[BepInDependency(Jotunn.Main.ModGuid)]
	[NetworkCompatibility(CompatibilityLevel.NotEnforced, VersionStrictness.Minor)]

	internal class SimpleMeads : BaseUnityPlugin {
		/// <summary>
		/// The GUID also names the Harmony instance created in Awake, so this plugin's patches are
		/// grouped under it.
		/// </summary>
		public const string PluginGUID = "peldelia.SimpleMeads";
		public const string PluginName = "Simple Meads";
		public const string PluginVersion = "1.4.0";
		/// <summary>
		/// Stays null if the embedded bundle fails to load; the asset and status-effect loading
		/// steps both read it.
		/// </summary>
		public AssetBundle SimpleMeadsAssets;
		/// <summary>
		/// Finished mead prefabs from the bundle; each one is registered as an item and gets a
		/// re-rendered icon.
		/// </summary>
		private static GameObject GreaterHealth, GreaterStamina, SpeedBuff, RestedBuff, ExpBuff;
		private static GameObject NoSkillDrainBuff, TeleportAnythingBuff, WarmBuff, FastAttackBuff, SilentBuff, LingerEitr;
		/// <summary>
		/// Mead base prefabs, which cauldron recipes produce and fermenters turn into the matching
		/// finished mead.
		/// </summary>
		private static GameObject BaseGreaterHealth, BaseGreaterStamina, BaseSpeedBuff, BaseRestedBuff, BaseExpBuff;
		private static GameObject BaseNoSkillDrain, BaseTeleportAnything, BaseWarmBuff, BaseFastAttackBuff, BaseSilentBuff, BaseLingerEitr;
		/// <summary>
		/// Jotunn wrappers for the bundled status effects. Shown code only assigns and registers
		/// them; gameplay code finds the effects by name instead.
		/// </summary>
		private CustomStatusEffect GreaterHealthSE, GreaterStamSE, PotionCooldownSE, ExpBuffSE, FastAttackSE;
		private CustomStatusEffect RestedSE, NoSkillLossSE, TeleportAnythingSE, SpeedSE, WarmSE, SilentSE;
		private CustomStatusEffect NoiseReduction, LingerEitrSE;
		/// <summary>
		/// Holds finished meads only. DoRendering walks this list, so the bases keep their bundled
		/// icons.
		/// </summary>
		private static List<CustomItem> items = new List<CustomItem>();
		public static bool isModded = true;
		
		//Config Variables
		private ConfigEntry<float> GreaterHealthTotal;
		/// <summary>
		/// Durations are in seconds; loadCustomValues copies each onto the matching status effect,
		/// mostly as its m_ttl.
		/// </summary>
		private ConfigEntry<int> GreaterHealthDuration;
		private ConfigEntry<int> GreaterStamTotal;
		private ConfigEntry<int> GreaterStamDuration;
		/// <summary>
		/// Becomes the greater-stamina effect's m_ttl, so the effect's lifetime is this configured
		/// cooldown.
		/// </summary>
		private ConfigEntry<int> GreaterStamCooldown;
		private ConfigEntry<int> RestedDuration;
		private ConfigEntry<int> SoftDeathDuration;
		private ConfigEntry<int> QuickDryDuration;
		private ConfigEntry<int> ExpBuffDuration;
		private ConfigEntry<float> ExpBuffMultiplier;
		private ConfigEntry<int> FastAttackDuration;
		private ConfigEntry<float> FastAttackSpeed;
		private ConfigEntry<int> SpeedBuffDuration;
		private ConfigEntry<float> SpeedBuffMovementSpeed, SpeedBuffSwimSpeed;
		private ConfigEntry<int> TeleportDuration;
		private ConfigEntry<int> PotionCooldownDuration;
		private ConfigEntry<int> SilentDuration;
		private ConfigEntry<float> EitrAmount;
		private ConfigEntry<int> EitrDuration;
		/// <summary>
		/// Static copies of FastAttackSpeed and SpeedBuffSwimSpeed read by the Harmony patches;
		/// they stay 0 until loadCustomValues runs.
		/// </summary>
		internal static float faSpeed, swimSpeed;
		
		//Localization
		private CustomLocalization translate;
		
		/// <summary>
		/// Order matters here. LoadAssets and LoadAddEffects read the SimpleMeadsAssets that
		/// LoadBundle sets, addMeads needs the GameObjects from LoadAssets, and addLocalizations
		/// interpolates config values created by CreateConfig.
		/// </summary>
		private void Awake() {
			// PatchAll applies every [HarmonyPatch] class in this assembly, including those in
			// HarmonyPatching.
			new Harmony(PluginGUID).PatchAll();
			CreateConfig();
			LoadBundle();
			LoadAssets();
			addMeads();
			LoadAddEffects();
			addRecipes();
			addFermenting();
			addLocalizations();

			// These two handlers run later, after Jotunn has registered prefabs, because they look
			// up cached status-effect prefabs and render item prefabs that must exist by then.
			PrefabManager.OnPrefabsRegistered += loadCustomValues;
			PrefabManager.OnPrefabsRegistered += DoRendering;
		}
		/// <summary>
		/// Binds every tunable value. Config.Bind reads an existing entry from the config file, or
		/// creates one with the given default. IsAdminOnly marks entries for Jotunn's admin-only
		/// handling, and entries given a null range accept any value.
		/// </summary>
		private void CreateConfig() {
			// Ranges clamp the float entries they are passed to: seThird and seFifth both allow 0
			// to 5, faMult and moveMult 1 to 3, and swimMult 1 to 8.
			AcceptableValueRange<float> seThird = new AcceptableValueRange<float>(0.0f, 5.0f);
			AcceptableValueRange<float> seFifth = new AcceptableValueRange<float>(0.0f, 5.0f);
			AcceptableValueRange<float> faMult = new AcceptableValueRange<float>(1.0f, 3.0f);
			AcceptableValueRange<float> moveMult = new AcceptableValueRange<float>(1.0f, 3.0f);
			AcceptableValueRange<float> swimMult = new AcceptableValueRange<float>(1.0f, 8.0f);
			// The 10-second application interval in the description matches the fixed
			// m_tickInterval that loadCustomValues sets.
			GreaterHealthTotal = Config.Bind<float>("Greater Health", "HealthPerTick", 4.0f, new ConfigDescription("How much health should the Lingering Health Potion provide each application? (1 application every 10 seconds)", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
			GreaterHealthDuration = Config.Bind<int>("Greater Health", "LingeringHealthDuration", 300, new ConfigDescription("How long should Lingering Health Potion last?", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
			GreaterStamTotal = Config.Bind<int>("Greater Stamina", "GreaterStamTotal", 260, new ConfigDescription("How much health should the Greater Health Potion restore?", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
			GreaterStamDuration = Config.Bind<int>("Greater Stamina", "GreaterStamDuration", 2, new ConfigDescription("How many seconds should it take for the Greater Health Potion to restore the total health?", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
			GreaterStamCooldown = Config.Bind<int>("Greater Stamina", "GreaterStamCooldown", 120, new ConfigDescription("How many seconds before you can take another Greater Health Potion?", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
			RestedDuration = Config.Bind<int>("Comforts Of Home", "ComfortsOfHomeDuration", 600, new ConfigDescription("How many seconds should Comforts of Home (Rested Buff) last?", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
			SoftDeathDuration = Config.Bind<int>("Cheat Death", "CheatDeathDuration", 120, new ConfigDescription("How many seconds should Cheat Death last?", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
			QuickDryDuration = Config.Bind<int>("Quick Dry", "QuickDryDuration", 180, new ConfigDescription("How many seconds should Quick Dry last?", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
			ExpBuffDuration = Config.Bind<int>("Skills Growth", "SkillsGrowthDuration", 300, new ConfigDescription("How many seconds should Skills Growth last?", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
			// Written to m_raiseSkillModifier as is; the description reads the default 2.0 as a
			// 200% increase.
			ExpBuffMultiplier = Config.Bind<float>("Skills Growth", "SkillsGrowthMultiplier", 2.0f, new ConfigDescription("What percentage, between 0 and 5 where 2 is 200% increase, should Skills Growth increase skill exp gain?", seThird, new ConfigurationManagerAttributes { IsAdminOnly = true }));
			FastAttackDuration = Config.Bind<int>("Fast Attack", "FastAttackDuration", 30, new ConfigDescription("How many seconds should Fast Attack last?", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
			FastAttackSpeed = Config.Bind<float>("Fast Attack", "FastAttackSpeed", 1.8f, new ConfigDescription("How fast, between 1 and 3 where 1.8 is 80% faster, should Fast Attack attack? A small increase will show significant increase in speed. 3f is insanely fast.", faMult, new ConfigurationManagerAttributes { IsAdminOnly = true }));
			SpeedBuffDuration = Config.Bind<int>("Speedy Retreat", "SpeedyRetreatDuration", 30, new ConfigDescription("How many seconds should Speedy Retreat last?", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
			SpeedBuffMovementSpeed = Config.Bind<float>("Speedy Retreat", "SpeedyRetreatMovementSpeed", 1.2f, new ConfigDescription("How fast, between 1 and 3 where 1.2 is 20% faster, should Speedy Retreat move? A small increase will show significant increase in speed. 3f is insanely fast.", moveMult, new ConfigurationManagerAttributes { IsAdminOnly = true }));
			// Feeds swimSpeed. The swim patch falls back to 2 when the buff is off, so the default
			// 4.0 is twice that base.
			SpeedBuffSwimSpeed = Config.Bind<float>("Speedy Retreat", "SpeedyRetreatSwimSpeed", 4.0f, new ConfigDescription("How fast, between 1 and 8 where 4.0 is 400% faster, should Speedy Retreat swim? 8f is insanely fast.", swimMult, new ConfigurationManagerAttributes { IsAdminOnly = true }));
			TeleportDuration = Config.Bind<int>("Miners Delight", "MinersDelightDuration", 120, new ConfigDescription("How many seconds should Miners Delight last? (teleport ores,eggs and dverger thingies)", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
			SilentDuration = Config.Bind<int>("Silent But Deadly", "SBDDuration", 300, new ConfigDescription("How many seconds should Silent But Deadly last? (noise doesn't attract mobs)", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
			EitrAmount = Config.Bind<float>("Lingering Eitr", "EitrAmount", 1.5f, new ConfigDescription("What percentage, where 1.2 is 120%, should Lingering Eitr increase eitr regeneration?", seFifth, new ConfigurationManagerAttributes { IsAdminOnly = true }));
			EitrDuration = Config.Bind<int>("Lingering Eitr", "EitrDuration", 300, new ConfigDescription("How many seconds should Lingering Eitr last?", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
			// One cooldown shared by the utility meads, stored as SM_Potion_Cooldown's m_ttl; the
			// FixedUpdate patch adds that effect as each checked buff runs out.
			PotionCooldownDuration = Config.Bind<int>("Utility Potion Cooldown", "PotionCooldownDuration", 120, new ConfigDescription("How many seconds before you can take another Quick Dry, Fast Attack, Speedy Retreat, Skills Growth, Cheat Death, Miners Delight or Silent But Deadly again?", null, new ConfigurationManagerAttributes { IsAdminOnly = true }));
		}
		/// <summary>
		/// Loads the bundle embedded under the resource name simple_meads. A failure is only logged
		/// and leaves SimpleMeadsAssets null, so LoadAssets and LoadAddEffects then fail inside
		/// their own try blocks and log their own warnings.
		/// </summary>
		private void LoadBundle() {
			try {
				// GetExecutingAssembly is this plugin's own assembly, so the bundle must be
				// embedded as a resource of the plugin DLL.
				SimpleMeadsAssets = AssetUtils.LoadAssetBundleFromResources("simple_meads", Assembly.GetExecutingAssembly());
			}
			catch (Exception ex) {
				Logger.LogWarning($"Exception caught while loading bundle: {ex}");
			}
		}
		/// <summary>
		/// The prefab names must match the bundle. Because all loads share one try block, an
		/// exception stops the remaining assignments and leaves those fields null.
		/// </summary>
		private void LoadAssets() {
			try {
				GreaterHealth = SimpleMeadsAssets.LoadAsset<GameObject>("sm_greater_health");
				GreaterStamina = SimpleMeadsAssets.LoadAsset<GameObject>("sm_greater_stamina");
				SpeedBuff = SimpleMeadsAssets.LoadAsset<GameObject>("sm_speed_buff");
				RestedBuff = SimpleMeadsAssets.LoadAsset<GameObject>("sm_rested_buff");
				ExpBuff = SimpleMeadsAssets.LoadAsset<GameObject>("sm_exp_buff");
				NoSkillDrainBuff = SimpleMeadsAssets.LoadAsset<GameObject>("sm_no_skill_buff");
				TeleportAnythingBuff = SimpleMeadsAssets.LoadAsset<GameObject>("sm_teleport_anything");
				WarmBuff = SimpleMeadsAssets.LoadAsset<GameObject>("sm_warm_buff");
				FastAttackBuff = SimpleMeadsAssets.LoadAsset<GameObject>("sm_fast_attack_buff");
				SilentBuff = SimpleMeadsAssets.LoadAsset<GameObject>("sm_silent");
				LingerEitr = SimpleMeadsAssets.LoadAsset<GameObject>("sm_linger_eitr");
				BaseGreaterHealth = SimpleMeadsAssets.LoadAsset<GameObject>("sm_base_greaterhealth");
				BaseGreaterStamina = SimpleMeadsAssets.LoadAsset<GameObject>("sm_base_greaterstamina");
				BaseExpBuff = SimpleMeadsAssets.LoadAsset<GameObject>("sm_base_exp");
				BaseRestedBuff = SimpleMeadsAssets.LoadAsset<GameObject>("sm_base_rested");
				BaseNoSkillDrain = SimpleMeadsAssets.LoadAsset<GameObject>("sm_base_skilldrain");
				BaseSpeedBuff = SimpleMeadsAssets.LoadAsset<GameObject>("sm_base_speed");
				BaseTeleportAnything = SimpleMeadsAssets.LoadAsset<GameObject>("sm_base_teleport");
				BaseWarmBuff = SimpleMeadsAssets.LoadAsset<GameObject>("sm_base_warm");
				BaseFastAttackBuff = SimpleMeadsAssets.LoadAsset<GameObject>("sm_base_fast_attack");
				BaseSilentBuff = SimpleMeadsAssets.LoadAsset<GameObject>("sm_base_silent");
				BaseLingerEitr = SimpleMeadsAssets.LoadAsset<GameObject>("sm_base_eitr");
			}
			catch (Exception ex) {
				Logger.LogWarning($"Exception caught while loading assets: {ex}");
			}
		}
		/// <summary>
		/// Each bundled status effect is wrapped with fixReference, which has Jotunn resolve
		/// references to vanilla assets, and is then registered. The bundle names here are the same
		/// strings the patches pass to HaveStatusEffect and loadCustomValues passes to
		/// PrefabManager.Cache, so renaming one means renaming all of them.
		/// </summary>
		private void LoadAddEffects() {
			try {
				SE_Stats custom = SimpleMeadsAssets.LoadAsset<SE_Stats>("SM_Linger_Eitr");
				// The custom local is reused for each SE_Stats asset; reassigning it later does
				// not change the object already passed to the earlier wrapper.
				LingerEitrSE = new CustomStatusEffect(custom, fixReference: true);
				ItemManager.Instance.AddStatusEffect(LingerEitrSE);
				custom = SimpleMeadsAssets.LoadAsset<SE_Stats>("SM_Noise_Reduction");
				NoiseReduction = new CustomStatusEffect(custom, fixReference: true);
				ItemManager.Instance.AddStatusEffect(NoiseReduction);
				custom = SimpleMeadsAssets.LoadAsset<SE_Stats>("SM_Health_Greater");
				GreaterHealthSE = new CustomStatusEffect(custom, fixReference: true);
				ItemManager.Instance.AddStatusEffect(GreaterHealthSE);
				// Effects without custom stats are loaded as the base StatusEffect type rather
				// than SE_Stats.
				StatusEffect effect = SimpleMeadsAssets.LoadAsset<StatusEffect>("SM_Potion_Cooldown");
				PotionCooldownSE = new CustomStatusEffect(effect, fixReference: true);
				ItemManager.Instance.AddStatusEffect(PotionCooldownSE);
				custom = SimpleMeadsAssets.LoadAsset<SE_Stats>("SM_Exp_Buff");
				ExpBuffSE = new CustomStatusEffect(custom, fixReference: true);
				ItemManager.Instance.AddStatusEffect(ExpBuffSE);
				effect = SimpleMeadsAssets.LoadAsset<StatusEffect>("SM_Fast_Attack");
				FastAttackSE = new CustomStatusEffect(effect, fixReference: true);
				ItemManager.Instance.AddStatusEffect(FastAttackSE);
				effect = SimpleMeadsAssets.LoadAsset<StatusEffect>("SM_Quick_Dry");
				WarmSE = new CustomStatusEffect(effect, fixReference: true);
				ItemManager.Instance.AddStatusEffect(WarmSE);
				// Loaded as SE_Rested, the same type loadCustomValues later requests for
				// SM_Rested.
				SE_Rested custom2 = SimpleMeadsAssets.LoadAsset<SE_Rested>("SM_Rested");
				RestedSE = new CustomStatusEffect(custom2, fixReference: true);
				ItemManager.Instance.AddStatusEffect(RestedSE);
				custom = SimpleMeadsAssets.LoadAsset<SE_Stats>("SM_Speed_Buff");
				SpeedSE = new CustomStatusEffect(custom, fixReference: true);
				ItemManager.Instance.AddStatusEffect(SpeedSE);
				effect = SimpleMeadsAssets.LoadAsset<StatusEffect>("SM_Soft_Death");
				NoSkillLossSE = new CustomStatusEffect(effect, fixReference: true);
				ItemManager.Instance.AddStatusEffect(NoSkillLossSE);
				custom = SimpleMeadsAssets.LoadAsset<SE_Stats>("SM_Stamina_Greater");
				GreaterStamSE = new CustomStatusEffect(custom, fixReference: true);
				ItemManager.Instance.AddStatusEffect(GreaterStamSE);
				effect = SimpleMeadsAssets.LoadAsset<StatusEffect>("SM_Teleport_Anything");
				TeleportAnythingSE = new CustomStatusEffect(effect, fixReference: true);
				ItemManager.Instance.AddStatusEffect(TeleportAnythingSE);
			}
			catch (Exception ex) {
				Logger.LogWarning($"Exception caught while adding effects: {ex}");
			}
			finally {
				PrefabManager.OnPrefabsRegistered -= LoadAddEffects;
			}
		}
		/// <summary>
		/// Runs on OnPrefabsRegistered. For each effect, it looks up the registered prefab by name,
		/// copies the current config values onto it, and subscribes to SettingChanged so edits made
		/// during play overwrite the same prefab fields. Each lambda captures the local prefab
		/// reference rather than repeating the lookup.
		/// </summary>
		private void loadCustomValues() {
			SE_Stats GreaterHealthCustom= PrefabManager.Cache.GetPrefab<SE_Stats>("SM_Health_Greater");
            GreaterHealthCustom.m_healthPerTick = GreaterHealthTotal.Value;
            // The interval is fixed at 10 seconds. With the defaults of 4 per tick over 300 s,
            // that is 300 / 10 = 30 intervals, or 120 health in total if each interval applies.
            GreaterHealthCustom.m_tickInterval = 10;
            GreaterHealthCustom.m_ttl = GreaterHealthDuration.Value;
            // Each handler writes straight to the cached prefab, so the new value reaches it
            // without a restart.
            GreaterHealthTotal.SettingChanged += (sender, e) => { 
            	GreaterHealthCustom.m_healthPerTick = GreaterHealthTotal.Value; 
			};
            GreaterHealthDuration.SettingChanged += (sender, e) => { 
            	GreaterHealthCustom.m_ttl = GreaterHealthDuration.Value;
			};
            
            SE_Stats GreaterStamCustom= PrefabManager.Cache.GetPrefab<SE_Stats>("SM_Stamina_Greater");
            // The stamina total is spread over GreaterStamDuration seconds (260 over 2 by
            // default), while GreaterStamCooldown sets the effect's m_ttl.
            GreaterStamCustom.m_staminaOverTime = GreaterStamTotal.Value;
            GreaterStamCustom.m_staminaOverTimeDuration = GreaterStamDuration.Value;
            GreaterStamCustom.m_ttl = GreaterStamCooldown.Value;
            GreaterStamTotal.SettingChanged += (sender, e) =>  {
            	GreaterStamCustom.m_staminaOverTime = GreaterStamTotal.Value; 
			};
            GreaterStamDuration.SettingChanged += (sender, e) =>  {
            	GreaterStamCustom.m_staminaOverTimeDuration = GreaterStamDuration.Value;
			};
            GreaterStamCooldown.SettingChanged += (sender, e) => { 
            	GreaterStamCustom.m_ttl = GreaterStamCooldown.Value; 
			};
            
            // Only the lifetime is configurable; the FixedUpdate patch picks between this effect
            // and the game's Rested when both are present.
            SE_Rested RestedCustom = PrefabManager.Cache.GetPrefab<SE_Rested>("SM_Rested");
            RestedCustom.m_ttl = RestedDuration.Value;
            RestedDuration.SettingChanged += (sender, e) => { 
            	RestedCustom.m_ttl = RestedDuration.Value;
			};
            
            // SM_Soft_Death's lifetime bounds how long the HardDeath patch forces a false result.
            StatusEffect SoftDeath = PrefabManager.Cache.GetPrefab<StatusEffect>("SM_Soft_Death");
            SoftDeath.m_ttl = SoftDeathDuration.Value;
            SoftDeathDuration.SettingChanged += (sender, e) => { 
            	SoftDeath.m_ttl = SoftDeathDuration.Value;
			};
            
            // For as long as SM_Quick_Dry lasts, the FixedUpdate patch removes Wet.
            StatusEffect QuickDry = PrefabManager.Cache.GetPrefab<StatusEffect>("SM_Quick_Dry");
            QuickDry.m_ttl = QuickDryDuration.Value;
            QuickDryDuration.SettingChanged += (sender, e) => { 
            	QuickDry.m_ttl = QuickDryDuration.Value;
			};
            
            SE_Stats XPBuffCustom= PrefabManager.Cache.GetPrefab<SE_Stats>("SM_Exp_Buff");
            XPBuffCustom.m_ttl = ExpBuffDuration.Value;
            // The configured multiplier is stored unchanged, 2.0 by default, and is limited to 0–5
            // by seThird.
            XPBuffCustom.m_raiseSkillModifier = ExpBuffMultiplier.Value;
            ExpBuffDuration.SettingChanged += (sender, e) => { 
            	XPBuffCustom.m_ttl = ExpBuffDuration.Value; 
			};
            ExpBuffMultiplier.SettingChanged += (sender, e) => { 
            	XPBuffCustom.m_raiseSkillModifier = ExpBuffMultiplier.Value; 
			};
            
            StatusEffect FastAttackCustom= PrefabManager.Cache.GetPrefab<StatusEffect>("SM_Fast_Attack");
            FastAttackCustom.m_ttl = FastAttackDuration.Value;
            // Copied to the static field because the animation prefix reads faSpeed on every call;
            // the handler keeps that copy current after config edits.
            faSpeed = FastAttackSpeed.Value;
            FastAttackDuration.SettingChanged += (sender, e) => { 
            	FastAttackCustom.m_ttl = FastAttackDuration.Value; 
			};
            FastAttackSpeed.SettingChanged += (sender, e) => { 
            	faSpeed = FastAttackSpeed.Value;
			};
            
            SE_Stats SpeedBuffCustom = PrefabManager.Cache.GetPrefab<SE_Stats>("SM_Speed_Buff");
            SpeedBuffCustom.m_ttl = SpeedBuffDuration.Value;
            // Movement speed lives on the effect's m_speedModifier. Swim speed goes to the static
            // swimSpeed instead, because the OnSwimming patch writes it straight onto the player.
            SpeedBuffCustom.m_speedModifier = SpeedBuffMovementSpeed.Value;
            swimSpeed = SpeedBuffSwimSpeed.Value;
            SpeedBuffDuration.SettingChanged += (sender, e) => { 
            	SpeedBuffCustom.m_ttl = SpeedBuffDuration.Value; 
			};
            SpeedBuffMovementSpeed.SettingChanged += (sender, e) => { 
            	SpeedBuffCustom.m_speedModifier = SpeedBuffMovementSpeed.Value; 
			};
            SpeedBuffSwimSpeed.SettingChanged += (sender, e) => {
				swimSpeed = SpeedBuffSwimSpeed.Value;
			};
            
            // The teleport patch checks only whether this effect is present, so its lifetime is
            // the whole window in which IsTeleportable is forced true.
            StatusEffect TeleportCustom = PrefabManager.Cache.GetPrefab<StatusEffect>("SM_Teleport_Anything");
            TeleportCustom.m_ttl = TeleportDuration.Value;
            TeleportDuration.SettingChanged += (sender, e) => { 
            	TeleportCustom.m_ttl = TeleportDuration.Value;
			};
            
            // Lifetime of the shared cooldown that the FixedUpdate patch adds when a checked
            // utility buff nears its end.
            StatusEffect PotionCooldownCustom = PrefabManager.Cache.GetPrefab<StatusEffect>("SM_Potion_Cooldown");
            PotionCooldownCustom.m_ttl = PotionCooldownDuration.Value;
            PotionCooldownDuration.SettingChanged += (sender, e) => { 
            	PotionCooldownCustom.m_ttl = PotionCooldownDuration.Value; 
			};
            
            // The Silent But Deadly settings apply to the SM_Noise_Reduction effect; only its
            // lifetime is configured.
            SE_Stats SilentCustom = PrefabManager.Cache.GetPrefab<SE_Stats>("SM_Noise_Reduction");
            SilentCustom.m_ttl = SilentDuration.Value;
            SilentDuration.SettingChanged += (sender, e) => {
            	SilentCustom.m_ttl = SilentDuration.Value; 
			};
			
            SE_Stats EitrCustom = PrefabManager.Cache.GetPrefab<SE_Stats>("SM_Linger_Eitr");
            EitrCustom.m_ttl = EitrDuration.Value;
            EitrDuration.SettingChanged += (sender, e) => {
            	EitrCustom.m_ttl = EitrDuration.Value; 
			};
            // Written to m_eitrRegenMultiplier; the default 1.5 lies within seFifth's range of 0
            // to 5.
            EitrCustom.m_eitrRegenMultiplier = EitrAmount.Value;
            EitrAmount.SettingChanged += (sender, e) => {
            	EitrCustom.m_eitrRegenMultiplier = EitrAmount.Value; 
			};
		}
		/// <summary>
		/// Registers the eleven finished meads, collecting them in items for icon rendering, then
		/// the eleven bases, which are registered but not collected. Everything shares one try
		/// block, so an exception stops every later registration.
		/// </summary>
		private void addMeads() {
			try {
                // Each finished mead is wrapped with fixReference, registered with ItemManager and
                // remembered in items, in that order.
                CustomItem custom = new CustomItem(GreaterHealth, fixReference: true);
                ItemManager.Instance.AddItem(custom);
				items.Add(custom);
				CustomItem custom2 = new CustomItem(GreaterStamina, fixReference: true);
                ItemManager.Instance.AddItem(custom2);
				items.Add(custom2);
                CustomItem custom3 = new CustomItem(SpeedBuff, fixReference: true);
                ItemManager.Instance.AddItem(custom3);
				items.Add(custom3);
                CustomItem custom4 = new CustomItem(RestedBuff, fixReference: true);
                ItemManager.Instance.AddItem(custom4);
				items.Add(custom4);
                CustomItem custom5 = new CustomItem(ExpBuff, fixReference: true);
                ItemManager.Instance.AddItem(custom5);
				items.Add(custom5);
                CustomItem custom6 = new CustomItem(NoSkillDrainBuff, fixReference: true);
                ItemManager.Instance.AddItem(custom6);
				items.Add(custom6);
                CustomItem custom7 = new CustomItem(TeleportAnythingBuff, fixReference: true);
                ItemManager.Instance.AddItem(custom7);
				items.Add(custom7);
                CustomItem custom8 = new CustomItem(WarmBuff, fixReference: true);
                ItemManager.Instance.AddItem(custom8);
				items.Add(custom8);
                CustomItem custom9 = new CustomItem(FastAttackBuff, fixReference: true);
                ItemManager.Instance.AddItem(custom9);
				items.Add(custom9);
                CustomItem custom10 = new CustomItem(SilentBuff, fixReference: true);
                ItemManager.Instance.AddItem(custom10);
				items.Add(custom10);
                CustomItem custom11 = new CustomItem(LingerEitr, fixReference: true);
                ItemManager.Instance.AddItem(custom11);
				items.Add(custom11);
				
                // All bases are wrapped first and registered afterwards. They must exist as items
                // because recipes produce them and fermenter conversions consume them by prefab
                // name.
                CustomItem BaseGHcustom = new CustomItem(BaseGreaterHealth, fixReference: true);
                CustomItem BaseGScustom = new CustomItem(BaseGreaterStamina, fixReference: true);
                CustomItem BaseEXPcustom = new CustomItem(BaseExpBuff, fixReference: true);
                CustomItem BaseSPcustom = new CustomItem(BaseSpeedBuff, fixReference: true);
                CustomItem BaseNScustom = new CustomItem(BaseNoSkillDrain, fixReference: true);
                CustomItem BaseRScustom = new CustomItem(BaseRestedBuff, fixReference: true);
                CustomItem BaseTAcustom = new CustomItem(BaseTeleportAnything, fixReference: true);
                CustomItem BaseWcustom = new CustomItem(BaseWarmBuff, fixReference: true);
                CustomItem BaseFAcustom = new CustomItem(BaseFastAttackBuff, fixReference: true);
                CustomItem BaseSBcustom = new CustomItem(BaseSilentBuff, fixReference: true);
                CustomItem BaseBLcustom = new CustomItem(BaseLingerEitr, fixReference: true);
                ItemManager.Instance.AddItem(BaseGHcustom);
                ItemManager.Instance.AddItem(BaseGScustom);
                ItemManager.Instance.AddItem(BaseEXPcustom);
                ItemManager.Instance.AddItem(BaseSPcustom);
                ItemManager.Instance.AddItem(BaseNScustom);
                ItemManager.Instance.AddItem(BaseRScustom);
                ItemManager.Instance.AddItem(BaseTAcustom);
                ItemManager.Instance.AddItem(BaseWcustom);
                ItemManager.Instance.AddItem(BaseFAcustom);
                ItemManager.Instance.AddItem(BaseSBcustom);
                ItemManager.Instance.AddItem(BaseBLcustom);
			}
			catch (Exception ex) {
				Logger.LogWarning($"Exception caught while adding meads: {ex}");
			}
		}
		/// <summary>
		/// Unsubscribes itself first so icons are rendered once even if the event fires again, then
		/// starts one coroutine per finished mead.
		/// </summary>
		private void DoRendering() {
			PrefabManager.OnPrefabsRegistered -= DoRendering;

			foreach (CustomItem item in items) {
				// Each coroutine runs on this plugin's MonoBehaviour, which lets RenderItems wait
				// a frame before rendering.
				StartCoroutine(RenderItems(item));
			}
		}
		/// <summary>
		/// Replaces the item's first icon with a 64x64 render of its prefab, viewed from Jotunn's
		/// isometric angle turned a further -90 degrees about Y; the icons array must already hold
		/// at least one entry.
		/// </summary>
		private static IEnumerator RenderItems(CustomItem item) {
			yield return null; // Rendering after custom recipes and conversion are added

			item.ItemDrop.m_itemData.m_shared.m_icons[0] = RenderManager.Instance.Render(new RenderManager.RenderRequest(item.ItemPrefab) {
				Width = 64,
				Height = 64,
				Rotation = RenderManager.IsometricRotation * Quaternion.Euler(0f, -90f, 0f)
			});
		}
		/// <summary>
		/// Each recipe crafts a mead base at piece_cauldron from vanilla ingredients, and each
		/// starts with 20 Honey. The Item string must match a base prefab name from LoadAssets, and
		/// addFermenting turns that base into the finished mead.
		/// </summary>
		private void addRecipes() {
            RecipeConfig recipe1 = new();
            recipe1.CraftingStation = "piece_cauldron";
            recipe1.Item = "sm_base_greaterhealth";
            recipe1.AddRequirement(new RequirementConfig("Honey", 20));
            recipe1.AddRequirement(new RequirementConfig("Bloodbag", 10));
            recipe1.AddRequirement(new RequirementConfig("Onion", 10));
            recipe1.AddRequirement(new RequirementConfig("FreezeGland", 6));
            ItemManager.Instance.AddRecipe(new CustomRecipe(recipe1));
            
            RecipeConfig recipe = new();
            recipe.CraftingStation = "piece_cauldron";
            recipe.Item = "sm_base_greaterstamina";
            recipe.AddRequirement(new RequirementConfig("Honey", 20));
            recipe.AddRequirement(new RequirementConfig("MushroomYellow", 20));
            recipe.AddRequirement(new RequirementConfig("Cloudberry", 10));
            ItemManager.Instance.AddRecipe(new CustomRecipe(recipe));
            
            RecipeConfig recipe2 = new();
            recipe2.CraftingStation = "piece_cauldron";
            recipe2.Item = "sm_base_speed";
            recipe2.AddRequirement(new RequirementConfig("Honey", 20));
            recipe2.AddRequirement(new RequirementConfig("WolfFang", 10));
            recipe2.AddRequirement(new RequirementConfig("Thunderstone", 5));
            ItemManager.Instance.AddRecipe(new CustomRecipe(recipe2));
            
            RecipeConfig recipe3 = new();
            recipe3.CraftingStation = "piece_cauldron";
            recipe3.Item = "sm_base_fast_attack";
            recipe3.AddRequirement(new RequirementConfig("Honey", 20));
            recipe3.AddRequirement(new RequirementConfig("Thunderstone", 5));
            recipe3.AddRequirement(new RequirementConfig("HardAntler", 2));
            ItemManager.Instance.AddRecipe(new CustomRecipe(recipe3));
            
            RecipeConfig recipe4 = new();
            recipe4.CraftingStation = "piece_cauldron";
            recipe4.Item = "sm_base_exp";
            recipe4.AddRequirement(new RequirementConfig("Honey", 20));
            recipe4.AddRequirement(new RequirementConfig("Thistle", 10));
            recipe4.AddRequirement(new RequirementConfig("YmirRemains", 5));
            ItemManager.Instance.AddRecipe(new CustomRecipe(recipe4));
            
            RecipeConfig recipe5 = new();
            recipe5.CraftingStation = "piece_cauldron";
            recipe5.Item = "sm_base_rested";
            recipe5.AddRequirement(new RequirementConfig("Honey", 20));
            recipe5.AddRequirement(new RequirementConfig("Mushroom", 10));
            recipe5.AddRequirement(new RequirementConfig("Thistle", 10));
            recipe5.AddRequirement(new RequirementConfig("FishRaw", 10));
            ItemManager.Instance.AddRecipe(new CustomRecipe(recipe5));
            
            RecipeConfig recipe6 = new();
            recipe6.CraftingStation = "piece_cauldron";
            recipe6.Item = "sm_base_teleport";
            recipe6.AddRequirement(new RequirementConfig("Honey", 20));
            recipe6.AddRequirement(new RequirementConfig("GreydwarfEye", 10));
            recipe6.AddRequirement(new RequirementConfig("SurtlingCore", 10));
            recipe6.AddRequirement(new RequirementConfig("Chitin", 5));
            ItemManager.Instance.AddRecipe(new CustomRecipe(recipe6));
            
            RecipeConfig recipe7 = new();
            recipe7.CraftingStation = "piece_cauldron";
            recipe7.Item = "sm_base_skilldrain";
            recipe7.AddRequirement(new RequirementConfig("Honey", 20));
            recipe7.AddRequirement(new RequirementConfig("Amber", 20));
            recipe7.AddRequirement(new RequirementConfig("WitheredBone", 10));
            ItemManager.Instance.AddRecipe(new CustomRecipe(recipe7));
            
            RecipeConfig recipe8 = new();
            recipe8.CraftingStation = "piece_cauldron";
            recipe8.Item = "sm_base_warm";
            recipe8.AddRequirement(new RequirementConfig("Honey", 20));
            recipe8.AddRequirement(new RequirementConfig("Coal", 10));
            recipe8.AddRequirement(new RequirementConfig("TrophySurtling", 1));
            ItemManager.Instance.AddRecipe(new CustomRecipe(recipe8));
            
            RecipeConfig recipe9 = new();
            recipe9.CraftingStation = "piece_cauldron";
            recipe9.Item = "sm_base_silent";
            recipe9.AddRequirement(new RequirementConfig("Honey", 20));
            recipe9.AddRequirement(new RequirementConfig("Feathers", 10));
            recipe9.AddRequirement(new RequirementConfig("DeerHide", 10));
            recipe9.AddRequirement(new RequirementConfig("TrollHide", 5));
            ItemManager.Instance.AddRecipe(new CustomRecipe(recipe9));
            
            RecipeConfig recipe10 = new();
            recipe10.CraftingStation = "piece_cauldron";
            recipe10.Item = "sm_base_eitr";
            recipe10.AddRequirement(new RequirementConfig("Honey", 20));
            recipe10.AddRequirement(new RequirementConfig("MushroomMagecap", 10));
            recipe10.AddRequirement(new RequirementConfig("Cloudberry", 10));
            recipe10.AddRequirement(new RequirementConfig("RoyalJelly", 10));
            ItemManager.Instance.AddRecipe(new CustomRecipe(recipe10));
		}
		/// <summary>
		/// Maps each base to its finished mead by prefab name. ProducedItems is how many meads one
		/// base yields: 6 for lingering health, greater stamina, silent and lingering eitr, and 4
		/// for the rest. FromItem names must match the recipe outputs in addRecipes.
		/// </summary>
		public void addFermenting() {
			FermenterConversionConfig giconversion = new();
			giconversion.ToItem = "sm_greater_health";
			giconversion.FromItem = "sm_base_greaterhealth";
			giconversion.ProducedItems = 6;
			ItemManager.Instance.AddItemConversion(new CustomItemConversion(giconversion));
			
			FermenterConversionConfig giconversion2 = new();
			giconversion2.ToItem = "sm_greater_stamina";
			giconversion2.FromItem = "sm_base_greaterstamina";
			giconversion2.ProducedItems = 6;
			ItemManager.Instance.AddItemConversion(new CustomItemConversion(giconversion2));
			
			FermenterConversionConfig giconversion3 = new();
			giconversion3.ToItem = "sm_speed_buff";
			giconversion3.FromItem = "sm_base_speed";
			giconversion3.ProducedItems = 4;
			ItemManager.Instance.AddItemConversion(new CustomItemConversion(giconversion3));
			
			FermenterConversionConfig giconversion4 = new();
			giconversion4.ToItem = "sm_fast_attack_buff";
			giconversion4.FromItem = "sm_base_fast_attack";
			giconversion4.ProducedItems = 4;
			ItemManager.Instance.AddItemConversion(new CustomItemConversion(giconversion4));
			
			FermenterConversionConfig giconversion5 = new();
			giconversion5.ToItem = "sm_exp_buff";
			giconversion5.FromItem = "sm_base_exp";
			giconversion5.ProducedItems = 4;
			ItemManager.Instance.AddItemConversion(new CustomItemConversion(giconversion5));
			
			FermenterConversionConfig giconversion6 = new();
			giconversion6.ToItem = "sm_rested_buff";
			giconversion6.FromItem = "sm_base_rested";
			giconversion6.ProducedItems = 4;
			ItemManager.Instance.AddItemConversion(new CustomItemConversion(giconversion6));
			
			FermenterConversionConfig giconversion7 = new();
			giconversion7.ToItem = "sm_teleport_anything";
			giconversion7.FromItem = "sm_base_teleport";
			giconversion7.ProducedItems = 4;
			ItemManager.Instance.AddItemConversion(new CustomItemConversion(giconversion7));
			
			FermenterConversionConfig giconversion8 = new();
			giconversion8.ToItem = "sm_silent";
			giconversion8.FromItem = "sm_base_silent";
			giconversion8.ProducedItems = 6;
			ItemManager.Instance.AddItemConversion(new CustomItemConversion(giconversion8));
			
			FermenterConversionConfig giconversion9 = new();
			giconversion9.ToItem = "sm_no_skill_buff";
			giconversion9.FromItem = "sm_base_skilldrain";
			giconversion9.ProducedItems = 4;
			ItemManager.Instance.AddItemConversion(new CustomItemConversion(giconversion9));
			
			FermenterConversionConfig giconversion10 = new();
			giconversion10.ToItem = "sm_warm_buff";
			giconversion10.FromItem = "sm_base_warm";
			giconversion10.ProducedItems = 4;
			ItemManager.Instance.AddItemConversion(new CustomItemConversion(giconversion10));
			
			FermenterConversionConfig giconversion11 = new();
			giconversion11.ToItem = "sm_linger_eitr";
			giconversion11.FromItem = "sm_base_eitr";
			giconversion11.ProducedItems = 6;
			ItemManager.Instance.AddItemConversion(new CustomItemConversion(giconversion11));
		}
		/// <summary>
		/// Adds English text keyed by the token names that the bundled prefabs and status effects
		/// use for names, descriptions and tooltips.
		/// </summary>
		private void addLocalizations() {
	    	// GetLocalization returns this mod's localization object, which is then kept in
	    	// translate.
	    	translate = LocalizationManager.Instance.GetLocalization();
			// The lingering health tooltip reads GreaterHealthTotal and GreaterHealthDuration
			// once, here, so with defaults it says 4 health every 10 seconds for 300 seconds and
			// does not follow later config edits. The potion cooldown tooltip's two minutes is
			// fixed text that does not depend on PotionCooldownDuration.
			translate.AddTranslation("English", new Dictionary<string, string>() {
				{ "sm_teleport_anything", "Miner's Delight Mead" },
				{ "sm_teleport_anything_description", "Use portals even if you are carrying non-teleportable items like ore and dragon eggs." },
				{ "sm_speed_buff", "Speedy Retreat Mead" },
				{ "sm_speed_buff_description", "Get a burst of speed to cover large distances quickly or out-run anything that chases you, even in water." },
				{ "sm_rested_buff", "Comforts of Home" },
				{ "sm_rested_buff_description", "Take the comforts of home with you wherever you go!" },
				{ "sm_no_skill_buff", "Cheat Death Mead" },
				{ "sm_no_skill_buff_description", "No need to lose all the skills you possess. Only lasts 2 minutes so its best taken before walking into a bad idea." },
				{ "sm_greater_stamina", "Greater Stamina Mead" },
				{ "sm_greater_stamina_description", "When you're in a bind and need that quick fix!" },
				{ "sm_greater_health", "Lingering Health Mead" },
				{ "sm_greater_health_description", "You're not dead yet. Take a swig and get back in there. RAWR!" },
				{ "sm_exp_buff", "Skills Growth Mead" },
				{ "sm_exp_buff_description", "You gain greater insight and able to hone your skills much faster." },
				{ "sm_warm_buff", "Quick Dry Mead" },
				{ "sm_warm_buff_description", "This mead warms you up just enough to get dry!" },
				{ "sm_fast_attack_buff", "Fast Attack Mead" },
				{ "sm_fast_attack_description", "Whether you need to mine it fast or kill it quick, this mead will do the trick." },
				{ "sm_silent", "Silent But Deadly Mead" },
				{ "sm_silent_description", "It's those quiet ones that cause the most damage. With this, you will make no noise, allowing you to move, mine and chop in peace. Also effective for back-stabbing." },
				{ "sm_linger_eitr", "Lingering Eitr Mead" },
				{ "sm_linger_eitr_description", "Need. More. Magic." },
				
				{ "item_meadbaseteleport", "Mead Base, Miner's Delight" },
				{ "item_meadbasespeed", "Mead Base, Speedy Retreat" },
				{ "item_meadbaseskilldrain", "Mead Base, Cheat Death" },
				{ "item_meadbaserested", "Mead Base, Comforts of Home" },
				{ "item_meadbasegreaterstamina", "Mead Base, Greater Stamina" },
				{ "item_meadbasegreaterhealth", "Mead Base, Lingering Health" },
				{ "item_meadbaseexp", "Mead Base, Skills Growth" },
				{ "item_meadbasewarm", "Mead Base, Quick Dry" },
				{ "item_meadbasefastattack", "Mead Base, Fast Attack" },
				{ "item_meadbasesilent", "Mead Base, Silent But Deadly" },
				{ "item_meadbaselingereitr", "Mead Base, Lingering Eitr" },
				
				{ "sm_teleport_anything_effect", "Miner's Delight" },
				{ "sm_teleport_anything_tooltip", "Teleport even if you carry non-teleportable items." },
				{ "sm_stamina_greater_effect", "Greater Stamina" },
				{ "sm_greater_stamina_effect_tooltip", "Regenerates stamina fast." },
				{ "sm_speed_buff_effect", "Speed" },
				{ "sm_speed_buff_effect_tooltip", "Increases movement and swim speed for a short time." },
				{ "sm_health_greater_effect", "Lingering Health" },
				{ "sm_greater_health_effect_tooltip", $"Restores {GreaterHealthTotal.Value} health every 10 seconds for {GreaterHealthDuration.Value} seconds." },
				{ "sm_exp_buff_effect", "Skills Growth" },
				{ "sm_exp_effect_tooltip", "Increases the amount of experience earned for skills." },
				{ "sm_softdeath_effect", "Cheat Death" },
				{ "sm_fire_effect", "Quick Dry" },
				{ "sm_fire_tooltip", "Removes Wet effect." },
				{ "sm_fast_attack_effect", "Fast Attack" },
				{ "sm_fast_attack_tooltip", "Increases attack speed, whether with weapon or tool" },
				{ "sm_potion_cooldown_effect", "POTION COOLDOWN" },
				{ "sm_potion_cooldown_tooltip", "You cannot take another utility potion for 2 mins." },
				{ "sm_noise_reduction", "Silent But Deadly" },
				{ "sm_noise_reduction_effect_tooltip", "Elimates noise from movement, mining and chopping trees." },
				{ "se_silent_stop", "You are no longer quiet." },
				{ "sm_linger_eitr_effect", "Lingering Eitr" },
				{ "sm_linger_eitr_effect_tooltip", "Gives a small amount of eitr per tick." }
			});
	    }
	}
}
