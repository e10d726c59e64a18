/*
 * Shows and hides pooled visual effects on a swarm. Each effect is taken from FXPool, parented
 * under the FX transform (wild strike under SwarmCenter), kept in its own field, and later handed
 * back with FreePooledObject. The hand-back happens when the matching Set call switches the effect
 * off, when a stop method queued with Invoke runs, or when the component is disabled. Grow, shrink
 * and shield cancel their pending stop and free the old object before starting again. The stop
 * methods null-check and clear their field, so a stop that runs after the object is gone does
 * nothing.
 */
using UnityEngine;

public class SwarmFX : MonoBehaviour {

	[SerializeField]
	private Transform FX;
	[SerializeField]
	private Transform SwarmCenter;

	/// <summary>
	/// Holds the active low energy effect instance taken from the pool, or null.
	/// </summary>
	private GameObject lowEnergyFxPrefab;

	private GameObject invincibleFx;

	private GameObject protectionShieldFx;

	private GameObject wildStrikeSpawnFx;
	private GameObject lightningStrikeSpawnFx;

	private GameObject splitFx;

	private GameObject armyGrowFx;

	private GameObject armyShrinkFx;

	/// <summary>
	/// A grow effect still playing is stopped and its queued stop cancelled first; otherwise the
	/// old Invoke would free the new object before its two seconds are up.
	/// </summary>
	public void SetArmyGrowFx()
	{
		if(armyGrowFx != null)
		{
			CancelInvoke("StopArmyGrowFx");
			StopArmyGrowFx();
		}

		armyGrowFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.ArmyGrowFx);
		if (armyGrowFx != null) 
		{
			armyGrowFx.transform.SetParent(FX);
			armyGrowFx.transform.localPosition = Vector3.zero;
			// Grow uses a fixed scale of 0.4, while shrink derives its scale from the swarm
			// strength.
			armyGrowFx.transform.localScale = Vector3.one * 0.4f;
			
			armyGrowFx.SetActive(true);
			Invoke("StopArmyGrowFx", 2f);

		}
	}

	/// <summary>
	/// Follows the same restart pattern as grow; the scale comes from Helpers.FXLinear applied to
	/// swarmStrength with the constants 1, 10, 2 and 2.8.
	/// </summary>
	public void SetArmyShrinkFx(int swarmStrength)
	{
		if(armyShrinkFx != null)
		{
			CancelInvoke("StopArmyShrinkFx");
			StopArmyShrinkFx();
		}

		armyShrinkFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.ArmyShrinkFx);
		if (armyShrinkFx != null) 
		{
			armyShrinkFx.transform.SetParent(FX);
			armyShrinkFx.transform.localPosition = Vector3.zero;
			armyShrinkFx.transform.localScale = Vector3.one * Helpers.FXLinear(swarmStrength, 1f, 10f, 2f, 2.8f);
			
			armyShrinkFx.SetActive(true);
			Invoke("StopArmyShrinkFx", 2f);
			
		}
	}
	 
	/// <summary>
	/// Placed at a world position and rotation instead of being parented under FX, and given no
	/// timed stop here; each call overwrites the field.
	/// </summary>
	public void SetSplitFx(Vector3 pos, Quaternion quaternion)
	{
		splitFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.SplitFx);
		if (splitFx != null) {	
			splitFx.transform.position = pos;
			splitFx.transform.rotation = quaternion;
			splitFx.SetActive(true);
		}
	}
		
	/// <summary>
	/// Turning the effect on takes a new pooled object; turning it off returns the held one and
	/// clears the field.
	/// </summary>
	public void SetInvincibleFX(bool isActive)
	{
		if(isActive)
		{
			invincibleFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.InvincibleFX);

			if(invincibleFx != null)
			{
				invincibleFx.transform.SetParent(FX);
				invincibleFx.transform.localPosition = Vector3.zero;
				invincibleFx.transform.localScale = Vector3.one;
				invincibleFx.SetActive(true);
			}
		}
		else
		{
			if(invincibleFx != null)
			{
             FXPool.Instance.FreePooledObject(invincibleFx);
				invincibleFx = null;
			}
		}
	}



	/// <summary>
	/// A held instance is reused on repeated activation, so several calls with true take only one
	/// object from the pool and just re-parent and reset it.
	/// </summary>
	public void SetLowEnergyFX(bool isActive)
	{
		if(isActive)
		{
			if (lowEnergyFxPrefab == null) 
			{
				lowEnergyFxPrefab = FXPool.Instance.GetPooledObject(FXPool.PoolType.LowEnergyFX);
			}
			if(lowEnergyFxPrefab != null)
			{
				lowEnergyFxPrefab.transform.SetParent(FX);
				lowEnergyFxPrefab.transform.localPosition = Vector3.zero;
				lowEnergyFxPrefab.transform.localScale = Vector3.one;
				lowEnergyFxPrefab.SetActive(true);
			}
		}
		else
		{
			// The field is cleared once freed, so the next activation takes a fresh object from
			// the pool.
			if(lowEnergyFxPrefab != null)
			{
				FXPool.Instance.FreePooledObject(lowEnergyFxPrefab);
				lowEnergyFxPrefab = null;
			}
		}
	}

	/// <summary>
	/// Dispatches by effect type; any other type does nothing.
	/// </summary>
	public void SetHeroSkillFx(Enums.EffectType effectType, bool hasHero, bool isFullUpgrade, float duration = 0)
	{
		switch (effectType) 
		{
			case Enums.EffectType.LightningStrike:
				if (hasHero)
				{
					// The previous lightning object is returned before a new one is taken; this
					// effect has no timer and stays until the next cast or until disable.
					if (lightningStrikeSpawnFx != null)
					{
						FXPool.Instance.FreePooledObject(lightningStrikeSpawnFx);
					}
					lightningStrikeSpawnFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.HeroFX_LightningStrikeSpawn);
					if (lightningStrikeSpawnFx != null)
					{
						lightningStrikeSpawnFx.transform.SetParent(FX);
						lightningStrikeSpawnFx.transform.localPosition = Vector3.zero;
						lightningStrikeSpawnFx.transform.localScale = Vector3.one;
						lightningStrikeSpawnFx.SetActive(true);
					}
				}
				break;
			case Enums.EffectType.ProtectiveShield:
				// Cancelling before stopping keeps the old scheduled stop from freeing the shield
				// started below.
				if(protectionShieldFx != null)
				{
					CancelInvoke("StopShildFx");
					StopShildFx();
				}

				if (isFullUpgrade)
				{
					protectionShieldFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.HeroFX_ProtectiveShield_2);
				}
				else 
				{
					protectionShieldFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.HeroFX_ProtectiveShield_1);
				}

				if (protectionShieldFx != null)
				{
					protectionShieldFx.transform.SetParent(FX);
					protectionShieldFx.transform.localPosition = Vector3.zero;
					protectionShieldFx.transform.localScale = Vector3.one;
					protectionShieldFx.SetActive(true);
				}
				//timer == protection duration
				Invoke("StopShildFx", duration);
				break;
			case Enums.EffectType.WildStrike:
				if (isFullUpgrade)
				{
					wildStrikeSpawnFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.HeroFX_WildStrike_2);
				}
				else 
				{
					wildStrikeSpawnFx = FXPool.Instance.GetPooledObject(FXPool.PoolType.HeroFX_WildStrike_1);
				}

				if (wildStrikeSpawnFx != null)
				{
					// Parented under SwarmCenter rather than FX, so it follows the swarm's center.
					wildStrikeSpawnFx.transform.SetParent(SwarmCenter);
					wildStrikeSpawnFx.transform.localPosition = Vector3.zero;
					wildStrikeSpawnFx.transform.localScale = Vector3.one;
					wildStrikeSpawnFx.SetActive(true);
				}

				Invoke("StopWildStrikeFx", duration);
				break;
		}
	}
	/// <summary>
	/// Like the other stop methods, the null check lets a scheduled stop run harmlessly after a
	/// restart or disable has already freed the object.
	/// </summary>
	private void StopShildFx()
	{
		if (protectionShieldFx != null) 
		{
			FXPool.Instance.FreePooledObject(protectionShieldFx);
			protectionShieldFx = null;
		}
	}
	private void StopWildStrikeFx()
	{
		if (wildStrikeSpawnFx != null) 
		{
			FXPool.Instance.FreePooledObject(wildStrikeSpawnFx);
			wildStrikeSpawnFx = null;
		}
	}
	private void StopArmyGrowFx()
	{
		if (armyGrowFx != null) 
		{
			FXPool.Instance.FreePooledObject(armyGrowFx);
			armyGrowFx = null;
		}
	}
	private void StopArmyShrinkFx()
	{
		if (armyShrinkFx != null) 
		{
			FXPool.Instance.FreePooledObject(armyShrinkFx);
			armyShrinkFx = null;
		}
	}

	/// <summary>
	/// Returns every held effect when the component is disabled, so pooled objects are not left
	/// attached to an inactive swarm.
	/// </summary>
	void OnDisable()
	{
		FreeAllFx();
	}

	private void FreeAllFx()
	{
		// Pending stops are cancelled first so none runs later against the cleared fields. Without
		// a pool instance, the method returns before freeing or clearing anything, and the fields
		// stay set.
		CancelInvoke();
		if (FXPool.Instance == null)
		{
			return;
		}
		if (lowEnergyFxPrefab != null)
		{
			FXPool.Instance.FreePooledObject(lowEnergyFxPrefab);
		}
		
		if(invincibleFx != null)
		{			
			FXPool.Instance.FreePooledObject(invincibleFx);
		}

		if (lightningStrikeSpawnFx != null)
		{
			FXPool.Instance.FreePooledObject(lightningStrikeSpawnFx);
		}
		
		if (wildStrikeSpawnFx != null)
		{
			FXPool.Instance.FreePooledObject(wildStrikeSpawnFx);
		}
		
		if (protectionShieldFx != null)
		{
			FXPool.Instance.FreePooledObject(protectionShieldFx);
		}

		if (armyGrowFx != null)
		{
			FXPool.Instance.FreePooledObject(armyGrowFx);
		}
		
		if (armyShrinkFx != null)
		{
			FXPool.Instance.FreePooledObject(armyShrinkFx);
		}

		// The fields are cleared only after all frees, so the next Set call starts from null and
		// takes fresh objects.
		lowEnergyFxPrefab = null;
		invincibleFx = null;
		lightningStrikeSpawnFx = null;
		wildStrikeSpawnFx = null;
		protectionShieldFx = null;
		armyGrowFx = null;
		armyShrinkFx = null;
	}
}
