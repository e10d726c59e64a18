// Stand-in for Stan's Assets' Android Native / iOS Native device utilities (GooglePlayUtils,
// AndroidNativeUtility, AndroidSocialGate and their results): this is no phone, so there is no
// advertising id, no other app is installed, and a share intent is written to the log.
using System;
using Services;
using UnityEngine;

public class GP_AdvertisingIdLoadResult
{
    public string id;
    public bool isLimitAdTrackingEnabled;
    public bool IsSucceeded;
}

public class AN_PackageCheckResult
{
    public string packageName;
    public bool IsSucceeded;

    public AN_PackageCheckResult(string packageName, bool isSucceeded)
    {
        this.packageName = packageName;
        IsSucceeded = isSucceeded;
    }
}

public class ISN_CheckUrlResult
{
    public string url;
    public bool IsSucceeded;

    public ISN_CheckUrlResult(string url, bool isSucceeded)
    {
        this.url = url;
        IsSucceeded = isSucceeded;
    }
}

public class GooglePlayUtils : SA_Singleton<GooglePlayUtils>
{
    public static event Action<GP_AdvertisingIdLoadResult> ActionAdvertisingIdLoaded;

    /// <summary>Answers (next frame) with an empty, failed result: no advertising id here.</summary>
    public void GetAdvertisingId()
    {
        ServiceQueue.Post(() =>
        {
            if (ActionAdvertisingIdLoaded != null)
            {
                ActionAdvertisingIdLoaded(new GP_AdvertisingIdLoadResult { id = string.Empty, IsSucceeded = false });
            }
        });
    }
}

public class AndroidNativeUtility : SA_Singleton<AndroidNativeUtility>
{
    public static event Action<AN_PackageCheckResult> OnPackageCheckResult;

    /// <summary>Answers (next frame) that the package is not installed.</summary>
    public void CheckIsPackageInstalled(string packageName)
    {
        ServiceQueue.Post(() =>
        {
            if (OnPackageCheckResult != null)
            {
                OnPackageCheckResult(new AN_PackageCheckResult(packageName, false));
            }
        });
    }
}

public static class AndroidSocialGate
{
    public static void StartShareIntent(string caption, string message, string packageNamePattern = "")
    {
        string target = string.IsNullOrEmpty(packageNamePattern) ? "any app" : packageNamePattern;
        Debug.Log("[Share] to " + target + ": " + caption + " | " + message);
    }
}
