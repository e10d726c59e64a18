// Stand-in for Stan's Assets' cloud save (GooglePlayConnection, GooglePlaySavedGamesManager,
// iCloudManager): no Google Play Games or iCloud account is signed in here, so connecting stays
// disconnected and every save or load answers "not signed in"; the game keeps its local save.
using System;
using Services;
using UnityEngine;

public class GooglePlayResult
{
    public bool IsSucceeded;
    public string Message;

    public GooglePlayResult(bool isSucceeded, string message)
    {
        IsSucceeded = isSucceeded;
        Message = message;
    }
}

public class GooglePlayConnection : SA_Singleton<GooglePlayConnection>
{
    /// <summary>
    /// This is always false here, even after Connect, whereas the plug-in's property reports
    /// whether a Google Play Games connection is actually established.
    /// </summary>
    public static bool IsConnected
    {
        get { return false; }
    }

    public void Connect()
    {
        Debug.Log("[Google Play Games] connect: no account signed in on this device; staying disconnected");
    }

    public void Disconnect()
    {
        Debug.Log("[Google Play Games] disconnected");
    }
}

public class GooglePlaySavedGamesManager : SA_Singleton<GooglePlaySavedGamesManager>
{
    private const string NotSignedIn = "Not signed in to Google Play Games";

    public static event Action<GooglePlayResult> ActionGameSaveResult;
    public static event Action<GooglePlayResult> ActionAvailableGameSavesLoaded;

    public void ShowSavedGamesUI(string title, int maxNumberOfSavedGamesToShow, bool allowAddButton = true, bool allowDelete = true)
    {
        Debug.Log("[Google Play Games] saved games UI '" + title + "' not shown: " + NotSignedIn);
    }

    public void CreateNewSnapshot(string name, string description, byte[] data, long playedTime)
    {
        Debug.Log("[Google Play Games] snapshot '" + name + "' (" + (data == null ? 0 : data.Length) + " bytes) not saved: " + NotSignedIn);
        ServiceQueue.Post(() =>
        {
            if (ActionGameSaveResult != null)
            {
                ActionGameSaveResult(new GooglePlayResult(false, NotSignedIn));
            }
        });
    }

    public void LoadAvailableSavedGames()
    {
        ServiceQueue.Post(() =>
        {
            if (ActionAvailableGameSavesLoaded != null)
            {
                ActionAvailableGameSavesLoaded(new GooglePlayResult(false, NotSignedIn));
            }
        });
    }
}

public class iCloudData
{
    public string key;
    public byte[] bytesValue;

    public bool IsEmpty
    {
        get { return bytesValue == null || bytesValue.Length == 0; }
    }
}

public class iCloudManager : SA_Singleton<iCloudManager>
{
    public static event Action<iCloudData> OnCloudDataReceivedAction;

    public void init()
    {
        Debug.Log("[iCloud] no iCloud account on this device; cloud storage unavailable");
    }

    /// <summary>
    /// The data is dropped here, so a later requestDataForKey still answers empty, whereas the
    /// plug-in stores it in the iCloud key-value store.
    /// </summary>
    public void setData(string key, byte[] data)
    {
        Debug.Log("[iCloud] '" + key + "' not stored: no iCloud account");
    }

    /// <summary>Answers (next frame) with empty data: nothing is stored in any cloud.</summary>
    public void requestDataForKey(string key)
    {
        ServiceQueue.Post(() =>
        {
            if (OnCloudDataReceivedAction != null)
            {
                OnCloudDataReceivedAction(new iCloudData { key = key });
            }
        });
    }
}
