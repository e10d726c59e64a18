using UnityEngine;

/// <summary>
/// Ends the game from the exit dialog, after the save game is written.
/// </summary>
public class ExitController : MonoBehaviour
{
    public static ExitController Instance;

    private void Awake()
    {
        Instance = this;
    }

    public void QuitGame()
    {
        if (SaveController.Instance != null)
        {
            SaveController.Instance.Save();
        }
        Application.Quit();
    }
}
