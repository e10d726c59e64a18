/*
 * Tracks one swarm group's energy, clamped between zero and EnergyMax, and charges or refunds it
 * for splitting, arrow shots, formations, fighting and hero skills. Every change goes through the
 * CurrentEnergy setter, which pushes the value to the owning SwarmGroupController and moves the
 * group into or out of a no-energy state that most Use methods check before acting. Static events
 * report losses, runestone gains and no-energy transitions, with the loss and gain events raised
 * only for the local player's own group.
 */
using UnityEngine;

public class SwarmEnergy 
{
	public delegate void OnEnergyGainHandler(int amount, int groupID);
	public static event OnEnergyGainHandler OnEnergyGain;

	public delegate void OnEnergyLoseHandler(int amount, bool fight, int groupID);
	public static event OnEnergyLoseHandler OnEnergyLose;
	public delegate void OnNoEnergyStateHandler (bool isNoEnergy, int groupID, bool isMine, bool isPlayerGroup);
	public static event OnNoEnergyStateHandler OnIsNoEnergyState;

	/// <summary>
	/// The setter is the single place where a change takes effect: it clamps the value, forwards it
	/// to the controller, and then checks the no-energy thresholds.
	/// </summary>
	public int CurrentEnergy
	{
		get
		{
			return Mathf.Clamp (currentEnergy, 0, EnergyMax);
		}
		set
		{
			currentEnergy = Mathf.Clamp (value, 0, EnergyMax);

			currentSwarmGroupController.TargetSwarmEnergy = currentEnergy;

			currentSwarmGroupController.UpdateGroupEnergy (currentEnergy);

			// This runs on every assignment below 10, so the event with true is raised again on
			// each further change while energy stays low, not only on entry.
			if(currentEnergy < 10)//if swarm is about to die set offline state
			{
				IsInNoEnergyState = true;
				currentSwarmGroupController.SetInNoEnergyState (IsInNoEnergyState);

				if (OnIsNoEnergyState != null)
					OnIsNoEnergyState (true, currentSwarmGroupController.GetGroupId (), currentSwarmGroupController.GetGroupId () == PhotonNetwork.player.ID, currentSwarmGroupController.IsPlayerGroup ());
					
			}
			// Leaving the state needs the balancing threshold, not just 10 again; isMine compares
			// the group id with the local Photon player id.
			if (currentEnergy >= Balancing.Instance.EnergyNeededToLeaveNoEnergyState && IsInNoEnergyState) 
			{
				IsInNoEnergyState = false;
				currentSwarmGroupController.SetInNoEnergyState (IsInNoEnergyState);

				if (OnIsNoEnergyState != null)
					OnIsNoEnergyState (false, currentSwarmGroupController.GetGroupId (), currentSwarmGroupController.GetGroupId () == PhotonNetwork.player.ID, currentSwarmGroupController.IsPlayerGroup ());
			}
		}
	}

	/// <summary>
	/// Compares the raw fields with percentage taken as a fraction: with energyMax 200, 0.5 returns
	/// true from 100 upward, equality included.
	/// </summary>
	public bool IsEnergyAboveGivenPercentage(float percentage)
	{
		return (currentEnergy >= (energyMax * percentage));
	}
		

	public bool IsInNoEnergyState = false;
	private int energyMax;
	public int EnergyMax 
	{
		get
		{
			return energyMax;
		}
		set
		{
			energyMax = value;
		}
	}
	private float energyRegenerationFactor = 1f;
	public float EnergyRegenerationFactor
	{
		get
		{
			return energyRegenerationFactor;
		}
		set
		{
			energyRegenerationFactor = value;
		}
	}
	private float energyReduceFactor = 1f;
	public float EnergyReduceFactor
	{
		get
		{
			return energyReduceFactor;
		}
		set
		{
			energyReduceFactor = value;
		}
	}
	/// <summary>
	/// The constructor overwrites this with EnergyMax.
	/// </summary>
	private int currentEnergy = Balancing.Instance.DefaultStartEnergy;
	private SwarmGroupController currentSwarmGroupController;

	/// <summary>
	/// The controller must be assigned first because the CurrentEnergy setter calls into it, and
	/// EnergyMax must be set before CurrentEnergy or the clamp would cut the start value to 0.
	/// </summary>
	public SwarmEnergy(SwarmGroupController swarmGroupController, int energyMax, float energyRegen, float energyReduce) 
	{
		currentSwarmGroupController = swarmGroupController;
		EnergyMax = energyMax;
		CurrentEnergy = energyMax;
		EnergyRegenerationFactor = energyRegen;
		EnergyReduceFactor = energyReduce;
	}

