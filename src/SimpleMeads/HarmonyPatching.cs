/*
 * Harmony patches that change player behaviour while this mod's status effects are active, each
 * one asking the character's status-effect manager for an effect by name. Two postfixes override
 * the game's teleport and hard-death results. A postfix on every physics step settles overlaps
 * between rested effects, strips Wet, and starts the shared potion cooldown as buffs run out. The
 * swim and animation patches read the static speeds that SimpleMeads fills from config.
 */
using HarmonyLib;
using Jotunn.Extensions;
using UnityEngine;

namespace SimpleMeads {
	[HarmonyPatch]
	public class CheckForTeleport {
	    /// <summary>
	    /// Postfix that runs after the game's own check and can only turn the result to true, so
	    /// carried items count as teleportable whenever SM_Teleport_Anything is present; without
	    /// the effect the game's answer passes through unchanged.
	    /// </summary>
	    [HarmonyPatch(typeof(Humanoid), "IsTeleportable"), HarmonyPostfix]
		static void DoTeleport(ref Humanoid __instance, ref bool __result) {
			if (__instance.GetSEMan().HaveStatusEffect("SM_Teleport_Anything")) {
	        	__result = true;
	        }
		}
	}
	
	[HarmonyPatch]
	public static class CheckForHardDeath {
		/// <summary>
		/// While SM_Soft_Death is active, HardDeath's result is forced to false; otherwise the
		/// original return value stands.
		/// </summary>
		[HarmonyPatch(typeof(Player), "HardDeath"), HarmonyPostfix]
		static void CheckDeath(ref Player __instance, ref bool __result) {
			if (__instance.GetSEMan().HaveStatusEffect("SM_Soft_Death")) {
				__result = false;
			}
		}
	}
	
	[HarmonyPatch]
	public static class PlayerUpdate {
		/// <summary>
		/// Runs after every physics step of each Player, so every check below repeats many times
		/// per second.
		/// </summary>
		[HarmonyPatch(typeof(Player), "FixedUpdate"), HarmonyPostfix]
		static void CheckDeath(ref Player __instance) {
			// When both the game's Rested and this mod's SM_Rested are present, the one with less
			// time left is removed. Example: Rested has 300 s and SM_Rested 500 s, so seR < sm and
			// Rested goes; on a tie the else branch also removes Rested.
			if (__instance.GetSEMan().HaveStatusEffect("Rested") && __instance.GetSEMan().HaveStatusEffect("SM_Rested")) {
				float seR = __instance.GetSEMan().GetStatusEffect("Rested".GetStableHashCode()).GetRemaningTime();
				float sm = __instance.GetSEMan().GetStatusEffect("SM_Rested".GetStableHashCode()).GetRemaningTime();
				if (seR > sm) {
					__instance.GetSEMan().RemoveStatusEffect("SM_Rested".GetStableHashCode());
				} else {
					__instance.GetSEMan().RemoveStatusEffect("Rested".GetStableHashCode());
				}
			}
			// Wet is removed on each step while SM_Quick_Dry lasts, so getting wet again is undone
			// on the next step.
			if (__instance.GetSEMan().HaveStatusEffect("SM_Quick_Dry") && __instance.GetSEMan().HaveStatusEffect("Wet")) {
				__instance.GetSEMan().RemoveStatusEffect("Wet".GetStableHashCode());
            }
			// Once a buff has 0.03 s or less left, the shared SM_Potion_Cooldown is added. That
			// window can span more than one physics step, so the add may run on consecutive steps.
			// The same pattern repeats for the six effects checked here, from SM_Fast_Attack
			// through SE_NoMobs.
			if (__instance.GetSEMan().HaveStatusEffect("SM_Fast_Attack") && __instance.GetSEMan().GetStatusEffect("SM_Fast_Attack".GetStableHashCode()).GetRemaningTime() <= 0.03) {
				__instance.GetSEMan().AddStatusEffect("SM_Potion_Cooldown".GetStableHashCode(), true, 0, 0.0f);
            }
			if (__instance.GetSEMan().HaveStatusEffect("SM_Exp_Buff") && __instance.GetSEMan().GetStatusEffect("SM_Exp_Buff".GetStableHashCode()).GetRemaningTime() <= 0.03) {
				__instance.GetSEMan().AddStatusEffect("SM_Potion_Cooldown".GetStableHashCode(), true, 0, 0.0f);
            }
			if (__instance.GetSEMan().HaveStatusEffect("SM_Soft_Death") && __instance.GetSEMan().GetStatusEffect("SM_Soft_Death".GetStableHashCode()).GetRemaningTime() <= 0.03) {
				__instance.GetSEMan().AddStatusEffect("SM_Potion_Cooldown".GetStableHashCode(), true, 0, 0.0f);
            }
			if (__instance.GetSEMan().HaveStatusEffect("SM_Speed_Buff") && __instance.GetSEMan().GetStatusEffect("SM_Speed_Buff".GetStableHashCode()).GetRemaningTime() <= 0.03) {
				__instance.GetSEMan().AddStatusEffect("SM_Potion_Cooldown".GetStableHashCode(), true, 0, 0.0f);
            }
			if (__instance.GetSEMan().HaveStatusEffect("SM_Teleport_Anything") && __instance.GetSEMan().GetStatusEffect("SM_Teleport_Anything".GetStableHashCode()).GetRemaningTime() <= 0.03) {
				__instance.GetSEMan().AddStatusEffect("SM_Potion_Cooldown".GetStableHashCode(), true, 0, 0.0f);
            }
			if (__instance.GetSEMan().HaveStatusEffect("SE_NoMobs") && __instance.GetSEMan().GetStatusEffect("SE_NoMobs".GetStableHashCode()).GetRemaningTime() <= 0.03) {
				__instance.GetSEMan().AddStatusEffect("SM_Potion_Cooldown".GetStableHashCode(), true, 0, 0.0f);
            }
		}
	}
	
	[HarmonyPatch]
	public static class CheckForSwimming {
		[HarmonyPatch(typeof(Player), "OnSwimming"), HarmonyPostfix]
		static void SpeedSwimming(ref Player __instance, ref Vector3 targetVel) {
			// Swim speed is written on every swim update: the configured value while SM_Speed_Buff
			// is active, otherwise a fixed 2, which replaces whatever value the player had.
			if (__instance.GetSEMan().HaveStatusEffect("SM_Speed_Buff")) {
            	__instance.m_swimSpeed = SimpleMeads.swimSpeed;
            	return;
            }
            __instance.m_swimSpeed = 2f;
		}
	}
	
	[HarmonyPatch]
	public static class CheckForAttack {
		/// <summary>
		/// Prefix on the animation event's fixed update, with Harmony injecting the private
		/// m_character and m_animator fields through the triple-underscore parameters. While
		/// SM_Fast_Attack is active, the animator runs at faSpeed (default 1.8) and 4 stamina is
		/// added on each call.
		/// </summary>
		[HarmonyPatch(typeof(CharacterAnimEvent), "CustomFixedUpdate"), HarmonyPrefix]
		private static void Prefix(Character ___m_character, ref Animator ___m_animator) {
			if (___m_character.GetSEMan().HaveStatusEffect("SM_Fast_Attack")) {
				___m_animator.speed = SimpleMeads.faSpeed;
				___m_character.AddStamina(4f);
			}
		}
	}
}
