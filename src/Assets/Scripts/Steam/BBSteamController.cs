/*
 * Connects game events to Steam user stats and achievements when steamIsAvailable is set.
 * startupSteam starts a background loop and requests current stats; gainAchievement sets an
 * achievement and marks stats as dirty, and the loop later queues one store on the idle work
 * queue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

internal class BBSteamController : MonoBehaviour {

	private static BBSteamController sharedInstance = null;
	
	/// <summary>
	/// Finds the scene's controller once and caches it; returns null, after logging, when none
	/// exists.
	/// </summary>
	public static BBSteamController instance
	{
		get
		{
			if (sharedInstance == null)
			{
				sharedInstance = FindObjectOfType(typeof(BBSteamController)) as BBSteamController;

				if (sharedInstance == null)
				{
					Debug.Log("Could not locate a BBSteamController object. You have to have exactly one BBSteamController in the scene.");
					return null;
				}
			}

			return sharedInstance;
		}
	}

	private List<string> allStatIds = new List<string> ();

	bool statsNeedToBeStored = false;

	public bool steamIsAvailable = false;
	
	public void startupSteam()
	{
		ConsoleText.Log("[STEAM] startupSteam");
		
		if (!steamIsAvailable)
		{
			ConsoleText.Log("[STEAM] steam is not logged in");
			return;
		}

		StartCoroutine (storeStatsSometimes ());
		
		ConsoleText.Log("[STEAM] RequestCurrentStats: " + Steamworks.SteamUserStats.RequestCurrentStats());
	}


	IEnumerator storeStatsSometimes()
	{
		while (true)
		{
			// Clearing the flag before queueing means several achievements gained within one
			// five-second window lead to a single store.
			yield return new WaitForSeconds (5.0f);
			if (statsNeedToBeStored)
			{
				statsNeedToBeStored = false;
				IdleWorkQueue.addAction (()=>{storeStats();});
			}
		}

	}

	
	public void statDidIncrement(string statID)
	{
	
		if (!steamIsAvailable)
		{
			return;
		}
		if (allStatIds.Count == 0)
		{
			return;
		}

		// Ids not listed in allStatIds, or an empty list, end here; a listed id is only logged.
		if (!allStatIds.Contains(statID))
		{
			return;
		}
		

		ConsoleText.Log("[STEAM] incrementStat: " + statID);
		
	}
	
	/// <summary>
	/// Goes through instance, so a controller must exist in the scene; storing is deferred to
	/// storeStatsSometimes.
	/// </summary>
	public static void gainAchievement(string achievementID)
	{
		if (!instance.steamIsAvailable)
		{
			return;
		}

		ConsoleText.Log("[STEAM] gain steam achievement: " + achievementID);

		if (Steamworks.SteamUserStats.SetAchievement (achievementID)){
			ConsoleText.Log("[STEAM] achievement gained successfully");
			instance.statsNeedToBeStored = true;
		}
		else{
			ConsoleText.Log("[STEAM] achievement failed");
		}
	}


	public static void storeStats()
	{
		// Checks SteamManager.Initialized rather than steamIsAvailable, so it runs from the idle
		// queue independent of that flag.
		if (!SteamManager.Initialized)
		{
			return;
		}

		if (Steamworks.SteamUserStats.StoreStats()){
			ConsoleText.Log("[STEAM] stats stored successfully");
		}
		else{
			ConsoleText.Log("[STEAM] store stats failed");
		}
	}
	
	public void loadUserStats()
	{
		if (!steamIsAvailable)
		{
			return;
		}

		ConsoleText.Log("Received stats and achievements from Steam");
	}
}
