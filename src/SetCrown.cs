/*
 * Shows a crown image on a swarm while its owner ranks first on the leaderboard, and re-checks on
 * every leaderboard change event. The handler is subscribed in OnEnable and removed in OnDisable,
 * so a disabled crown gets no updates. Player swarms are ranked by their Photon owner id and bot
 * swarms by a key taken from the group's bot player. Rank 1 shows the crown and activates the
 * effect object, while any other rank hides the crown.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SetCrown : MonoBehaviour
{
    [SerializeField]
    private SwarmController currentSwarmController;
    [SerializeField]
    private Image crownImage;
    [SerializeField]
    private GameObject crownImageFx;

    private void OnEnable ()
    {
        LeaderboardController.OnLeaderboardChanged += HandleOnLeaderboardChanged;
    }

    private void OnDisable ()
    {
        LeaderboardController.OnLeaderboardChanged -= HandleOnLeaderboardChanged;
    }

    void HandleOnLeaderboardChanged (Dictionary<PhotonPlayer, PlayerScore> leaderboard)
    {
        // The crown is hidden during the tutorial and whenever a required controller or the swarm
        // is missing.
        if(TutorialController.Instance == null || TutorialController.Instance.IsInTutorial)
        {
            crownImage.enabled = false;
            return;
        }

        if(LeaderboardController.Instance == null)
        {
            crownImage.enabled = false;
            return;
        }

        if(currentSwarmController == null)
        {
            crownImage.enabled = false;
            return;
        }

        if(currentSwarmController.IsPlayerSwarm() == false)
        {
            if(currentSwarmController.ParentGroup == null || currentSwarmController.ParentGroup.GetComponent<SwarmGroupAIController>() == null)
            {
                crownImage.enabled = false;
                return;
            }
            // Bots are looked up by their BotPlayer hash code plus 1000 rather than by an owner
            // id.
            if(LeaderboardController.Instance.CalcCurrentPlayerRank(currentSwarmController.ParentGroup.GetComponent<SwarmGroupAIController>().BotPlayer.GetHashCode() + 1000) == 1)
            {
                // The effect is activated only when the crown goes from hidden to shown, so
                // repeated events while leading do not restart it; the effect is never deactivated
                // here.
                if(crownImage.enabled == false)
                {
                    crownImage.enabled = true;
                    crownImageFx.SetActive(true);
                }
            }
            else
            {
                crownImage.enabled = false;
            }
        }
        else
        {
            // Player swarms are ranked by the owning Photon player's id.
            if(LeaderboardController.Instance.CalcCurrentPlayerRank(currentSwarmController.photonView.ownerId) == 1)
            {
                if(crownImage.enabled == false)
                {
                    crownImage.enabled = true;
                    crownImageFx.SetActive(true);
                }
            }
            else
            {
                crownImage.enabled = false;
            }
        }
    }
}
