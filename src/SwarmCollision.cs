/// <summary>
/// Holds an ordered pair of swarm colliders that are touching. Two pairs share a group pairing when
/// their group IDs match position by position. Equals also requires each position's collider type,
/// attacking or defending, to match, so a pair of groups 1 and 2 does not equal the pair of groups
/// 2 and 1. ToString writes each side as its group ID followed by its collider type.
/// </summary>
public class SwarmCollision
{
	public SwarmCollider	SwarmCollider1;
	public SwarmCollider	SwarmCollider2;
	
	
	public SwarmCollision(SwarmCollider swarmCollider1, SwarmCollider swarmCollider2){
		SwarmCollider1 = swarmCollider1;
		SwarmCollider2 = swarmCollider2;
	}
	
	
	public bool IsSameSwarmGroup(SwarmCollision swarmCollision)
	{
		if (SwarmCollider1.CurrentSwarmController.GetGroupId() == swarmCollision.SwarmCollider1.CurrentSwarmController.GetGroupId()
				&& SwarmCollider2.CurrentSwarmController.GetGroupId() == swarmCollision.SwarmCollider2.CurrentSwarmController.GetGroupId())
		{
			return true;
		}
		return false;
	}
	
	
	public bool Equals(SwarmCollision swarmCollision)
	{
		if (SwarmCollider1.CurrentSwarmController.GetGroupId() == swarmCollision.SwarmCollider1.CurrentSwarmController.GetGroupId()
				&& SwarmCollider2.CurrentSwarmController.GetGroupId() == swarmCollision.SwarmCollider2.CurrentSwarmController.GetGroupId()
					&& SwarmCollider1.CurrentColliderType == swarmCollision.SwarmCollider1.CurrentColliderType
						&& SwarmCollider2.CurrentColliderType == swarmCollision.SwarmCollider2.CurrentColliderType){
			return true;
		}
		return false;
	}
	
	
	public string ToString(){
		return SwarmCollider1.CurrentSwarmController.GetGroupId()+" ("+SwarmCollider1.CurrentColliderType.ToString()+") - "+
            SwarmCollider2.CurrentSwarmController.GetGroupId()+" ("+SwarmCollider2.CurrentColliderType.ToString()+") ";
	}
}
