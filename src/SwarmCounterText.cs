using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The soldier count shown above a swarm.
/// </summary>
public class SwarmCounterText : MonoBehaviour
{
    [SerializeField]
    private Text textCounter;

    public void SetCounterText(int boidCount)
    {
        textCounter.text = boidCount.ToString();
    }
}
