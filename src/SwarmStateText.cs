using UnityEngine;

/// <summary>
/// Slot for a swarm's state label. The swarm prefab keeps a reference to it, but no state is
/// written to it.
/// </summary>
public class SwarmStateText : MonoBehaviour
{
}
