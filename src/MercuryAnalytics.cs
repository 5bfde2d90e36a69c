/*
 * Sends a Unity Analytics custom event for each command chunk whose "value" is a dot-separated
 * trigger such as "LevelFinished.Arc2.Branch1.Game3", unless the character is in history mode or
 * reports that trigger as already done. The first segment names the event, and later segments of
 * the form letters-plus-integer become integer event fields. For a LevelFinished trigger that
 * carries both Arc and Branch, it also writes a record through DDBHelper to a table named by
 * tableNamePrefix plus the optional Game value.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using UnityEngine.Analytics;

public class MercuryAnalytics : MercuryMouseActions {
	
	public static string tableNamePrefix = "Choices";

	public bool isInt(string str) {
		int n;
	    return int.TryParse(str, out n);
	}

	
	/// <summary>
	/// Skips the first segment (the event name); Regex.Match is unanchored, so it matches anywhere
	/// in a segment. For "Game3=Alt", the int pattern first stores Game→"3" and the key=value
	/// pattern then overwrites it with "Alt". Example: "LevelFinished.Arc2.Branch-1" gives
	/// {Arc:"2", Branch:"-1"}.
	/// </summary>
	public static Dictionary<string, string> getTableParams(string value) {
		Dictionary<string, string> retval = new Dictionary<string, string>();

		string[] split = value.Split('.');

		string stringIntPattern = @"([A-Za-z_]+)([-+]?[0-9]+)";
		string stringStringPattern = @"([A-Za-z_]+)([-+]?[0-9]+)=([0-9A-Za-z_]+)";

		for (int i = 1; i < split.Length; i++) {
			Match m = Regex.Match(split[i], stringIntPattern);
			if (m.Success) {
				string key = m.Groups[1].Value;
				string val = m.Groups[2].Value;
				retval[key] = val;
			}

			m = Regex.Match(split[i], stringStringPattern);
			if (m.Success) {
				string key = m.Groups[1].Value;
				string val = m.Groups[3].Value;

				retval[key] = val;
			}
		}

		return retval;
	}


	public override void executeCommand(Dictionary<string, object> chunk) {
		if (BBGameController.instance.character.historyMode) {
			return;
		}

		string triggerName = chunk["value"] as string;
		if (BBGameController.instance.character.doneAnalytics(triggerName)) {
			return;
		}

		Dictionary<string, object> data = new Dictionary<string, object>();

		string[] split = triggerName.Split('.');

		string stringIntPattern = @"([A-Za-z_]+)([-+]?[0-9]+)";
		for (int i = 1; i < split.Length; i++) {
			Match m = Regex.Match(split[i], stringIntPattern);
			if (m.Success) {
				string key = m.Groups[1].Value;
				// A digit run beyond int range makes int.Parse throw here.
				int val = int.Parse(m.Groups[2].Value);
				data[key] = val;
			}
		}

		Dictionary<string, string> tableParams = getTableParams(triggerName);

		// The event data holds only the integer fields, so "Game3=Alt" reports Game as 3 here,
		// while tableParams holds "Alt".
		Analytics.CustomEvent(split[0], data);
	
		if (split[0] == "LevelFinished" && tableParams.ContainsKey("Arc") && tableParams.ContainsKey("Branch")) {
			string device = SystemInfo.deviceUniqueIdentifier;
			string arc = tableParams["Arc"];
			string branch = tableParams["Branch"];
			// The sort value combines the arc and branch, e.g. Arc 2, Branch 1 gives "2_1".
			string deviceArc = arc + "_" + branch;
			
			DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
			// Whole seconds since the Unix epoch in UTC, truncated to an unsigned 32-bit value.
			UInt32 curDateUInt32 = (UInt32)((System.DateTime.UtcNow - epoch).TotalSeconds);

			// This table prefix must align with the table used for decision data.
			string tableName = tableNamePrefix;
			if (tableParams.ContainsKey("Game")) {
				tableName +=  tableParams["Game"];
			}
#pragma warning disable 0219
			DDBHelper.DBObject item = new DDBHelper.DBObject(device, deviceArc, false);
			item.SetString("DeviceID", device);
			item.SetString("Arc", arc);
			item.SetString("Branch", branch);
			item.SetString("ArcBranch", deviceArc);
			item.SetNumber("Date", curDateUInt32);
			DDBHelper.DBWorker.Instance.PutItem(tableName, item, null);
#pragma warning restore 0219
		}
	}

}
