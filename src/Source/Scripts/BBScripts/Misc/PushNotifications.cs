/*
 * Sets up OneSignal push notifications once, either in Start or when the AskPushNotifications
 * notification arrives, and opens the book named in a notification's data when it is received
 * while the app is not active.
 */
using UnityEngine;
using System.Collections.Generic;

public class PushNotifications : MonoBehaviour
{
	public string oneSignalAppID;
	public string googleProjectNumber;
	public bool askOnStart = true;

	private bool initialised;

	void Start()
	{
		initialised = false;

		if (askOnStart)
		{
			AskPushNotifications();
		}
		else
		{
			BBNotificationServer.instance.addObserver(this.gameObject, "AskPushNotifications");
		}
	}

	public void AskPushNotifications()
	{
		if (initialised)
		{
			return;
		}

		if (oneSignalAppID == string.Empty)
		{
			return;
		}

		// The flag is set only after the app ID check, so a call with an empty ID returns and a
		// later call can still try again. The Google project number is optional and is passed as
		// null when empty.
		initialised = true;

		if (googleProjectNumber != null && googleProjectNumber != string.Empty)
		{
			OneSignal.Init(oneSignalAppID, googleProjectNumber, handleNotification);
		}
		else
		{
			OneSignal.Init(oneSignalAppID, null, handleNotification);
		}

		OneSignal.EnableInAppAlertNotification(true);
	}

	void handleNotification(string message, Dictionary<string, object> additionalData, bool isActive)
	{
		if (!isActive && additionalData != null && additionalData.ContainsKey("book"))
		{
			string bookId = additionalData["book"] as string;
			HubControl.instance.clickGame(bookId);
		}
	}
}
