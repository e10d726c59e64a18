/*
 * While two swarms' merge triggers overlap, asks SwarmsController to merge this swarm with the
 * other, if the other object carries a MergeSwarmCollider and is active.
 */
using UnityEngine;

public class MergeSwarmCollider : MonoBehaviour
{
    public SwarmController CurrentSwarmController;

    void OnTriggerStay(Collider collider)
    {
        if (collider.gameObject.layer != LayerMask.NameToLayer("MergeSwarm"))
        {
            return;
        }

        MergeSwarmCollider mergeSwarmCollider = collider.gameObject.GetComponent<MergeSwarmCollider>();

        if (mergeSwarmCollider == null)
        {
            return;
        }

        if (!mergeSwarmCollider.gameObject.activeInHierarchy)
        {
            return;
        }

        SwarmsController.Instance.FinishMerge(CurrentSwarmController, mergeSwarmCollider.CurrentSwarmController);
    }
}
