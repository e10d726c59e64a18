/*
 * Keeps a static reference to itself and uses DontDestroyOnLoad, so it persists across scene
 * loads.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameUIController : MonoBehaviour {

    public static GameUIController Instance;

    void Awake()
    {
        Instance = this;
        DontDestroyOnLoad(this.gameObject);
    }

}
