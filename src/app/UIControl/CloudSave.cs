using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using com.shephertz.app42.paas.sdk.csharp;
using com.shephertz.app42.paas.sdk.csharp.storage;

// Saves by name. Each save is a JSON file <persistentDataPath>/saves/<name>.json; the cloud copy of all the saves
// of this device is one document {"deviceID": .., "saves": {name: data}} in the App42 storage collection "saves"
// (CloudServices). The cloud copy is loaded when the cloud controller is up ("CloudSaveFirstLoadDone") and kept
// here; LoadFromCloud answers from it, SaveToCloud updates it. With it, the remote config (config) is loaded from the
// first document of the collection "config" in the same storage.
public class CloudSave : MonoBehaviour {
	static CloudSave sharedInstance = null;

	/// <summary>
	/// Searches the scene again on each access while none is found. It logs and returns null when
	/// there is none.
	/// </summary>
	public static CloudSave instance {
		get {
			if (sharedInstance == null) {
				sharedInstance = FindObjectOfType(typeof(CloudSave)) as CloudSave;
				if (sharedInstance == null) {
					Debug.Log("Could not locate a CloudSave object. You have to have exactly one CloudSave in the scene.");
				}
			}
			return sharedInstance;
		}
	}

	// no cloud copy is loaded or written (local saves still work)
	public bool disableSave;

	public static bool isFirstSaveLoaded;
	public static bool isLastCloudSaveSuccessful;

	// remote config (device groups etc.), as ForceConfig reads it: {"DeviceID": {name: device id}, group: [name prefix, ..]}
	public static Hashtable config = new Hashtable();

	const string cloudCollection = "saves";
	const string configCollection = "config";
	const string lockLevelKey = "LockLevel";

	static Dictionary<string,object> cloudSaves = new Dictionary<string,object>();
	static string cloudDocumentID;
	static bool cloudCopyLoaded;
	// while this device's document is being inserted, the latest record waits here for its id (then it is written)
	static bool cloudDocumentPending;
	static string waitingRecordJSON;

	/// <summary>
	/// The statics are reset here so a new CloudSave starts without an earlier scene's cloud copy
	/// or pending insert.
	/// </summary>
	void Awake() {
		isFirstSaveLoaded = false;
		isLastCloudSaveSuccessful = false;
		cloudSaves = new Dictionary<string,object>();
		cloudDocumentID = null;
		cloudCopyLoaded = false;
		cloudDocumentPending = false;
		waitingRecordJSON = null;
		BBNotificationServer.instance.addObserver(gameObject, "BBCloudControllerDidLoad");
	}

	public void BBCloudControllerDidLoad() {
		// The first load happens once. Later loads go through LoadFromCloudWithCallback.
		if (isFirstSaveLoaded || disableSave) {
			return;
		}
		// after the post-cloud objects have bootstrapped (the book's name is known then)
		BBAnimationHelper.playOnNextFrame(this, delegate() {
			loadCloudCopy(delegate() {
				isFirstSaveLoaded = true;
				BBNotificationServer.instance.postNotification("CloudSaveFirstLoadDone");
			});
		});
	}

	public void LoadFromCloudWithCallback(string saveName, Action<object> callback) {
		loadCloudCopy(delegate() {
			callback(LoadFromCloud(saveName));
			BBNotificationServer.instance.postNotification("CloudSaveAdditionalLoadDone");
		});
	}

	static bool cloudIsAvailable() {
		if (instance == null || instance.disableSave) {
			return false;
		}
		CloudController cloudController = CloudController.instance;
		return cloudController != null && cloudController.internetIsAvailable && cloudController.storageService;
	}

	static void loadCloudCopy(Action done) {
		if (!cloudIsAvailable()) {
			isLastCloudSaveSuccessful = false;
			done();
			return;
		}
		CloudServices.getAllJSON(configCollection, delegate(CloudCallback configCallback) {
			if (configCallback.responseObject != null) {
				// Only the first config document is read. When the config call fails, config keeps
				// its last value and the saves still load.
				config = configValue(BBJSONParser.JsonDecode(((Storage)configCallback.responseObject).GetJsonDocList()[0].GetJsonDoc())) as Hashtable;
			}
			loadSaves(done);
		});
	}

