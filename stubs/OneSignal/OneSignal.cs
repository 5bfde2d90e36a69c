// Stand-in for OneSignal (push notification SDK, the old 1.x Unity API): Init keeps the app id and the handler; a notification the service delivers (DeliverNotification, stand-in only) goes to that handler. Not the real library; see README.
using System.Collections.Generic;

public class OneSignal
{
	public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);

	static string appId;
	static NotificationReceived notificationDelegate;
	static bool inAppAlerts;

	// Registers the device for the app's pushes; opened notifications go to the handler.
	public static void Init(string appId, string googleProjectNumber, NotificationReceived inNotificationDelegate)
	{
		OneSignal.appId = appId;
		notificationDelegate = inNotificationDelegate;
	}

	// Whether a push that arrives while the game is in front shows an alert in the game.
	public static void EnableInAppAlertNotification(bool enable)
	{
		inAppAlerts = enable;
	}

	/// <summary>Stand-in only (not OneSignal): the service delivers a push to this device and the player opens it;
	/// isActive is true when the game was in front when it came. False when the game has not registered (no Init).</summary>
	public static bool DeliverNotification(string message, Dictionary<string, object> additionalData, bool isActive)
	{
		if (appId == null || notificationDelegate == null) return false;
		notificationDelegate(message, additionalData, isActive);
		return true;
	}
}
