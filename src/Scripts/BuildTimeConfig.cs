using UnityEngine;

// Build-time flags: the flags set on this component (one "-flag value" line each, a bare "-flag" meaning YES)
// win over the same flags on the desktop command line ("-flag value", read by BBSystemHelper).
public class BuildTimeConfig : MonoBehaviour {

	public string[] flags = new string[0];

	static BuildTimeConfig sharedInstance = null;

	void Awake() {
		BuildTimeConfig.sharedInstance = this;
		BBConfigManager configManager = BBConfigManager.instance;
		if (configManager != null) {
			configManager.buildTimeConfigScript = this;
		}
	}

	// the value of flag, or null when it is set nowhere
	public static string stringWithFlag(string flag) {
		string value = null;
		if (BuildTimeConfig.sharedInstance != null) {
			value = BuildTimeConfig.sharedInstance.flagValue(flag);
		}
		if (value == null) {
			value = BBSystemHelper.commandLineArgWithFlag(flag);
		}
		return value;
	}

	public bool argBoolForFlag(string flag, bool defaultValue) {
		string value = flagValue(flag);
		if (value == null) {
			value = BBSystemHelper.commandLineArgWithFlag(flag);
		}
		if (value == null) {
			return defaultValue;
		}
		value = value.Trim().ToLower();
		return value == "yes" || value == "true" || value == "1";
	}

	string flagValue(string flag) {
		foreach (string line in flags) {
			string text = line.Trim();
			int nameEnd = text.IndexOf(' ');
			string name = (nameEnd < 0) ? text : text.Substring(0, nameEnd);
			if (name != flag) {
				continue;
			}
			string value = (nameEnd < 0) ? string.Empty : text.Substring(nameEnd + 1).Trim();
			return (value == string.Empty) ? "YES" : value;
		}
		return null;
	}
}
