/*
 * Scales a swarm's center collider and its effect from a radius, reports that radius and stores a
 * group ID. When enabled, it sets itself at a fixed local offset.
 */
using UnityEngine;


public class SwarmCenter : MonoBehaviour
{	
	[SerializeField] 
	private GameObject colliderSize;
	[SerializeField]
	private GameObject fxSize;
	[SerializeField]
	private GameObject sphereCollider;
	
	private int groupId;
	private bool isPlayer;
	
	
	public void UpdateColliderSize(float radius)
    {
        // A radius of 0 or less becomes 0.1, and the effect copies this uniform scale before the
        // collider's height is reset to 1.
        colliderSize.transform.localScale = Vector3.one * Mathf.Max(0.1f, radius);
		fxSize.transform.localScale = colliderSize.transform.localScale;
		
		// Set collider height to one because of the used model
		colliderSize.transform.localScale = new Vector3(colliderSize.transform.localScale.x, 1.0f, colliderSize.transform.localScale.z);
	}
	
	
	public int GetGroupID()
	{
		return groupId;
	}
	
	public void SetGroupID(int id)
	{
		groupId = id;
	}
	
	
	public float GetSwarmRadius()
	{
		return colliderSize.transform.localScale.x;
	}
	
	
	public bool IsPlayerSwarm()
	{
		// The parent transform must carry a SwarmController for this lookup.
		return transform.parent.GetComponent<SwarmController>().IsPlayerSwarm();
	}
	
	
	void OnEnable()
	{
		transform.localPosition = new Vector3(0.0f, 0.0f, 0.65f);
	}
}