	/// <summary>
	/// The check uses the unrounded scaled cost and the rounded value is then deducted: a cost of
	/// 20 with factor 1.5 needs 30 and removes 30.
	/// </summary>
	public bool UseSplit()
	{
		if (IsInNoEnergyState)
			return false;
		if (CurrentEnergy < Balancing.Instance.EnergyCostSplit * energyReduceFactor)
		{
			return false;
		}
		LoseEnergy(Mathf.RoundToInt(Balancing.Instance.EnergyCostSplit * energyReduceFactor));
		
		return true;
	}

	public bool UseShootArrows()
	{
		if (IsInNoEnergyState)
			return false;
		if (CurrentEnergy < Balancing.Instance.EnergyCostArrowShot * energyReduceFactor)
		{
			return false;
		}
		LoseEnergy(Mathf.RoundToInt(Balancing.Instance.EnergyCostArrowShot  * energyReduceFactor));
		return true;
	}

	/// <summary>
	/// Circle restores rather than costs energy, using the balancing amount scaled by the
	/// regeneration factor; other formations give 0. Because CurrentEnergy is clamped at 0 from
	/// below, a non-negative amount always passes the check, the no-energy state is not checked,
	/// and the energy is only added while a tutorial step is active.
	/// </summary>
	public bool UseSpecialFormation(Enums.ArmyFormation formation)
	{
		int energyCost = 0;
		switch (formation) 
		{
		case Enums.ArmyFormation.Circle:
			energyCost = Balancing.Instance.EnergyRestoreInCircleFormation;
			break;
		}
		energyCost = Mathf.RoundToInt(energyCost * EnergyRegenerationFactor);
		if (CurrentEnergy < -energyCost) 
		{
			return false;
		}
		if (TutorialController.Instance.CurrentTutorialStep != Enums.TutorialPart.None)
		{
			AddEnergy (energyCost);
		}
		return true;
	}

	/// <summary>
	/// Only Circle carries a cost; any other formation costs 0 and succeeds unless the group is in
	/// the no-energy state.
	/// </summary>
	public bool UseChangeFormation(Enums.ArmyFormation formation)
	{
		if (IsInNoEnergyState)
			return false;
		
		int energyCost = 0;
		switch (formation) 
		{
		case Enums.ArmyFormation.Circle:
			energyCost = Balancing.Instance.EnergyCostFormationChangeCircle;
			break;
		}
		if (CurrentEnergy < energyCost) 
		{
			return false;
		}
		LoseEnergy(Mathf.RoundToInt(energyCost  * energyReduceFactor));
		return true;
	}

	/// <summary>
	/// Deducts the per-second fight cost scaled by the reduce factor and flags it as a fight loss
	/// for the event; the setter's clamp keeps the result at 0 or above.
	/// </summary>
	public void UseFight()
	{
		if (IsInNoEnergyState)
			return;
		LoseEnergy(Mathf.RoundToInt(Balancing.Instance.EnergyCostPerSecondInFight  * energyReduceFactor), true);
		if(CurrentEnergy < 0)
		{
			CurrentEnergy = 0;
		}
	}
	/// <summary>
	/// Adds energy only while in the no-energy state; once the total reaches the leave threshold,
	/// the setter clears the state.
	/// </summary>
	public void RestoreEnergyInNoEnergyState()
	{
		if (IsInNoEnergyState) 
		{
			CurrentEnergy += Balancing.Instance.EnergyRestoreInNoEnergyMode;
		}
	}

	/// <summary>
	/// Unlike the Use methods, this ignores the no-energy state and checks no balance; the setter
	/// floors the result at 0.
	/// </summary>
	public void UserHeroAbility(HeroSkill skill)
	{
		LoseEnergy(Mathf.RoundToInt(skill.CastEnergyCost  * energyReduceFactor));
	}

	/// <summary>
	/// The event fires before the deduction and reports the requested amount, not the amount
	/// actually lost: at 5 energy, losing 20 reports 20 and leaves 0.
	/// </summary>
	public void LoseEnergy(int amount, bool fight = false)
	{
		if (OnEnergyLose != null && currentSwarmGroupController.IsPlayerGroup() && currentSwarmGroupController.IsOwner())
					OnEnergyLose (amount, fight, currentSwarmGroupController.GetGroupId ());
		CurrentEnergy -= amount;
	}
	/// <summary>
	/// Only runestone gains raise OnEnergyGain, and only for the local player's own group; the
	/// added amount is still capped at EnergyMax.
	/// </summary>
	public void AddEnergy(int amount, bool fromRunestone = false)
	{
		if (fromRunestone && currentSwarmGroupController.IsPlayerGroup() && currentSwarmGroupController.IsOwner() && OnEnergyGain != null)
			OnEnergyGain (amount, currentSwarmGroupController.GetGroupId ());
		CurrentEnergy += amount;
	}
}
