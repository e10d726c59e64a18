/*
 * Drives a tutorial arrow animation. The animator starts when dialog 21 closes, but only on a
 * swarm that is not the player's, and it stops when mission "10" completes.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class TutorialArrowRig : MonoBehaviour
{
	[SerializeField]
	private Animator currentAnimator;

	[SerializeField]
	private SwarmController currentSwarmController;

	private void OnEnable()
	{
		TutorialUIDialog.OnTutorialDialogClosed += OnTutorialDialogClosed;
		MissionController.OnMissionComplete += OnMissionComplete;
	}

	private void OnDisable()
	{
		TutorialUIDialog.OnTutorialDialogClosed -= OnTutorialDialogClosed;
		MissionController.OnMissionComplete -= OnMissionComplete;
	}

	private void OnTutorialDialogClosed(int dialogIndex)
	{
		switch (dialogIndex)
		{
		case 21:
			// The animator is left as it was on the player's own swarm.
			if (!currentSwarmController.IsPlayerSwarm())
			{
				currentAnimator.enabled = true;
			}
			break;
		}
	}

	private void OnMissionComplete(bool wasDailyMission, Mission mission)
	{	
		switch (mission.MissionID)
		{
		case "10":
			currentAnimator.enabled = false;
				break;
		}
	}
}
