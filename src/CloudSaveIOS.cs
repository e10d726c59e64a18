/// <summary>
/// The save game in iCloud's key-value store. A save found there goes to SaveController, which
/// offers it instead of the local one; without iCloud the local save simply stays.
/// </summary>
public static class CloudSaveIOS
{
    private const string SaveKey = "SaveGame";

    private static bool isListening;

    public static void RequestSaveGames()
    {
        if (!isListening)
        {
            isListening = true;
            iCloudManager.OnCloudDataReceivedAction += HandleOnCloudDataReceived;
        }
        iCloudManager.Instance.requestDataForKey(SaveKey);
    }

    public static void SaveGame(SaveGame saveGame)
    {
        iCloudManager.Instance.setData(SaveKey, saveGame.SerializeByteData());
    }

    private static void HandleOnCloudDataReceived(iCloudData data)
    {
        if (data == null || data.key != SaveKey || data.IsEmpty)
        {
            DebugController.Log("CloudSaveIOS: no save game in iCloud");
            return;
        }

        SaveGame saveGame = new SaveGame();
        if (saveGame.DeserializeByteData(data.bytesValue) && SaveController.Instance != null)
        {
            SaveController.Instance.LoadCloudSave(saveGame);
        }
    }
}
