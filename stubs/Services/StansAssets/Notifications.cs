// Stand-in for Stan's Assets' local and push notifications (AndroidNotificationManager,
// LocalNotificationTemplate, ISN_LocalNotification, IOSNotificationController,
// IOSNotificationDeviceToken, GoogleCloudMessageService, GP_GCM_RegistrationResult): scheduled
// notifications are kept with their ids and fire times and logged; nothing is shown. Push
// registration succeeds with a generated id; no push message arrives on this device.
using System;
using System.Collections.Generic;
using Services;
using UnityEngine;

public class LocalNotificationTemplate
{
    public int id;
    public string title;
    public string message;
    public DateTime fireDate;

    public LocalNotificationTemplate(int id, string title, string message, DateTime fireDate)
    {
        this.id = id;
        this.title = title;
        this.message = message;
        this.fireDate = fireDate;
    }

    public bool IsFired
    {
        get { return DateTime.Now >= fireDate; }
    }
}

public class AndroidNotificationManager : SA_Singleton<AndroidNotificationManager>
{
    /// <summary>Id of the notification that launched the app; -1: it was not launched by one.</summary>
    public const int NoLaunchNotification = -1;

    public event Action<int> OnNotificationIdLoaded;

    private readonly List<LocalNotificationTemplate> scheduled = new List<LocalNotificationTemplate>();
    private int lastId;

    public int ScheduleLocalNotification(string title, string message, int seconds)
    {
        // Ids count up from 1, and notifications live only in this list. The plugin hands them to
        // Android, which shows them at the fire time.
        LocalNotificationTemplate notification = new LocalNotificationTemplate(++lastId, title, message, DateTime.Now.AddSeconds(seconds));
        scheduled.Add(notification);
        Debug.Log("[Notification] scheduled #" + notification.id + " at " + notification.fireDate.ToString("yyyy-MM-dd HH:mm:ss") + " (in " + seconds + " s): " + title + " | " + message);
        return notification.id;
    }

    public void CancelLocalNotification(int id, bool clearFromPrefs = true)
    {
        // clearFromPrefs is ignored here.
        if (scheduled.RemoveAll(n => n.id == id) > 0)
        {
            Debug.Log("[Notification] cancelled #" + id);
        }
    }

    public void CancelAllLocalNotifications()
    {
        Debug.Log("[Notification] cancelled all (" + scheduled.Count + ")");
        scheduled.Clear();
    }

    public void HideAllNotifications()
    {
        Debug.Log("[Notification] cleared the shown notifications");
    }

    /// <summary>The kept notifications not yet due (all of them with includeAll).</summary>
    public List<LocalNotificationTemplate> LoadPendingNotifications(bool includeAll = false)
    {
        return scheduled.FindAll(n => includeAll || !n.IsFired);
    }

    public void LocadAppLaunchNotificationId()
    {
        ServiceQueue.Post(() =>
        {
            if (OnNotificationIdLoaded != null)
            {
                // Always -1 here, since no notification is ever shown that could launch the app.
                OnNotificationIdLoaded(NoLaunchNotification);
            }
        });
    }
}

public class ISN_LocalNotification
{
    private static int lastId;

    public int Id { get; private set; }
    public DateTime Date { get; private set; }
    public string Message { get; private set; }

    public ISN_LocalNotification(DateTime time, string message, bool useSound = true)
    {
        Id = ++lastId;
        Date = time;
        Message = message;
    }
}

public class IOSNotificationDeviceToken
{
    public string tokenString;

    public IOSNotificationDeviceToken(string tokenString)
    {
        this.tokenString = tokenString;
    }
}

public class IOSNotificationController : SA_Singleton<IOSNotificationController>
{
    /// <summary>Never raised here: this is no iOS device.</summary>
    public static event Action<IOSNotificationDeviceToken> OnDeviceTokenReceived;
}

public class GP_GCM_RegistrationResult
{
    public bool isSuccess;
    public string RegistrationDeviceId;

    public GP_GCM_RegistrationResult(bool isSuccess, string registrationDeviceId)
    {
        this.isSuccess = isSuccess;
        RegistrationDeviceId = registrationDeviceId;
    }
}

public class GoogleCloudMessageService : SA_Singleton<GoogleCloudMessageService>
{
    public static event Action<string> ActionCouldMessageLoaded;
    public static event Action<GP_GCM_RegistrationResult> ActionCMDRegistrationResult;

    private string lastMessage = string.Empty;

    public string registrationId { get; private set; }

    public void InitPushNotifications()
    {
        Debug.Log("[Push] notifications initialised");
    }

    /// <summary>Registration succeeds (next frame) with an id made here.</summary>
    public void RgisterDevice()
    {
        ServiceQueue.Post(() =>
        {
            if (string.IsNullOrEmpty(registrationId))
            {
                registrationId = "gcm-" + Guid.NewGuid().ToString("N");
            }
            Debug.Log("[Push] device registered: " + registrationId);
            if (ActionCMDRegistrationResult != null)
            {
                ActionCMDRegistrationResult(new GP_GCM_RegistrationResult(true, registrationId));
            }
        });
    }

    public void LoadLastMessage()
    {
        ServiceQueue.Post(() =>
        {
            if (ActionCouldMessageLoaded != null)
            {
                ActionCouldMessageLoaded(lastMessage);
            }
        });
    }

    public void RemoveLastMessageInfo()
    {
        lastMessage = string.Empty;
    }
}
