/*
 * Switches a hit-area animator between low-energy, idle and focus triggers for one swarm. OnEnable
 * and the static no-energy event both choose between showing low energy and running the polling
 * coroutine. OnDisable unsubscribes and stops that coroutine. The coroutine waits each fixed step
 * until the parent group and its energy exist. Then, every 0.5 seconds until the group has no
 * energy, it looks for a known enemy facing this swarm within 45 degrees that this swarm is not
 * facing back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SetSwarmIndicator : MonoBehaviour
{
	[SerializeField]
	private SwarmController	currentSwarmController;
	[SerializeField]
	private Animator 		currentHitAreaAnimator;
	
	
	void OnEnable()
	{
		SwarmEnergy.OnIsNoEnergyState += HandleOnIsNoEnergyState;
		
		if (currentSwarmController.ParentGroup != null && currentSwarmController.ParentGroup.CurrentSwarmEnergy != null && currentSwarmController.ParentGroup.CurrentSwarmEnergy.IsInNoEnergyState)
		{
			StopAllCoroutines();
			currentHitAreaAnimator.SetTrigger("StartLowEnergie");
		}
		else
		{
			StartCoroutine(EvaluateFokusTask());
		}
	}
	
	
	void OnDisable()
	{
		SwarmEnergy.OnIsNoEnergyState -= HandleOnIsNoEnergyState;
		
		StopAllCoroutines();
	}
	
	
	void HandleOnIsNoEnergyState(bool isNoEnergy, int groupID, bool isMine, bool isPlayerGroup)
	{
		// The event is raised for every group, so only the group whose ID matches this swarm's is
		// handled.
		if (currentSwarmController.GetGroupId() == groupID)
		{
			if (isNoEnergy)
			{
				StopAllCoroutines();
				currentHitAreaAnimator.SetTrigger("StartLowEnergie");
			}
			else
			{
				StartCoroutine(EvaluateFokusTask());
			}
		}
	}
	
	
	IEnumerator EvaluateFokusTask()
	{
		currentHitAreaAnimator.SetTrigger("StartIdle");
		while (currentSwarmController.ParentGroup == null || currentSwarmController.ParentGroup.CurrentSwarmEnergy == null)
		{
			yield return new WaitForFixedUpdate();
		}
		
		while (!currentSwarmController.ParentGroup.CurrentSwarmEnergy.IsInNoEnergyState)
		{
			yield return new WaitForSeconds(0.5f);
			
			bool isInFocus = false;
			for (int i = 0; i < currentSwarmController.ParentGroup.AiVision.GetKnownEnemySwarms().Count; i++)
			{
				KnownEnemySwarm swarmEnemy = currentSwarmController.ParentGroup.AiVision.GetKnownEnemySwarms()[i];
				if (AiVision.IsEnemyFacingMe(currentSwarmController, swarmEnemy.Swarm, 45.0f) && !AiVision.IsFacingEnemy(currentSwarmController, swarmEnemy.Swarm, 45.0f))
				{
					currentHitAreaAnimator.SetTrigger("StartFocus");
					isInFocus = true;
				}
			}
			// Idle is set only when no enemy passed the facing test in this pass.
			if (!isInFocus)
			{
				currentHitAreaAnimator.SetTrigger("StartIdle");
			}
		}
	}
}
