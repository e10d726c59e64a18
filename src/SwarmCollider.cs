/*
 * Tags a swarm's trigger collider and reports overlaps with other swarm colliders to the
 * SwarmsController singleton, starting a collision on enter and stopping it on exit. It listens to
 * SwarmController's static invincibility event. When its own swarm turns non-invincible, it
 * shrinks its transform to 0.01 and restores full scale 0.2 seconds later.
 */
using UnityEngine;

public class SwarmCollider : MonoBehaviour
{	
	
	public enum ColliderType{
		Attacking = 0x01,
		Defending = 0x02,
	}
	
	
	public SwarmController 			CurrentSwarmController;
	public ColliderType				CurrentColliderType;
	
	private Collider 				myCollider;
	
	private Vector3 normalScale = new Vector3(1,1,1);
	private Vector3 smallScale = Vector3.one * 0.01f;
	
	
	
	
	void Awake()
	{
		myCollider		= GetComponent<Collider>();
	}
	
	
	void OnEnable()
	{
		tag = "Swarm";
		
		// Drops any restore still pending from an earlier shrink and sets full scale now, so the
		// collider always starts enabled at normal size.
		CancelInvoke("ResetColliderTransformScale");
		ResetColliderTransformScale();
		
		SwarmController.OnInvincibleSwarm += HandleOnInvincibleSwarm;
	}
	
	
	void OnDisable()
	{
		SwarmController.OnInvincibleSwarm -= HandleOnInvincibleSwarm;
	}
	
	
	void HandleOnInvincibleSwarm(SwarmController swarmController, bool isInvicible)
	{
		
		if (CurrentSwarmController != swarmController)
		{
			return;
		}
		
		if (isInvicible)
		{
			return;
		}
		
		ReduceColliderTransformScale();
	}
	
	
	void OnTriggerEnter(Collider collider)
	{
		if (collider.gameObject.layer != LayerMask.NameToLayer("Swarm"))
		{
			return;
		}
		
		SwarmCollider swarmCollider = collider.gameObject.GetComponent<SwarmCollider>();
		if (swarmCollider == null)
		{
			return;
		}
		
		// Only enter checks that the other collider is active in the hierarchy; exit reports a
		// stop without this check.
		if (!swarmCollider.gameObject.activeInHierarchy)
		{
			return;
		}
		
		SwarmsController.Instance.StartSwarmCollision(this, swarmCollider);
	}


	void OnTriggerExit(Collider collider)
    {
		if (collider.gameObject.layer != LayerMask.NameToLayer("Swarm"))
		{
			return;
		}
		
		SwarmCollider swarmCollider = collider.gameObject.GetComponent<SwarmCollider>();
		if (swarmCollider == null)
		{
			return;
		}
		
        SwarmsController.Instance.StopSwarmCollision(this, swarmCollider);
	}
	
	
	void ReduceColliderTransformScale()
	{
		myCollider.transform.localScale = smallScale;
		CancelInvoke("ResetColliderTransformScale");
		Invoke("ResetColliderTransformScale", 0.2f);
	}
	
	
	void ResetColliderTransformScale()
	{
		myCollider.transform.localScale = normalScale;
	}
}