	static void loadSaves(Action done) {
		CloudServices.getJSON("deviceID", SystemInfo.deviceUniqueIdentifier, cloudCollection, delegate(CloudCallback callback) {
			// not found = the cloud answered: no saves for this device yet
			bool answered = callback.responseObject != null || callback.responseException is App42NotFoundException;
			if (callback.responseObject != null) {
				Storage.JSONDocument document = ((Storage)callback.responseObject).GetJsonDocList()[0];
				Dictionary<string,object> record = BBJSONParser.JsonDecode(document.GetJsonDoc()) as Dictionary<string,object>;
				cloudDocumentID = document.GetDocId();
				cloudSaves = record["saves"] as Dictionary<string,object>;
			} else if (answered) {
				cloudDocumentID = null;
				cloudSaves = new Dictionary<string,object>();
			} else {
				Debug.Log("CloudSave: could not load the cloud saves: " + callback.responseException);
			}
			// Stays true once any load has answered, so a later failed load does not stop
			// SaveToCloud. A failed load keeps the last cloudSaves.
			cloudCopyLoaded = cloudCopyLoaded || answered;
			isLastCloudSaveSuccessful = answered;
			done();
		});
	}

	// tables as Hashtable, lists as ArrayList (the shapes the config's readers take)
	static object configValue(object value) {
		if (value is Dictionary<string,object>) {
			Hashtable table = new Hashtable();
			foreach (KeyValuePair<string,object> entry in (Dictionary<string,object>)value) {
				table[entry.Key] = configValue(entry.Value);
			}
			return table;
		}
		if (value is List<object>) {
			ArrayList list = new ArrayList();
			foreach (object item in (List<object>)value) {
				list.Add(configValue(item));
			}
			return list;
		}
		return value;
	}

	static string savePath(string saveName) {
		return BBSystemHelper.documentsDirectory() + "saves/" + saveName + ".json";
	}

	public static object LoadFromDisk(string saveName) {
		string path = savePath(saveName);
		if (!File.Exists(path)) {
			return null;
		}
		return BBJSONParser.JsonDecode(BBSystemHelper.stringWithContentsOfFile(path));
	}

	// null data deletes the save
	public static void SaveToDisk(string saveName, object data) {
		string path = savePath(saveName);
		if (data == null) {
			BBSystemHelper.removeFileAtPath(path);
			return;
		}
		// CreateDirectory makes every folder in the path, so a name like "a/b" saves to
		// saves/a/b.json.
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		BBSystemHelper.saveStringToFile(BBJSONParser.JsonEncode(data), path);
	}

	public static object LoadFromCloud(string saveName) {
		object data;
		// A name not in the cloud copy gives null.
		cloudSaves.TryGetValue(saveName, out data);
		return data;
	}

