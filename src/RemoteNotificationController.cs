/*
 * Switches push notifications on or off from a settings toggle and clears the last cloud message
 * loaded on start or resume. Activate hooks the GCM registration result, then asks
 * GoogleCloudMessageService to register the device and start push notifications. On success, the
 * result handler passes the registration id to the server and marks the option as active.
 * Deactivate tells the server directly and clears the option. Each native handler unsubscribes
 * itself after one call.
 */
using UnityEngine;

public class RemoteNotificationController : MonoBehaviour
{
    public static RemoteNotificationController Instance;

    public void ChangedNotificationSettings( bool isNotificationActive )
    {
        // true calls Activate and false calls Deactivate. The option flag is set to true only once
        // registration succeeds, but to false at once.
        switch (isNotificationActive)
        {
            case true:
                Activate();
                break;

            case false:
                Deactivate();
                break;
        }
    }

    #region Control functions

    private void Awake()
    {
        Instance = this;
    }

    private void OnStart()
    {
        // The handler is added before the load request, so a result that arrives during
        // LoadLastMessage is still caught.
        GoogleCloudMessageService.ActionCouldMessageLoaded += HandleOnMessageLoaded;
        SA_Singleton<GoogleCloudMessageService>.Instance.LoadLastMessage();
    }

    private void OnApplicationPause(bool pause)
    {
        // Only a resume, with pause false, reloads the last message. Going into pause does nothing
        // here.
        if (!pause)
        {
            GoogleCloudMessageService.ActionCouldMessageLoaded += HandleOnMessageLoaded;
            SA_Singleton<GoogleCloudMessageService>.Instance.LoadLastMessage();
        }
    }

    private void Activate()
    {
        GoogleCloudMessageService.ActionCMDRegistrationResult += HandleActionCMDRegistrationResult;
        SA_Singleton<GoogleCloudMessageService>.Instance.RgisterDevice();
        SA_Singleton<GoogleCloudMessageService>.instance.InitPushNotifications();
    }

    private void Deactivate()
    {
        ServerCommunicationController.Instance.DeactivatePush();
        OptionController.Instance.IsNotificationActivate = false;
    }

    #endregion

    #region Native Handler

    private void HandleActionCMDRegistrationResult(GP_GCM_RegistrationResult res)
    {
        if (res.isSuccess)
        {
            ServerCommunicationController.Instance.ActivatePush(SA_Singleton<GoogleCloudMessageService>.instance.registrationId);
            OptionController.Instance.IsNotificationActivate = true;
        }
        // The handler unsubscribes whether or not registration worked, so one Activate call leads
        // to at most one server call. A later Activate subscribes again.
        GoogleCloudMessageService.ActionCMDRegistrationResult -= HandleActionCMDRegistrationResult;
    }

    private void OnDeviceTokenReceived(IOSNotificationDeviceToken token)
    {
        // Takes the token string from IOSNotificationDeviceToken and follows the same path as a
        // successful GCM registration.
        ServerCommunicationController.Instance.ActivatePush(token.tokenString);
        OptionController.Instance.IsNotificationActivate = true;
        IOSNotificationController.OnDeviceTokenReceived -= OnDeviceTokenReceived;
    }

    private void HandleOnMessageLoaded(string lastMessage)
    {
        GoogleCloudMessageService.ActionCouldMessageLoaded -= HandleOnMessageLoaded;
        // The message text is not used. The stored message info is simply removed after it loads.
        SA_Singleton<GoogleCloudMessageService>.instance.RemoveLastMessageInfo();
    }

    #endregion
}
