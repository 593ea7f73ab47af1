// A plain stand-in for the game Valheim: only the members that Simple Meads calls, and the game's own calls that make them run.
// The methods that the mod's Harmony patches name are public and never inlined, so that a patch applies to every call.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Jotunn.Extensions;
using UnityEngine;

public class StatusEffect : ScriptableObject {
	public float m_ttl;
	public float m_time;
	protected Character m_character;

	public StatusEffect Clone() => (StatusEffect)MemberwiseClone();
	public virtual bool CanAdd(Character character) => true;
	public virtual void Setup(Character character) => m_character = character;
	public virtual void UpdateStatusEffect(float dt) => m_time += dt;
	public virtual void OnDestroy() {
	}
	public virtual void ModifyNoise(float baseNoise, ref float noise) {
	}
	public float GetRemaningTime() => m_ttl - m_time;
	public bool IsDone() => m_ttl > 0f && m_time >= m_ttl;
}

public class SE_Stats : StatusEffect {
	public float m_healthPerTick;
	public float m_tickInterval;
	public float m_staminaOverTime;
	public float m_staminaOverTimeDuration;
	public float m_raiseSkillModifier;
	public float m_speedModifier;
	public float m_eitrRegenMultiplier;
}

public class SE_Rested : SE_Stats {
}

public class ObjectDB {
	public static ObjectDB instance = new ObjectDB();
	public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();
}

public class SEMan {
	private readonly Character m_character;
	private readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();

	public SEMan(Character character) {
		m_character = character;
	}
	public bool HaveStatusEffect(string name) => m_statusEffects.Any(effect => effect.name == name);
	public StatusEffect GetStatusEffect(int nameHash) => m_statusEffects.FirstOrDefault(effect => effect.name.GetStableHashCode() == nameHash);
	public List<StatusEffect> GetStatusEffects() => m_statusEffects;
	/// <summary>
	/// itemLevel and skillLevel are ignored in this stub, whereas the game passes them to the new
	/// effect's SetLevel.
	/// </summary>
	public void AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f) {
		StatusEffect active = GetStatusEffect(nameHash);
		if (active != null) {
			if (resetTime) {
				active.m_time = 0f;
			}
			return;
		}
		StatusEffect prefab = ObjectDB.instance.m_StatusEffects.FirstOrDefault(effect => effect.name.GetStableHashCode() == nameHash);
		if (prefab == null || !prefab.CanAdd(m_character)) {
			return;
		}
		StatusEffect effect = prefab.Clone();
		effect.Setup(m_character);
		m_statusEffects.Add(effect);
	}
	public void RemoveStatusEffect(int nameHash, bool quiet = false) {
		StatusEffect effect = GetStatusEffect(nameHash);
		if (effect != null) {
			effect.OnDestroy();
			m_statusEffects.Remove(effect);
		}
	}
	public void Update(float dt) {
		foreach (StatusEffect effect in m_statusEffects.ToList()) {
			effect.UpdateStatusEffect(dt);
		}
		foreach (StatusEffect effect in m_statusEffects.Where(effect => effect.IsDone()).ToList()) {
			effect.OnDestroy();
			m_statusEffects.Remove(effect);
		}
	}
	public void ModifyNoise(float baseNoise, ref float noise) {
		foreach (StatusEffect effect in m_statusEffects) {
			effect.ModifyNoise(baseNoise, ref noise);
		}
	}
}

public class Character : MonoBehaviour {
	private SEMan m_seman;
	public float m_stamina;
	public float m_swimSpeed = 2f;

	public SEMan GetSEMan() => m_seman ??= new SEMan(this);
	public void AddStamina(float v) => m_stamina += v;
	public virtual void OnSwimming(Vector3 targetVel, float dt) {
	}
}

public class Humanoid : Character {
	public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool IsTeleportable() => m_inventory.All(item => item.m_shared.m_teleportable);
}

public class Player : Humanoid {
	/// <summary>
	/// A physics step here only advances the status effects, whereas the game's step also updates
	/// the player's movement, stamina and much more.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void FixedUpdate() => GetSEMan().Update(Time.fixedDeltaTime);

	// In this stand-in every death would cost skills.
	[MethodImpl(MethodImplOptions.NoInlining)]
	public bool HardDeath() => true;

	/// <summary>
	/// The body is empty in this stub, whereas the game's player loses stamina while swimming.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public override void OnSwimming(Vector3 targetVel, float dt) {
	}
}

public class CharacterAnimEvent : MonoBehaviour {
	private Character m_character;
	private Animator m_animator;

	private void Awake() {
		m_character = GetComponent<Character>();
		m_animator = GetComponent<Animator>();
	}
	[MethodImpl(MethodImplOptions.NoInlining)]
	public void CustomFixedUpdate(float fixedDeltaTime) {
	}
}

public class ItemDrop : MonoBehaviour {
	public ItemData m_itemData = new ItemData();

	public class ItemData {
		public SharedData m_shared = new SharedData();

		public class SharedData {
			public string m_name;
			public bool m_teleportable = true;
			// The missing art: one blank icon.
			public Sprite[] m_icons = { new Sprite { name = "blank" } };
			public Attack m_attack = new Attack();
		}
	}
}

public class Attack {
	public float m_attackHitNoise;
}

public class VisEquipment : MonoBehaviour {
	public Transform m_rightHand;
}
