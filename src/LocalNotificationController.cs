using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// This Controller manages all Notifications on the phone that will trigger outside the game. Do not send non-local notification through this class.
/// </summary>
public class LocalNotificationController : MonoBehaviour {
	/// <summary>
	/// Singleton instance to get access to this class.
	/// </summary>
	public static LocalNotificationController Instance;

	/// <summary>
	/// Gives information if the notifications are activated.
	/// </summary>
	public static bool EnableNotification = false;

	/// <summary>
	/// If notifications are activated, the game content is completely loaded.
	/// </summary>
	private bool notificationIsReady = false;

	/// <summary>
	/// Sets a local notification that has to make a sound at a given time and includes a title and message text.
	/// </summary>
	/// <param name="title">The title of the notification.</param>
	/// <param name="message">the message of the notification.</param>
	/// <param name="secondsFromNow">The notification can trigger at a specific time and is only valid until thie time.</param>
	public int SetLocalNotification(string title, string message, int secondsFromNow) {
		// The returned id is what DeleteNotificationByID later needs to cancel this notification.
		int id = -1;
		id = SA_Singleton<AndroidNotificationManager>.Instance.ScheduleLocalNotification(title, message, secondsFromNow);
		return id;
	}

	public void DeleteNotificationByID(int id) {
		SA_Singleton<AndroidNotificationManager>.Instance.CancelLocalNotification(id, true);
	}

	private void OnEnable() {
		// The handler is added on enable and never removed.
		SA_Singleton<AndroidNotificationManager>.Instance.OnNotificationIdLoaded += OnNotificationIdLoaded;
	}

	/// <summary>
	/// Init this class.
	/// </summary>
	private void Awake() {
		Instance = this;
	}

	private void Start() {
		// The loaded launch id arrives later through OnNotificationIdLoaded.
		SA_Singleton<AndroidNotificationManager>.Instance.LocadAppLaunchNotificationId();
	}

	private void OnNotificationIdLoaded(int notificationid) {
		// On every launch all shown and scheduled notifications are cleared; reminders are
		// scheduled again by the legion timer.
		SA_Singleton<AndroidNotificationManager>.Instance.HideAllNotifications();
		SA_Singleton<AndroidNotificationManager>.Instance.CancelAllLocalNotifications();
		List<LocalNotificationTemplate> ownLocalNotifications = SA_Singleton<AndroidNotificationManager>.Instance.LoadPendingNotifications(false);

		//on android reset all alarms
		foreach(LocalNotificationTemplate localNotification in ownLocalNotifications) {
			SA_Singleton<AndroidNotificationManager>.Instance.CancelLocalNotification(localNotification.id, true);
		}
		TriggerAnalytics(notificationid);
	}

	private void DeleteOldIosNotifications() {
	}

	private void OnApplicationPause(bool pause) {
		if(!pause) {
		}
	}

	private int GetMinutesToTimeOfDay(int hours, int minutes, int day = 1) {
		TimeSpan targetTime = new TimeSpan(hours, minutes, 0);
		TimeSpan currentTime = DateTime.Now.TimeOfDay;
		TimeSpan timeToTarget = targetTime - currentTime;
		int totalMinutesToTarget;

		// The second condition is true whenever the first is false, so a full extra day is always
		// added; e.g. 18:00 target at 17:00 with day 1 gives 60 + 1440 minutes.
		if(targetTime.TotalMinutes <= currentTime.TotalMinutes + 120 || targetTime.TotalMinutes > currentTime.TotalMinutes) {
			totalMinutesToTarget = (int)timeToTarget.TotalMinutes + (day * 1440);
		}
		else {
			totalMinutesToTarget = (int)timeToTarget.TotalMinutes + ((day - 1) * 1440);
		}

		return totalMinutesToTarget;
	}

	/// <summary>
	/// Raises the local notification received event.
	/// </summary>
	/// <param name="notification">Notification.</param>
	private void HandleOnLocalNotificationReceived(ISN_LocalNotification notification) {
		DeleteOldIosNotifications();
		TriggerAnalytics(notification.Id);
	}

	private void TriggerAnalytics(int notificationid) {
		int LastIdNotification = PlayerPrefs.GetInt("LastNotificationIDLegions", -1);
		// Only a launch from the latest stored legion reminder is logged; -1 means none was
		// stored.
		if(LastIdNotification == notificationid && LastIdNotification != -1) {
			AnalyticsController.Instance.LogEvent("ReturnedByNotificationLegionsRefilled");
		}
	}
}
