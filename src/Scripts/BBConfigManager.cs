using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

// The game config: a game layer (initialConfig, then entries added by the code) under a temp layer
// (section and character config, cleared at each section start). The temp layer wins on read.
// Keys are compared without case (filters look config keys up lower-cased).
public class BBConfigManager : MonoBehaviour {

	// Game config at start, one "[key] value" line per entry (the form of a book's configBlock lines).
	public string[] initialConfig = new string[0];

	// Inserted into the names of downloaded book files (BBCloudDownload.fileNameForSet).
	public string externalFileCode = "";

	// Set by the BuildTimeConfig instance when it wakes up.
	public BuildTimeConfig buildTimeConfigScript;

	Dictionary<string, object> gameConfigTable;
	Dictionary<string, object> tempConfig = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

	// a change not yet announced (changes made with notify=false are announced by the next notify=true call)
	bool changedSinceLastUpdate;

	static BBConfigManager sharedInstance = null;

	public static BBConfigManager instance {
		get {
			if (BBConfigManager.sharedInstance == null) {
				BBConfigManager.sharedInstance = UnityEngine.Object.FindObjectOfType(typeof(BBConfigManager)) as BBConfigManager;
				if (BBConfigManager.sharedInstance == null) {
					Debug.Log("Could not locate a BBConfigManager object. You have to have exactly one BBConfigManager in the scene.");
				}
			}
			return BBConfigManager.sharedInstance;
		}
	}

	// built from initialConfig on first use, so reads work even before this object's Awake
	Dictionary<string, object> gameConfig {
		get {
			if (gameConfigTable == null) {
				gameConfigTable = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
				foreach (string line in initialConfig) {
					addInitialConfigLine(line);
				}
			}
			return gameConfigTable;
		}
	}

	void addInitialConfigLine(string line) {
		string text = line.Trim();
		if (text.Length == 0) {
			return;
		}
		int keyEnd = text.IndexOf(']');
		if (!text.StartsWith("[") || keyEnd < 0) {
			Debug.LogWarning("BBConfigManager: config line is not \"[key] value\": " + line);
			return;
		}
		gameConfigTable[text.Substring(1, keyEnd - 1)] = text.Substring(keyEnd + 1).Trim();
	}

	// reading

	public object objectForKey(string key) {
		if (key == null) {
			return null;
		}
		object value;
		if (tempConfig.TryGetValue(key, out value)) {
			return value;
		}
		if (gameConfig.TryGetValue(key, out value)) {
			return value;
		}
		return null;
	}

	public string stringForKey(string key) {
		object value = objectForKey(key);
		if (value == null) {
			return null;
		}
		return Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	public bool boolForKey(string key) {
		object value = objectForKey(key);
		if (value is bool) {
			return (bool)value;
		}
		string text = stringForKey(key);
		if (text == null) {
			return false;
		}
		text = text.Trim().ToLower();
		return text == "yes" || text == "true" || text == "1";
	}

	public int intForKey(string key) {
		string text = stringForKey(key);
		if (text == null) {
			return 0;
		}
		int result;
		if (int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result)) {
			return result;
		}
		return (int)parseFloat(text);
	}

	public float floatForKey(string key) {
		return parseFloat(stringForKey(key));
	}

	// hex "RRGGBB" or "RRGGBBAA", "#" optional (the form of the book's tints and flash colours); white when absent or unreadable
	public Color colorForKey(string key) {
		string text = stringForKey(key);
		if (text == null) {
			return Color.white;
		}
		text = text.Trim().TrimStart('#');
		uint rgba;
		if ((text.Length != 6 && text.Length != 8) || !uint.TryParse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgba)) {
			Debug.LogWarning("BBConfigManager: '" + key + "' is not a colour: " + text);
			return Color.white;
		}
		if (text.Length == 6) {
			rgba = (rgba << 8) | 0xFF;
		}
		return new Color(((rgba >> 24) & 0xFF) / 255f, ((rgba >> 16) & 0xFF) / 255f, ((rgba >> 8) & 0xFF) / 255f, (rgba & 0xFF) / 255f);
	}

	// comma-separated list; empty when absent
	public string[] stringArrayForKey(string key) {
		string text = stringForKey(key);
		if (text == null || text == string.Empty) {
			return new string[0];
		}
		return text.Split(',');
	}

	// writing

	public void addTempConfigValueForKey(string value, string key, bool notify) {
		setValue(tempConfig, key, value);
		didChange(notify);
	}

	public void addTempConfigEntries(Dictionary<string, string> entries, bool notify) {
		foreach (KeyValuePair<string, string> entry in entries) {
			setValue(tempConfig, entry.Key, entry.Value);
		}
		didChange(notify);
	}

	public void removeTempConfigEntry(string key, bool notify) {
		if (tempConfig.Remove(key)) {
			changedSinceLastUpdate = true;
		}
		didChange(notify);
	}

	public void resetTempConfig(bool notify) {
		if (tempConfig.Count > 0) {
			tempConfig.Clear();
			changedSinceLastUpdate = true;
		}
		didChange(notify);
	}

	public void addGameConfigEntries(Dictionary<string, object> entries, bool notify) {
		foreach (KeyValuePair<string, object> entry in entries) {
			setValue(gameConfig, entry.Key, entry.Value);
		}
		didChange(notify);
	}

	public void addGameConfigEntryForKey(string value, string key, bool notify) {
		setValue(gameConfig, key, value);
		didChange(notify);
	}

	void setValue(Dictionary<string, object> table, string key, object value) {
		object oldValue;
		if (table.TryGetValue(key, out oldValue) && object.Equals(oldValue, value)) {
			return;
		}
		table[key] = value;
		changedSinceLastUpdate = true;
	}

	// Posts BBConfigDidUpdate when asked to and something changed since the last post
	// (so an observer that writes the config back, like ForceConfig, doesn't post forever).
	void didChange(bool notify) {
		if (!notify || !changedSinceLastUpdate) {
			return;
		}
		changedSinceLastUpdate = false;
		if (!BBNotificationServer.isInstanceNull()) {
			BBNotificationServer.instance.postNotification("BBConfigDidUpdate");
		}
	}

	// helpers

	// "mood" "night" "foreground" -> "mood night foreground"; without a preset -> "mood foreground"
	public static string configKeyWithPreset(string preset, string group, string name) {
		if (preset == null || preset == string.Empty) {
			return group + " " + name;
		}
		return group + " " + preset + " " + name;
	}

	public static bool isDesktop() {
		return Application.platform == RuntimePlatform.WindowsPlayer ||
			Application.platform == RuntimePlatform.OSXPlayer ||
			Application.platform == RuntimePlatform.LinuxPlayer;
	}

	// invariant culture; 0 when the text is not a number
	public static float parseFloat(string text) {
		float result;
		if (text == null || !float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out result)) {
			return 0f;
		}
		return result;
	}
}
