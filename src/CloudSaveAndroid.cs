/// <summary>
/// The save game in Google Play Games' saved games. Without a signed-in account nothing is sent
/// or read, and SaveController goes on with its local save.
/// </summary>
public static class CloudSaveAndroid
{
    private const string SnapshotName = "TinyArmiesSave";

    private static bool isListening;

    private static void Listen()
    {
        if (isListening)
        {
            return;
        }
        isListening = true;
        GooglePlaySavedGamesManager.ActionGameSaveResult += HandleActionGameSaveResult;
        GooglePlaySavedGamesManager.ActionAvailableGameSavesLoaded += HandleActionAvailableGameSavesLoaded;
    }

    /// <summary>
    /// Asks for the saved games stored for this account.
    /// </summary>
    public static void RequestSaveGame()
    {
        Listen();
        GooglePlaySavedGamesManager.Instance.LoadAvailableSavedGames();
    }

    public static void SaveGame(SaveGame saveGame)
    {
        if (!GooglePlayConnection.IsConnected)
        {
            DebugController.Log("CloudSaveAndroid: not connected to Google Play Games, only the local save is kept");
            return;
        }

        Listen();
        GooglePlaySavedGamesManager.Instance.CreateNewSnapshot(SnapshotName, "Tiny Armies", saveGame.SerializeByteData(), saveGame.PlayedTime);
    }

    private static void HandleActionGameSaveResult(GooglePlayResult result)
    {
        if (result.IsSucceeded)
        {
            DebugController.Log("CloudSaveAndroid: game saved to the cloud");
        }
        else
        {
            DebugController.LogWarning("CloudSaveAndroid: cloud save failed: " + result.Message);
        }
    }

    private static void HandleActionAvailableGameSavesLoaded(GooglePlayResult result)
    {
        if (!result.IsSucceeded)
        {
            DebugController.LogWarning("CloudSaveAndroid: no cloud saves: " + result.Message);
        }
    }
}
