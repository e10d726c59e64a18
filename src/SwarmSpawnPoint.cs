/// <summary>
/// This class represents the spawn point for swarms.
/// </summary>
using UnityEngine;

public class SwarmSpawnPoint : MonoBehaviour {

    [SerializeField]
    private ControlType currentControlType;

    [SerializeField]
    private int boidCount;

    /// <summary>
    /// The marker is only for placement in the editor, so it is hidden at runtime.
    /// </summary>
    void OnEnable() {
        GetComponent<Renderer>().enabled = false;
    }
    private void HandleOnRestart() {

    }

    private void Init() {

    }

    private void InitSwarm() {

    }

    public enum ControlType {
        Player = 1, AI = 2, None = 0
    }
}
