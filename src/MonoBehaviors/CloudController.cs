/*
 * Keeps one scene-wide controller that starts the App42-backed cloud services, tracks whether the
 * internet is reachable, and loads or creates this device's record in the "device_records"
 * collection. Startup has two stages. First, bootstrap records connectivity in the game config.
 * Then getDeviceRecord reuses or invents an ID kept in PlayerPrefs, and either merges the stored
 * record into userRecord or stores a fresh one. Callers change userRecord with setUserAttribute
 * and push it with saveUserRecord, which uses deviceRecordDocID to choose between insert and
 * update. Progress is reported by posting notifications such as BBCloudControllerDidLoad rather
 * than by return values.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

public class CloudController : MonoBehaviour {

	// we need static versions of our class so other objects can reference it

	public static CloudController instance {
		// Searches the scene only on first access and caches the result; if no controller exists
		// it logs and returns null, so callers must handle a null instance.
		get 
		{			
			if (sharedInstance == null) {
				sharedInstance = FindObjectOfType(typeof(CloudController)) as CloudController;
				
				if (sharedInstance == null) 
				{
					Debug.Log("Could not locate a CloudController object. You have to have exactly one CloudController in the scene.");
					return null;
				}					
			}
			return sharedInstance;
		}
	}
	
	private static CloudController sharedInstance = null;
	public string facebookAppID = "YOUR_FACEBOOK_APP_ID";
	public string facebookAppSecret = string.Empty;
	public string apiKey = string.Empty;
	public string secretKey = string.Empty;
	public string dbName = "feardb";
	public string fakeUserID = "10000000000000001"; 

	public bool storageService;
	public bool userService;
	public bool loggingService;
	public bool socialService;
	public bool uploadService;
	public bool customCodeService;
	public Dictionary<string, System.Object> userRecord = new Dictionary<string, System.Object>();
	public Dictionary<string, System.Object> cardDeck = new Dictionary<string,object>();
	public List<Dictionary<string, System.Object>> giftsToCollect = new List<Dictionary<string,object>>();

	public bool fakeNoInternet;
	public bool useFakeUserID;

	// the App42 document of this device's record, once stored or found (saveUserRecord updates it)
	string deviceRecordDocID;

	//status flags
	public bool internetIsAvailable;

	/// <summary>
	/// A device reporting no reachability skips the connection check and only announces
	/// BBCloudControllerDidLoad on the next frame, leaving internetIsAvailable and the game config
	/// untouched.
	/// </summary>
	private void bootstrap()
	{
		if (Application.internetReachability == NetworkReachability.NotReachable) {
			BBAnimationHelper.playOnNextFrame(this, delegate(){
				BBNotificationServer.instance.postNotification("BBCloudControllerDidLoad");
			});
			return;
		}
		
		// Both outcomes write internetIsAvailable as "1" or "0" into the game config and post
		// BBCloudControllerDidLoad on the next frame, so listeners are notified whichever way the
		// check goes.
		Action yesInternetAction = delegate() {
			internetIsAvailable = true;
			Dictionary<string, object> newGameConfigEntries = new Dictionary<string, object>();
			newGameConfigEntries["internetIsAvailable"] = "1";
			Debug.Log ("Internet detected");
			BBConfigManager.instance.addGameConfigEntries(newGameConfigEntries, true);
			
			// start cloud services
			CloudServices.startCloudServices(apiKey, secretKey);
			
			// Each optional service starts only if its flag is set, and only after
			// startCloudServices has received the keys.
			if (storageService) {
				CloudServices.startStorageService(dbName);
			}
			
			if (userService) {
				CloudServices.startUserService();
			}
			
			if (loggingService) {
				CloudServices.startLogginService();
			}
			
			if (socialService) {
				CloudServices.startSocialService();
			}
			
			if (uploadService) {
				CloudServices.startUploadService();
			}
			
			if (customCodeService) {
				CloudServices.startCustomCodeService();
			}			
			
			// if we are using the emulator we want to force FB login without actually going through the life straw
			if (useFakeUserID) {
				PlayerPrefs.SetString("FEARfbid",fakeUserID );
			}

			CloudServices.logEvent("MainInterface", "launched app");
			BBAnimationHelper.playOnNextFrame(this, delegate(){
				BBNotificationServer.instance.postNotification("BBCloudControllerDidLoad");
			});
		};
		
		Action noInternetAction = delegate() {
			internetIsAvailable = false;
			Debug.Log ("Internet unavailable");
			Dictionary<string, object> newGameConfigEntries = new Dictionary<string, object>();
			newGameConfigEntries["internetIsAvailable"] = "0";
			BBConfigManager.instance.addGameConfigEntries(newGameConfigEntries, true);
			
			BBAnimationHelper.playOnNextFrame(this, delegate(){
				BBNotificationServer.instance.postNotification("BBCloudControllerDidLoad");
			});
		};

		// Cleared before the check, so the fake-ID branch in yesInternetAction runs only if the
		// flag is set again before that action fires.
		useFakeUserID = false;

		BBDownloader.checkInternetConnection (this, yesInternetAction, noInternetAction);
	}


	/// <summary>
	/// Replaces userRecord with a fresh record whose solvedexUserID and tcid both equal newID, plus
	/// the device model and OS.
	/// </summary>
	public void storeNewDeviceRecord(string newID) {
		userRecord.Clear();
		userRecord["solvedexUserID"] = newID;
		userRecord["device"] = SystemInfo.deviceModel;
		userRecord["os"] = SystemInfo.operatingSystem;
		userRecord["tcid"]= newID;

		string userRecordJSON = BBJSONParser.JsonEncode(userRecord);

		CloudServices.putJSON(userRecordJSON, "device_records",
		                      delegate(CloudCallback callback) {
			// On success the first returned document's ID is kept so later saves update instead of
			// insert, and the ID is persisted in PlayerPrefs.
			if (callback.responseObject == null) {
				Debug.Log("could not set user record in cloud");
			}
			else {
				Debug.Log ("successfully stored");
				deviceRecordDocID = ((com.shephertz.app42.paas.sdk.csharp.storage.Storage)callback.responseObject).GetJsonDocList()[0].GetDocId();
				PlayerPrefs.SetString("solvedexUserID", userRecord["solvedexUserID"] as string);
			}

			// BBCloudControllerDidLoad is posted whether or not the store succeeded.
			Debug.Log ("postNotification? BBCloudControllerDidLoad");
			BBNotificationServer.instance.postNotification("BBCloudControllerDidLoad");

		});
	}

	/// <summary>
	/// Changes only the local copy; nothing reaches the cloud until saveUserRecord runs.
	/// </summary>
	public void setUserAttribute(string userKey, string userValue){
		userRecord[userKey] = userValue;
	}
	
	
	/// <summary>
	/// Does nothing while offline. Without a known document ID it inserts a new document, otherwise
	/// it updates the existing one; either way a successful reply refreshes deviceRecordDocID.
	/// </summary>
	public void saveUserRecord() {

		if (!internetIsAvailable) {
			return;
		}

		string userRecordJSON = BBJSONParser.JsonEncode(userRecord);	
		
		Action<CloudCallback> completion = delegate(CloudCallback callback) {
			if (callback.responseObject == null) {
				Debug.Log("could not set user record in cloud");
			}
			else {
				Debug.Log ("successfully stored");
				deviceRecordDocID = ((com.shephertz.app42.paas.sdk.csharp.storage.Storage)callback.responseObject).GetJsonDocList()[0].GetDocId();
				PlayerPrefs.SetString("solvedexUserID", userRecord["solvedexUserID"] as string);
			}
		};
		if (deviceRecordDocID == null) {
			CloudServices.putJSON(userRecordJSON, "device_records", completion);
		} else {
			CloudServices.updateJSON(deviceRecordDocID, "device_records", userRecordJSON, completion);
		}
	}

	/// <summary>
	/// Calls the cloud command TESTCOMMAND and logs the outcome; a successful response is cast to a
	/// JObject and its "name" field is logged.
	/// </summary>
	public void testCloudCode () {
		
		Debug.Log ("!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#");
		CloudServices.callCloudCode("TESTCOMMAND",
		                            delegate(CloudCallback callback) {
			Debug.Log ("!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#");
			Debug.Log ("!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#");
			Debug.Log ("!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#");
			Debug.Log ("!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#!@#");
			if (callback.responseObject == null) {
				Debug.Log("something bad "+callback.responseException);
			}
			else {
				Debug.Log("Good! Code!");
				
				JObject jsonObject = (JObject) callback.responseObject;				
				Debug.Log("objectName is : " + (string) jsonObject["name"]);
				Debug.Log("Success : "+callback.responseObject);
				
			}
		});
		
	}

	
	public void getDeviceRecord() {
		Debug.Log ("boot: getting device record");
		BBNotificationServer.instance.postNotification("StartupDidBeginNewStep");
		
		// A missing ID is built from the current tick count, the device name and a random number
		// from 0 to 9999, and is saved at once, so the lookup below always has an ID.
		if (!PlayerPrefs.HasKey("solvedexUserID")) {		
			string newID = DateTime.Now.Ticks.ToString() + SystemInfo.deviceName + UnityEngine.Random.Range(0,10000);
			PlayerPrefs.SetString("solvedexUserID", newID);
		}
		
		
		string userID = PlayerPrefs.GetString("solvedexUserID", "none");
		
		CloudServices.getJSON("solvedexUserID", userID, "device_records",
		                      delegate(CloudCallback callback) {
			
			// A null response counts as "no record", and a new record is stored under the same ID.
			if (callback.responseObject == null) {
				Debug.Log("No record found for id:" + userID + ", will create a new one.");
				storeNewDeviceRecord(userID);
				
			}
			else {
				Debug.Log("Found record for "+userID);
				com.shephertz.app42.paas.sdk.csharp.storage.Storage storage = (com.shephertz.app42.paas.sdk.csharp.storage.Storage)callback.responseObject;
				
				IList<com.shephertz.app42.paas.sdk.csharp.storage.Storage.JSONDocument> documentList = storage.GetJsonDocList();
				
				// Each returned document's fields overwrite matching keys in userRecord while keys
				// absent from the document stay; with several documents, the last one's ID becomes
				// deviceRecordDocID.
				for (int i = 0; i < documentList.Count; i++)
				{
					// parse the record for this user here
					Dictionary<string, System.Object> thisUserItem = BBJSONParser.JsonDecode(documentList[i].GetJsonDoc()) as Dictionary<string, System.Object>;
					deviceRecordDocID = documentList[i].GetDocId();
					
					string[] keys = new List<string>(thisUserItem.Keys).ToArray();
					foreach (string key in keys) {
						userRecord[key] = thisUserItem[key];
					}
				}
				
				// BBCloudControllerDidLoad is posted here only for records lacking tcid; records
				// made by storeNewDeviceRecord always have one.
				if (!userRecord.ContainsKey ("tcid")) {
					BBNotificationServer.instance.postNotification("BBCloudControllerDidLoad");
				}
				
			}
			// Posted in both branches; in the not-found case this comes after storeNewDeviceRecord
			// has been called.
			BBNotificationServer.instance.postNotification("DeviceRecordDidComplete");
		});
	}
}
