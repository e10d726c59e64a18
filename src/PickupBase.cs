using UnityEngine;

/// <summary>
/// Base class for all items that can be picked up by swarms.
/// </summary>
public abstract class PickupBase : Photon.MonoBehaviour
{
    /// <summary>
    /// Defines whether or not this pickup can be picked up by
    /// the specified swarm controller.
    /// </summary>
    public abstract bool CanBePickedUpBy(SwarmController swarmController);

    /// <summary>
    /// Action that is performed on the server, when this
    /// pickup is picked up by the specified swarm.
    /// </summary>
    public abstract void OnPickup(SwarmController swarmController);

    /// <summary>
    /// Only the master client detects pickups; other clients learn of them through the buffered
    /// RPC.
    /// </summary>
    private void OnTriggerEnter(Collider collider)
    {
        // Only server knows when a pickup should get "picked up"...
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        if (collider.tag == "Swarm")
        {
            SwarmCollider swarmCollider = collider.gameObject.GetComponent<SwarmCollider>();

            if (swarmCollider == null)
            {
                return;
            }

            // Eligibility is checked here on the master client and checked again in the RPC on
            // each receiving client.
            if (CanBePickedUpBy(swarmCollider.CurrentSwarmController))
            {
                PickupObject(swarmCollider.CurrentSwarmController);
            }
        }
    }

    /// <summary>
    /// To be called by the server, when this pickup is
    /// picked up by the specified SwarmController...
    /// </summary>
    private void PickupObject(SwarmController swarmController)
    {
        if (PhotonNetwork.offlineMode)
        {
            OnPickup(swarmController);
        }
        else
        {
            // The SwarmController's photonView is currently owned by the
            // server, so we need to tell all clients about this pickup...
            photonView.RPC("OnPickup", PhotonTargets.AllBufferedViaServer, swarmController.photonView.viewID);
            Debug.Log("Send by : " + photonView + " parameter " + swarmController.photonView.viewID);
        }
    }

    /// <summary>
    /// Called by the server through a RPC, to tell all clients about
    /// some SwarmController having picked up a pickup...
    /// </summary>
    [PunRPC]
    protected void OnPickup(int viewId)
    {
        // A swarm that no longer exists on this client resolves to null and the pickup is ignored.
        PhotonView view = PhotonView.Find(viewId);
        if (view != null)
        {
            SwarmController swarmController = view.GetComponent<SwarmController>();
            if (CanBePickedUpBy(swarmController))
            {
                OnPickup(swarmController);
            }
        }
    }
}