	// always saved on disk; also in the cloud unless localOnly (once the cloud copy is loaded). null data deletes, from
	// the cloud copy too (deleteCloudSave), else the cloud copy would come back as the newer save.
	public static void SaveToCloud(string saveName, object data, bool localOnly = false) {
		SaveToDisk(saveName, data);
		// Until a cloud load has answered, cloudSaves is empty. Writing it then would replace the
		// device's cloud document with only this save.
		if ((localOnly && data != null) || !cloudCopyLoaded || !cloudIsAvailable()) {
			return;
		}

		// The record holds every save of the device. One write replaces the whole cloud document.
		Dictionary<string,object> saves = new Dictionary<string,object>(cloudSaves);
		if (data == null) {
			saves.Remove(saveName);
		} else {
			saves[saveName] = data;
		}
		Dictionary<string,object> record = new Dictionary<string,object>();
		record["deviceID"] = SystemInfo.deviceUniqueIdentifier;
		record["saves"] = saves;
		string recordJSON = BBJSONParser.JsonEncode(record);
		// The JSON round-trip makes cloudSaves hold what a load from the cloud would give, not the
		// caller's objects, so the caller's later changes do not reach it.
		cloudSaves = (BBJSONParser.JsonDecode(recordJSON) as Dictionary<string,object>)["saves"] as Dictionary<string,object>;

		Action<CloudCallback> completion = null;
		// Declared first as null so the delegate can pass itself to the update it sends for a
		// waiting record.
		completion = delegate(CloudCallback callback) {
			cloudDocumentPending = false;
			isLastCloudSaveSuccessful = callback.responseObject != null;
			if (callback.responseObject == null) {
				Debug.Log("CloudSave: could not save " + saveName + " to the cloud: " + callback.responseException);
				return;
			}
			cloudDocumentID = ((Storage)callback.responseObject).GetJsonDocList()[0].GetDocId();
			// Only the latest waiting record is sent. Each record carries all saves, so earlier
			// ones are fully replaced.
			if (waitingRecordJSON != null) {
				string waiting = waitingRecordJSON;
				waitingRecordJSON = null;
				CloudServices.updateJSON(cloudDocumentID, cloudCollection, waiting, completion);
			}
		};

		// A second putJSON during the insert would add a second document for this device. Example:
		// save A starts the insert; save B waits, then goes as an update with A's new id.
		if (cloudDocumentPending) {
			waitingRecordJSON = recordJSON;
		} else if (cloudDocumentID == null) {
			cloudDocumentPending = true;
			waitingRecordJSON = null;
			CloudServices.putJSON(recordJSON, cloudCollection, completion);
		} else {
			CloudServices.updateJSON(cloudDocumentID, cloudCollection, recordJSON, completion);
		}
	}

	public static bool LoadBoolFromDisk(string key, bool defaultValue) {
		object value = LoadFromDisk(key);
		// A missing file or a value that is not a bool gives defaultValue.
		return value is bool ? (bool)value : defaultValue;
	}

	public static void SaveBoolToDisk(string key, bool value) {
		SaveToDisk(key, value);
	}

	// creates the (empty) string entry if neither the cloud copy nor the disk has it
	public static void InitStringOnCloud(string key) {
		if (LoadFromCloud(key) == null && LoadFromDisk(key) == null) {
			SaveToCloud(key, string.Empty);
		}
	}

	// lock levels: the string entry "LockLevel" holds {bookName: level} as JSON; cloud and disk copies are merged (highest wins)
	static Dictionary<string,object> loadLockLevels() {
		Dictionary<string,object> levels = new Dictionary<string,object>();
		// The order does not matter, since the highest level wins. Disk {"b":3} with cloud
		// {"b":5,"c":1} gives {"b":5,"c":1}.
		foreach (object entry in new object[] { LoadFromDisk(lockLevelKey), LoadFromCloud(lockLevelKey) }) {
			// Entries that do not decode to a table are skipped.
			Dictionary<string,object> entryLevels = Deserialize(entry as string) as Dictionary<string,object>;
			if (entryLevels == null) {
				continue;
			}
			foreach (string bookName in entryLevels.Keys) {
				int level = BBSystemHelper.intFromHashObject(entryLevels[bookName]);
				if (!levels.ContainsKey(bookName) || BBSystemHelper.intFromHashObject(levels[bookName]) < level) {
					levels[bookName] = level;
				}
			}
		}
		return levels;
	}

	public static int LoadLockLevel(string bookName) {
		Dictionary<string,object> levels = loadLockLevels();
		return levels.ContainsKey(bookName) ? BBSystemHelper.intFromHashObject(levels[bookName]) : 0;
	}

	public static void SaveLockLevel(string bookName, int lockLevel) {
		Dictionary<string,object> levels = loadLockLevels();
		// Replaces the merged value, so a level can go down. If the cloud write is skipped, the
		// cloud copy's higher level wins again at the next load.
		levels[bookName] = lockLevel;
		SaveToCloud(lockLevelKey, Serialize(levels));
	}

	public static string Serialize(object data) {
		return BBJSONParser.JsonEncode(data);
	}

	public static object Deserialize(string json) {
		return BBJSONParser.JsonDecode(json);
	}
}
