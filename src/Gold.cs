using UnityEngine;

/// <summary>
/// A heap of coins on the battlefield. The first living swarm to touch it takes it; when that is
/// the local player's army, the gold goes to the player like treasure gold.
/// </summary>
public class Gold : PickupBase
{
    public delegate void OnPlayerPickedUpGoldHandler(int playerId, Vector3 origin);

    /// <summary>
    /// Raised on every client with the group id of the army that took the gold.
    /// </summary>
    public static event OnPlayerPickedUpGoldHandler OnPlayerPickedUpGold;

    [SerializeField]
    private int goldAmount = 5;

    private bool isPickedUp;

    private void OnEnable()
    {
        isPickedUp = false;
    }

    public override bool CanBePickedUpBy(SwarmController swarmController)
    {
        return !isPickedUp && swarmController != null && swarmController.IsAlive();
    }

    public override void OnPickup(SwarmController swarmController)
    {
        isPickedUp = true;
        int playerId = swarmController.GetGroupId();

        // Human armies carry their owner's player id as group id, so only the local player's own
        // army is paid.
        if (swarmController.IsMine() && playerId == PhotonNetwork.player.ID)
        {
            GameController.Instance.RegisterAndGiveCollectedGold(goldAmount);
            if (MissionController.Instance != null)
            {
                MissionController.Instance.CheckMission(MissionType.Collect, MissionTarget.Gold, goldAmount);
            }
        }

        if (OnPlayerPickedUpGold != null)
        {
            OnPlayerPickedUpGold(playerId, transform.position);
        }

        gameObject.SetActive(false);
    }
}
