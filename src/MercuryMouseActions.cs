/*
 * Base MonoBehaviour for components that react to named command chunks and to config keys. Static
 * tables shared by every instance map command types to handlers: OnEnable registers this
 * instance's handlers and OnDisable removes them. doChunk dispatches a chunk in two ways. Direct
 * handlers run at once on a copy with {{KEY}} and {{KEY:option}} placeholders filled in. Queued
 * handlers receive the raw chunk, which addToActionQueue puts in a per-instance FIFO that next()
 * drains one item at a time, filling placeholders only when each item runs. Config changes arrive
 * through the BBConfigDidUpdate notification, and executeConfig runs when the looked-up value
 * changes.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System;

public class MercuryMouseActions : MonoBehaviour {//All things that respond to messages extend this


	//queue table and related stuff... 
	protected static Dictionary<string, List<Action<Dictionary<string, object>>>> commandTable = new Dictionary<string, List<Action<Dictionary<string, object>>>>();
	protected static Dictionary<string, List<Action<Dictionary<string, object>>>> queueTable = new Dictionary<string, List<Action<Dictionary<string, object>>>>();
	protected static Dictionary<string, List<Action<object>>> configTable = new Dictionary<string, List<Action<object>>>();
	/// <summary>
	/// Keyed by placeholder name; each function receives the option text, or null for plain
	/// {{KEY}}.
	/// </summary>
	protected static Dictionary<string, Func<string, string>> substitutionTable = new Dictionary<string, Func<string, string>>();

	protected static bool isObservingConfig = false;

	public string configTrigger;
	protected string _configTrigger;

	public string commandName;
	protected string _commandName;

	/// <summary>
	/// Set by next() when it starts an item. It clears only when next() is called with an empty
	/// queue, so a queued handler, or something it triggers, must call next() when it finishes for
	/// later items to run.
	/// </summary>
	protected bool isRunningQueuedAction = false;

	public object storedConfig;

	/// <summary>
	/// Subclasses fill this before OnEnable; each key becomes an extra direct handler.
	/// </summary>
	protected Dictionary<string, Action<Dictionary<string, object>>> extraCommands = new Dictionary<string, Action<Dictionary<string, object>>>(); 
	/// <summary>
	/// The bool is true when the command runs inline and false when it runs from the queue.
	/// </summary>
	protected Dictionary<string, Action<Dictionary<string, object>, bool>> queuedCommands = new Dictionary<string, Action<Dictionary<string, object>, bool>>();

	protected Queue<QueuedAction> queuedActions = new Queue<QueuedAction>();

	protected static Regex substitutionPattern = new Regex(@"{{[a-zA-Z0-9_ ]+}}");
	/// <summary>
	/// The first pattern excludes ':', so {{KEY:option}} forms are left for this second pattern.
	/// </summary>
	protected static Regex optionSubstitutionPattern = new Regex(@"{{[a-zA-Z0-9_ ]+:[a-zA-Z0-9_ =!,:;…'""‘’“”\*\-\.\?]+}}");

	protected void OnEnable() {

		// Returns early only when the component has no command name, no config trigger and no
		// extra or queued commands. Otherwise it continues, and registering with a null or empty
		// name is ignored by the add methods.
		if (commandName == string.Empty || commandName == null) {
			if (configTrigger == string.Empty || configTrigger == null) {
				if (extraCommands.Count == 0 && queuedCommands.Count == 0) {
					Debug.LogWarning("MercuryMouseActions doesn't have a Command Name or Config Trigger in object: " + gameObject.name);
					return;    
				}
			}
		}	

		// Keeps the names used at enable time, so OnDisable unregisters those even if the public
		// fields change afterwards.
		_commandName = commandName;
		addChunkAction(commandName, executeCommand);

		foreach (string s in extraCommands.Keys) {
			addChunkAction(s, extraCommands[s]);    
		}

		foreach (string s in queuedCommands.Keys) {
			// Every queued type routes to this instance's addToActionQueue. Delegate equality
			// compares target and method, so the Contains check keeps one entry per instance per
			// type.
			addChunkQueuedAction(s, addToActionQueue);
		}

		_configTrigger = configTrigger;
		addConfigAction(configTrigger, this);
	}

	protected void OnDisable() {
		removeConfigAction(_configTrigger, this);
		removeChunkAction(_commandName, executeCommand);

		foreach (string s in extraCommands.Keys) {
			removeChunkAction(s, extraCommands[s]);
		}

		foreach (string s in queuedCommands.Keys) {
			removeChunkQueuedAction(s, addToActionQueue);
		}
	}

	//what run when a particular type of event happens
	public static void addChunkAction(string type, Action<Dictionary<string, object>> action) {
		// Duplicates are rejected, so enabling a component twice does not make its handler fire
		// twice.
		if (type != null && type != string.Empty) {
			if (!commandTable.ContainsKey(type)) {
				commandTable[type] = new List<Action<Dictionary<string, object>>>();
			}

			if (!commandTable[type].Contains(action)) {
				commandTable[type].Add(action);
			}
		}
	}

	//queued events
	public static void addChunkQueuedAction(string type, Action<Dictionary<string, object>> action) {
		if (type != null && type != string.Empty) {
			if (!queueTable.ContainsKey(type)) {
				queueTable[type] = new List<Action<Dictionary<string, object>>>();
			}

			if (!queueTable[type].Contains(action)) {
				queueTable[type].Add(action);
			}
		}
	}


	public static void removeChunkAction(string type, Action<Dictionary<string, object>> action) {
		if (type != null && type != string.Empty) {
			if (commandTable.ContainsKey(type) && commandTable[type].Contains(action)) {
				commandTable[type].Remove(action);
			}
		}
	}

	public static void removeChunkQueuedAction(string type, Action<Dictionary<string, object>> action) {
		if (type != null && type != string.Empty) {
			if (queueTable.ContainsKey(type) && queueTable[type].Contains(action)) {
				queueTable[type].Remove(action);
			}
		}
	}

	/// <summary>
	/// ToArray takes a snapshot, so handlers can add or remove entries while dispatch runs. Returns
	/// true whenever the type has a key in either table, even if its list is now empty.
	/// </summary>
	public static bool doChunk(string type, Dictionary<string, object> chunk) {
		if (commandTable.ContainsKey(type)) {
			Dictionary<string, object> dict = doSubstitutions(chunk);

			foreach (Action<Dictionary<string, object>> action in commandTable[type].ToArray()) {
				action(dict);
			}
		}

		if (queueTable.ContainsKey(type)) {
			foreach (Action<Dictionary<string, object>> action in queueTable[type].ToArray()) {
				// Queued handlers get the unsubstituted chunk; substitution happens later, in
				// next() or on the inline path.
				action(chunk);
			}
		}

		return commandTable.ContainsKey(type) || queueTable.ContainsKey(type);	
	}

	/// <summary>
	/// Returns a new dictionary and leaves the input unchanged. Nested dictionaries are processed
	/// recursively, and empty strings and other values are copied as-is. Example: "Hi {{NAME}}"
	/// with NAME set to "Ann" becomes "Hi Ann".
	/// </summary>
	public static Dictionary<string, object> doSubstitutions(Dictionary<string, object> chunk) {
		if (chunk == null) {
			return null;
		}

		Dictionary<string, object> newChunk = new Dictionary<string, object>();

		foreach (string key in chunk.Keys) {
			string val = chunk[key] as string;
			Dictionary<string, object> embeddedChunk = chunk[key] as Dictionary<string, object>;

			if (val != null && val != string.Empty) {
				//!!Matches things like {{YOGURT}}

				Match ma = substitutionPattern.Match(val);
				while (ma.Success) {
					string stringKey = ma.Value.Substring(2, ma.Value.Length - 4);
					string sub = doSubstitution(stringKey);
					// Replace swaps every occurrence of the placeholder. NextMatch keeps walking
					// the string as it was first matched.
					val = val.Replace(ma.Value, sub);
					ma = ma.NextMatch();
				}

				//!!Matches things like {{KEY:option}}

				ma = optionSubstitutionPattern.Match(val);
				while (ma.Success) {
					// Splits at the first colon: "{{MOOD:a:b}}" gives key "MOOD" here and option
					// "a:b" on the next line.
					string stringKey = ma.Value.Substring(2, ma.Value.Length - 4).Split(new char[] {':'})[0];
					string stringOption = ma.Value.Substring(2, ma.Value.Length - 4).Split(new char[] {':'}, 2)[1];
					string sub = doSubstitution(stringKey, stringOption);
					val = val.Replace(ma.Value, sub);
					ma = ma.NextMatch();
				}

				newChunk[key] = val;

			}
			else if (embeddedChunk != null) {
				newChunk[key] = doSubstitutions(embeddedChunk);
			}
			else {
				newChunk[key] = chunk[key];
			}
		}

		return newChunk;
	}

	//what to run in response to config change - Action always takes an object (what config has been switched to) 

	//can't trigger observers in a while loop, therefore want to 1 - add action then 2 - run action once with stored value, which will get new value anyway through observer afterwards

	public static void addConfigAction(string conf, Action<object> action) {
		// Runs the action once right away with the current value, so it does not wait for the next
		// change.
		if (conf != null && conf != string.Empty) {
			if (!configTable.ContainsKey(conf)) {
				configTable[conf] = new List<Action<object>>();
			}

			if (!configTable[conf].Contains(action)) {
				configTable[conf].Add(action);
			}

			object obj = BBConfigManager.instance.objectForKey(conf);
			action(obj);
		}    
	}

	public static void addConfigAction(string conf, MercuryMouseActions script) {
		if (conf != null && conf != string.Empty) {
			// This overload uses the notification server rather than configTable, and then applies
			// the current value immediately.
			BBNotificationServer.instance.addObserver(script.gameObject, "BBConfigDidUpdate");	
			script.getAndDoConfig();
		}
	}

	public static void removeConfigAction(string conf, Action<object> action) {
		if (conf != null && conf != string.Empty) {
			if (configTable.ContainsKey(conf) && configTable[conf].Contains(action)) {
				configTable[conf].Remove(action);
			}
		}   
	}

	public static void removeConfigAction(string conf, MercuryMouseActions script) {
		// Skips removal when no notification server instance exists.
		if (BBNotificationServer.isInstanceNull() == false && conf != null && conf != string.Empty) {
			BBNotificationServer.instance.removeObserver(script.gameObject, "BBConfigDidUpdate");
		}
	}

	public static void doConfig(string conf) {
		object obj = BBConfigManager.instance.objectForKey(conf);
		if (configTable.ContainsKey(conf)) {
			foreach (Action<object> action in configTable[conf]) {
				action(obj);
			}
		}
	}

	public static void setSubstitution(string key, string sub) {
		// A fixed substitution ignores any option text.
		substitutionTable[key] = (string options) => { return sub; };
	}

	public static void setSubstitution(string key, Func<string, string> func) {
		substitutionTable[key] = func;
	} 

	public static void removeSubstitution(string key) {
		substitutionTable.Remove(key);
	}

	/// <summary>
	/// A registered function wins; otherwise the config entry "substitute KEY" is used, with
	/// "__VALUE__" replaced by the option. Example: config "feels __VALUE__" with {{MOOD:happy}}
	/// gives "feels happy". Returns an empty string when neither source has the key.
	/// </summary>
	public static string doSubstitution(string key, string option = null) {
		
		if (substitutionTable.ContainsKey(key)) {
			return substitutionTable[key](option);
		}
        

		string config = BBConfigManager.instance.stringForKey("substitute " + key);

		if (config != null && config != string.Empty) {
			if (option != null) {
				config = config.Replace("__VALUE__", option);
			}
			return config;
		}

		return string.Empty;
	}

	public void BBConfigDidUpdate() {
		getAndDoConfig();
	}

	public void getAndDoConfig() {
		object obj = BBConfigManager.instance.objectForKey(configTrigger);
		// Compares references, so executeConfig runs only when a different object comes back. At
		// first storedConfig is null, so a null config value triggers nothing.
		if (storedConfig != obj) {
			storedConfig = obj;

			executeConfig(storedConfig);
		}
	}

	public void addToActionQueue(Dictionary<string, object> chunk) {

		// The chunk must carry a string "type". If it has "inline", that value must be a bool, or
		// the cast throws.
		string type = chunk["type"] as string;

		//skip the queue
		bool inline = false;
		if (chunk.ContainsKey("inline")) {
			inline = (bool)chunk["inline"];
		}

		// The inline path runs immediately with substitutions, bypassing the queue and leaving
		// isRunningQueuedAction untouched.
		if (inline) {
			if (queuedCommands.ContainsKey(type)) {
				Dictionary<string, object> dict = doSubstitutions(chunk);
				queuedCommands[type](dict, true);
			}
		}
		else {

			if (queuedCommands.ContainsKey(type)) {
				QueuedAction qa;

				qa = new QueuedAction();
				qa.action = queuedCommands[type];
				qa.chunk = chunk;
				queuedActions.Enqueue(qa);
			}
			else {
				Debug.LogWarning("Cannot add to action queue because type does not exist: " + type);
			}

			// Starts draining only when idle; otherwise the new item waits behind the running one.
			// This also runs when the type was unknown and nothing was enqueued.
			if (!isRunningQueuedAction) {
				next();
			}
		}
	}

	public void next() {
		if (queuedActions.Count > 0) {
			isRunningQueuedAction = true;

			QueuedAction qa = queuedActions.Dequeue();
			Dictionary<string, object> dict = doSubstitutions(qa.chunk);
			qa.action(dict, false);
		}
		else {
			isRunningQueuedAction = false;
		}
	}

	//needs to be overridden by things that extend this class
	public virtual void executeConfig(object configValue) {
		// The default only logs; subclasses override this to react to config values.
		Debug.LogWarning("MercuryMouseActions CONFIG test successful! ConfigTrigger = " + configTrigger + " Config = " + configValue + " in " + gameObject.name);
	}

	/// <summary>
	/// Registered in OnEnable under commandName; MercuryAnalytics overrides it.
	/// </summary>
	public virtual void executeCommand(Dictionary<string, object> chunk) {//should only happen from chunk table calls
		Debug.LogWarning("MercuryMouseActions COMMAND test successful! CommandName = " + commandName + " in " + gameObject.name);
	}
}
