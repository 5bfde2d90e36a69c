/*
 * Forces a config key to a set value, optionally only on devices listed for a group. Deferred with
 * playOnNextFrame after Start, it writes the value if the device matches. BBConfigDidUpdate writes
 * it again whenever the stored string differs.
 */
using UnityEngine;
using System.Collections;

public class ForceConfig : MonoBehaviour {

	public string config;
	public string value;
	public bool ifMatchDeviceID;
	public string deviceIDGroup;

	private void Start() {
		BBAnimationHelper.playOnNextFrame(this, delegate() {
			if (matchDeviceID()) {
				BBConfigManager.instance.addGameConfigEntryForKey(value, config, true);
			}
		});
		BBNotificationServer.instance.addObserver(gameObject, "BBConfigDidUpdate");
	}

	private bool matchDeviceID() {
		// A device matches when some DeviceID key starts with a prefix from the group's list and
		// that key's value equals this device's unique identifier. A missing config, DeviceID
		// table or group entry, or an empty group name, gives false.
		if (! ifMatchDeviceID) { return true; }
		if (CloudSave.config != null && ifMatchDeviceID && deviceIDGroup != string.Empty && deviceIDGroup != null) {
			if (! CloudSave.config.ContainsKey("DeviceID")) { return false; }
			if (! CloudSave.config.ContainsKey(deviceIDGroup)) { return false; }
			Hashtable deviceTable = CloudSave.config["DeviceID"] as Hashtable;
			ArrayList deviceList = CloudSave.config[deviceIDGroup] as ArrayList;

			foreach (object obj in deviceList) {
				string prefix = obj as string;
				foreach (object key in deviceTable.Keys) {
					string stringKey = key as string;
					if (stringKey.StartsWith(prefix)) {
						string deviceID = deviceTable[stringKey] as string;
						if (SystemInfo.deviceUniqueIdentifier == deviceID) {
							return true;
						}
					}
				}
			}
		}
		return false;
	}

	public void BBConfigDidUpdate() {
		if (matchDeviceID()) {
			if (BBConfigManager.instance.stringForKey(config) != value) {
				BBConfigManager.instance.addGameConfigEntryForKey(value, config, true);
			}
		}
	}
}
