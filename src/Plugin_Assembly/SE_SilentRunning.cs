/*
 * A status effect that lowers the noise its character makes and can also lower the attack hit
 * noise of the item shown in the right hand. CanAdd refuses a second copy by looking for an active
 * effect with this asset's name, which OnEnable stores. UpdateStatusEffect lowers the hit noise
 * once and keeps the old value, and OnDestroy writes that value back. ModifyNoise either scales
 * the noise or, in silent running mode, pushes it toward zero.
 */
using HarmonyLib;
using UnityEngine;

namespace SimpleMeads;

public class SE_SilentRunning : SE_Stats
{
	[Header("__Silent Running__")]
	public float m_noiseModifier;

	public bool m_silentrunning;
	public float m_weaponNoiseReduction;

	private string m_prefabNameOfThisScriptableObject;
	private ItemDrop.ItemData m_weapon;
	private float hitNoise;
	/// <summary>
	/// Set once the hit noise has been lowered, so the reduction is not repeated and OnDestroy
	/// knows to restore it.
	/// </summary>
	private bool returnNoise = false;

	public void OnEnable() 
	{
		m_prefabNameOfThisScriptableObject = name.ToString() ?? "";
	}

	public override bool CanAdd(Character character) 
	{
		if (character.GetSEMan().HaveStatusEffect(m_prefabNameOfThisScriptableObject)) 
		{
			if(m_enableLogging) Debug.Log("Effect already active: " + m_prefabNameOfThisScriptableObject);
			return false;
		}
		return base.CanAdd(character);
	}

	public override void Setup(Character character) 
	{
		base.Setup(character);
	}

	public override void UpdateStatusEffect(float dt) 
	{
        if (m_weaponNoiseReduction > 0f && !returnNoise && m_character.GetComponentInChildren<VisEquipment>().m_rightHand.gameObject.GetComponent<ItemDrop>() != null)
        {
            m_weapon = m_character.GetComponentInChildren<VisEquipment>().m_rightHand.gameObject.GetComponent<ItemDrop>().m_itemData;
			if(m_enableLogging) Debug.Log("Character Weapon = " + m_weapon.m_shared.m_name);

			hitNoise = m_weapon.m_shared.m_attack.m_attackHitNoise;
			if(m_enableLogging) Debug.Log("Base Hit Noise = " +hitNoise.ToString());

			// For example, a base hit noise of 50 with a reduction of 20 gives 30.
			m_weapon.m_shared.m_attack.m_attackHitNoise = hitNoise - m_weaponNoiseReduction;
			if(m_enableLogging) Debug.Log("Reduced Hit Noise = " +m_weapon.m_shared.m_attack.m_attackHitNoise.ToString());

			returnNoise = true;
        }
        base.UpdateStatusEffect(dt);
	}

	public override void OnDestroy() 
	{
		if (returnNoise) 
		{
            m_weapon.m_shared.m_attack.m_attackHitNoise = hitNoise;
            if (m_enableLogging) Debug.Log("Hit Noise = " + hitNoise.ToString());
        }
        base.OnDestroy();
	}

	public override void ModifyNoise(float baseNoise, ref float noise) 
	{
		if (m_noiseModifier != 0f && m_silentrunning == false)
		{
			// For example, a baseNoise of 10 with a modifier of -0.5 adds -5.
			noise += baseNoise * m_noiseModifier;
            if (m_enableLogging) Debug.Log("Noise set to: " + noise.ToString());
		}

		if (m_silentrunning == true) 
		{
			// Any baseNoise up to 1000 ends at 0, while 1200 leaves 200.
			noise = baseNoise - 1000f;
            if (noise <= 0f) noise = 0f;
            if (m_enableLogging) Debug.Log("You are in Silent Running mode "); 
        }
	}

	[Header("Logging")]
	public bool m_enableLogging = true;
}
