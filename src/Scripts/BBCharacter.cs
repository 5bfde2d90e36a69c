/*
 * Keeps a player's game state (item counts, config values, analytics flags, current section) as a
 * replayable log. Every change is a record dictionary with a "type" key. applyTag appends it to
 * tagHistory and runs the matching handler from actionTable. To rewind to a section, checkpoint or
 * deathpoint, the state is cleared and the log is replayed up to an index with notifyExternal off;
 * then temporary items are purged and config is pushed to BBConfigManager. History mode replays a
 * JSON copy of the log one section at a time. extraState holds arbitrary keyed values, and
 * getSaveWithExtraStates folds inventory and pickup configs into it for saving.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class BBCharacter {
	public int currentSectionID = 1;
	/// <summary>
	/// Maps trimmed item IDs to counts. It also holds "max_"/"min_" bound entries, which
	/// setItemQuantity reads to clamp counts.
	/// </summary>
	Dictionary<string,int> inventory = new Dictionary<string,int>();
	public string playerName = string.Empty;
	Dictionary<string,string> config = new Dictionary<string,string>();
	Dictionary<string,string> analytics = new Dictionary<string,string>();
	string mapPosition = string.Empty;
	public bool justLoaded = true;
	/// <summary>
	/// When false, pickupConfig does not push config and purgeTemporaryItems does nothing. Replays
	/// turn it off and restore it afterwards.
	/// </summary>
	bool notifyExternal = true;

	//state persistence
	public string lastCheckpoint;
	public bool historyMode = false;
	public bool historyLastMoveIsForward = false;

	/// <summary>
	/// Built from a Stack, so index 0 is the latest section tag and higher indexes are earlier
	/// sections. sectionHistoryIndex counts how many sections back the view currently is.
	/// </summary>
	int[] sectionHistoryIndexStack;
	int sectionHistoryIndex = 0;
	int stepsTaken = 0;

	Dictionary<string, object> extraState = new Dictionary<string, object>();
	/// <summary>
	/// tagHistory is the ordered log of applied records. tagHistoryTemp is the separate copy that
	/// history mode replays from.
	/// </summary>
	List<object> tagHistory = new List<object>();
	List<object> tagHistoryTemp = new List<object>();
	/// <summary>
	/// Records every tagID already applied, so applyTag can skip repeats.
	/// </summary>
	Dictionary<string,int> tagIds = new Dictionary<string,int>();

	public BBCharacter () {
		playerName = BBConfigManager.instance.stringForKey ("default name");
		justLoaded = true;
	}
	
	public Dictionary<string,int> inventoryDictionary(){
		return inventory;
	}
	
	public List<string> dumpTags(){
		List<string> container = new List<string> ();
		for (int k=0; k<tagHistory.Count; k++) {
			// Produces debug lines such as "index: 0::{...json...}".
			container.Add ("index: " + k + "::" + BBJSONParser.JsonEncode (tagHistory [k]));
		}
		return container;
	}
	
	public void setExtraState(string key, System.Object value){
		extraState [key] = value;
	}
	
	public void removeExtraState(string key){
		if (extraState.ContainsKey(key)) {
			extraState.Remove (key);
		}
	}
	
	public void appendToListExtraState (string key, System.Object value){
		// A missing key gets a new list. If the key already holds a value that is not a list, the
		// append is silently skipped.
		if (!extraState.ContainsKey (key)) {
			extraState [key] = new List<System.Object>();
		}
		List<System.Object> savedValue = extraState [key] as List<System.Object>;
			if(savedValue == null){
			return;
		}
		savedValue.Add (value);
	}
	
	public void removeFromListExtraState (string key, System.Object value){
		if (!extraState.ContainsKey (key)) {
			return;
		}
		List<System.Object> savedValue = extraState [key] as List<System.Object>;
		if(savedValue == null){
			return;
		}
		savedValue.Remove (value);
	}
	
	public void mergeDictExtraState (string key, Dictionary<string, System.Object> value){
		// An existing non-dictionary value is replaced. Incoming keys overwrite matching saved
		// keys and leave other keys alone.
		if (!extraState.ContainsKey (key) || !(extraState [key] is Dictionary<string, System.Object>)) {
			extraState[key] = new Dictionary<string, System.Object>();
		}
		Dictionary<string, System.Object> saved = extraState [key] as Dictionary<string, System.Object>;
		foreach (string dictKey in value.Keys) {
			saved [dictKey] = value [dictKey];
		}
	}
	
	public void removeDictKeyExtraState(string key, string dictKey){
		if (!extraState.ContainsKey (key) || !(extraState [key] is Dictionary<string, System.Object>)) {
			return;
		}
		Dictionary<string, System.Object> saved = extraState [key] as Dictionary<string, System.Object>;
		saved.Remove (dictKey);
	}
	
	public Dictionary<string, System.Object> getExtraStateDict(string key){
		if (extraState.ContainsKey (key)) {
			// Returns null both when the key is missing and when its value is not a dictionary.
			return extraState [key] as Dictionary<string, System.Object>;
		}
		return null;
	}
	
	public System.Object getExtraState(string key){
		if (extraState.ContainsKey (key)) {
			return extraState [key];
		}
		return null;
	}
	
	public int getExtraStateInt(string key){
		if (extraState.ContainsKey (key)) {
			// A missing key gives 0. Stored numbers of any numeric type, or numeric strings, are
			// converted.
			return System.Convert.ToInt32(extraState [key]);
		}
		return 0;
	}
	
	public float getExtraStateFloat(string key){
		if (extraState.ContainsKey (key)) {
			return System.Convert.ToSingle (extraState [key]);
		}
		return 0f;
	}
	
	public bool getExtraStateBool(string key){
		if (extraState.ContainsKey (key)) {
			return System.Convert.ToBoolean (extraState [key]);
		}
		return false;
	}
	
	public List<T> getAllExtraStates<T>(string prefix){
		List<T> states =  new List<T> ();
		foreach (string key in extraState.Keys) {
			if (key.StartsWith (prefix)) {
				// The cast throws InvalidCastException if any matching key holds a value of
				// another type.
				states.Add ((T)extraState [key]);
			}
		}
		return states;
	}
	
	public void removeAllExtraStates (string prefix){
		// The keys are copied into a list first, because removing from a Dictionary while
		// enumerating its keys throws.
		foreach (string key in new List<string>( extraState.Keys)) {
			if (key.StartsWith (prefix)) {
				extraState.Remove(key);
			}
		}
	}
	
	/// <summary>
	/// Writes inventory and pickup configs into extraState itself and returns the live dictionary,
	/// not a copy.
	/// </summary>
	public Dictionary<string, object> getSaveWithExtraStates(){
		Dictionary<string,object> inventoryStates = new Dictionary<string,object>();
		foreach (string key in inventory.Keys) {
			inventoryStates [key] = inventory [key];
		}
		extraState ["inventory"] = inventoryStates;
		
		Dictionary<string,object> savedPickupConfigs = new Dictionary<string,object>();
		//all pickup config ever!
		for(int ii=0;ii<tagHistory.Count;ii++){
			Dictionary<string, object> entry = tagHistory[ii] as Dictionary<string, object>;
			if(entry != null && entry.ContainsKey("type") && entry["type"] as string == "pickupConfig"){
				string configKey = entry["configKey"] as string;
				string configValue = entry["configValue"] as string;
				savedPickupConfigs[configKey] = configValue;
			}
			if(entry != null && entry.ContainsKey("type") && entry["type"] as string == "dropConfig"){
				savedPickupConfigs.Remove(entry["configKey"] as string);
			}
		}
		extraState ["pickupConfigs"] = savedPickupConfigs;
		return extraState;
	}
	
	public void reloadSaveWithExtraStates(Dictionary<string, object> extraStates){
		if (extraStates != null) {
			// A null argument keeps the current extraState.
			extraState = extraStates;
		}
		// clearAll empties the log. Afterwards the log holds only the pickupConfig records
		// re-applied below, and purgeTemporaryItems finds an empty inventory.
		clearAll ();
		purgeTemporaryItems ();
		notifyExternal = false;
		Dictionary<string, object> inventoryStates = getExtraStateDict ("inventory");
		if (inventoryStates != null) {
			foreach (string key in inventoryStates.Keys) {
				// Counts are written directly. They are not logged as tags and not clamped to
				// min_/max_ bounds.
				inventory [key] = System.Convert.ToInt32 (inventoryStates [key]);
			}
		}
		Dictionary<string, object> savedPickupConfigs = getExtraStateDict("pickupConfigs");
		if(savedPickupConfigs != null){
			foreach (string configKey in savedPickupConfigs.Keys) {
				Dictionary<string, object> record = new Dictionary<string, object>();
				record["type"] = "pickupConfig";
				record["configKey"] = configKey;
				record["configValue"] = savedPickupConfigs[configKey] as string;
				applyTag(record,true);
			}
		}
		notifyExternal = true;
		loadCharacterConfig (true);
	}
	
	//history mode - reveals the game's history at character level, not config like pickups do
	public void startHistoryMode(){
		// The JSON round trip makes a separate list. Replays call clearAll on tagHistory, which
		// would otherwise empty the very list being replayed.
		historyMode = true;
		// work on a copy of the tag history
		string sourceString = BBJSONParser.JsonEncode(tagHistory);
		tagHistoryTemp = BBJSONParser.JsonDecode(sourceString) as List<object>;
		sectionHistoryIndexStack = indexesOfAllSectionTags().ToArray();
		sectionHistoryIndex = 0;
	}
	
	public void historyBack(){
		// First scans backwards from the current section tag for a "chosen_" pickup. If none is
		// found, it scans forwards, and history mode ends when neither scan finds one. In both
		// zero cases the view does not move.
		if(turnToChosenNumber(true) == 0){
			if(turnToChosenNumber() == 0){
				// if there is no chosen value after the current section to the end
				// it means it is at end game, it should just go back to history mode end
				stopHistoryMode();
			}
			return;
		}
		historyLastMoveIsForward = false;
		sectionHistoryIndex++;
		// At the earliest recorded section the index is restored, so the view stays put.
		if (sectionHistoryIndex > sectionHistoryIndexStack.Length - 1) {
			// no section read before this one: stay on it
			sectionHistoryIndex--;
			if (turnToChosenNumber() == 0) stopHistoryMode();
			return;
		}
		reloadCharacterFromIndex (sectionHistoryIndexStack [sectionHistoryIndex],tagHistoryTemp);
	}

	public void historyForward(){
		historyLastMoveIsForward = true;
		sectionHistoryIndex--;
		// Reaching index 0 ends history mode but still replays up to the latest section tag. Going
		// below 0 only ends it.
		if (sectionHistoryIndex <= 0) {
			stopHistoryMode ();
		}
		if (sectionHistoryIndex < 0) {
			return;
		}
		reloadCharacterFromIndex (sectionHistoryIndexStack [sectionHistoryIndex], tagHistoryTemp);
	}
	
	/// <summary>
	/// Scans the temp log from the current section tag, one step at a time in the given direction,
	/// and stops at the neighbouring section tag. A gameID such as "chosen_x_7" yields 7. A result
	/// of 0 means no choice was found.
	/// </summary>
	public int turnToChosenNumber(bool backwards = false){
		int step = 1;
		if (backwards) {
			step = -1;
		}
		int currentIndex = sectionHistoryIndexStack [sectionHistoryIndex];

		for (int i = currentIndex + step; i < tagHistoryTemp.Count && i >= 0;i+=step) {
			Dictionary<string,object> record = tagHistoryTemp[i] as Dictionary<string,object>;
			string tagType = record["type"] as string;
			if (tagType == "section") {
				break;
			}
			if(tagType != "ingamePickup"){
				continue;
			}
			string gameID = record["gameID"] as string;
			if (!gameID.StartsWith ("chosen_")) {
				continue;
			}
			string[] splitStr = gameID.Split ('_');
			return int.Parse(splitStr [2]);
		}
		return 0;
	}

	public void stopHistoryMode(){
		historyMode = false;
	}
	
	/// <summary>
	/// Replays saved tags with notifications off, then rewinds to the latest section tag, so tags
	/// logged after it are dropped.
	/// </summary>
	public void loadTags(List<object> tags){
		if (tags == null) {
			return;
		}
		notifyExternal = false;
		for(int i=0;i<tags.Count;i++){
			applyTag(tags[i] as Dictionary<string,object>,true);
		}
		reloadCharacterAtTopOfSection ();
		notifyExternal = true;
	}
	
	public List<object> archiveRepresentation(){
		return tagHistory;
	}
	
	Dictionary<string,object> archiveFromConfigHash(Dictionary<string,string> itemTable){
		Dictionary<string,object> archived = new Dictionary<string,object> ();
		foreach (string key in itemTable.Keys) {
			archived [key] = itemTable [key];
		}
		return archived;
	}
	
	void dumpConfig(){
		foreach (string key in config.Keys) {
			Debug.Log (key + "->" + config [key]);
		}
	}
	
	public string trimmedName(){
		// Removes every occurrence, not just a leading one. For example, "The Knight of the Rose"
		// becomes "Knight of Rose".
		return playerName.Replace ("The ", string.Empty).Replace ("the ", string.Empty);
	}
	
	Dictionary<string,object> archiveFromInventoryHash(Dictionary<string,int> itemTable){
		Dictionary<string,object> archived = new Dictionary<string,object> ();
		foreach (string key in itemTable.Keys) {
			archived [key] = itemTable [key].ToString ();
		}
		return archived;
	}
	
	string save(){
		return save (false);
	}
	
	string save(bool saveStep){
		saveToFile ("autosave");
		return "autosave";
	}
	
	void saveToFile(string fileName){
		// Only tagHistory is written. extraState is not part of this file.
		BBSystemHelper.saveStringToFile (BBJSONParser.JsonEncode (tagHistory), BBSystemHelper.documentFilePath (fileName));
	}
	
	string stepSaveName(int step){
		return "step_" + step;
	}
	
	string saveFileToGoBack(){
		return stepSaveName (stepsTaken - 1);
	}
	
	/// <summary>
	/// Config tags are always logged and skip tagID checks. `notify` can only narrow notifyExternal
	/// for the handler, and the old value is restored afterwards. Other types are logged and run
	/// only if actionTable knows them.
	/// </summary>
	public void applyTag(Dictionary<string,object> record, bool notify = true){
		string tagType = record["type"] as string;
		if (tagType == null) {
			return;
		}
		// The handler table is filled lazily, on the first tag applied.
		if (actionTable.Count == 0) {
			fillActionTable();
		}
		if (tagType == "pickupConfig" || tagType == "dropConfig") {
			bool originalNotifyExternal = notifyExternal;
			notifyExternal = notify && notifyExternal;
			tagHistory.Add (record);
			actionTable [tagType] (record);
			notifyExternal = originalNotifyExternal;
			return;
		}
		string tagID =  null ;
		if(record.ContainsKey("tagID")){
			tagID = record["tagID"] as string;
			// A seen tagID is dropped. The exception is a section tag whose value differs from
			// currentSectionID. For example, re-entering section "5" while at section 3 runs
			// again, but the same tag while at 5 is skipped.
			if (tagIds.ContainsKey(tagID) && (tagType != BBConstants.BBITEM_TYPE_SECTION || record["value"] as string == currentSectionID.ToString())) {
				//should prevent repeated tags from further evaluation
				return;
			}
			// The tagID is recorded even when the type has no handler.
			tagIds[tagID] = 1;
		}
		if (actionTable.ContainsKey (tagType)) {
			tagHistory.Add (record);
			actionTable [tagType] (record);
		}
	}

	public void clearAll(){
		// extraState, playerName, currentSectionID, lastCheckpoint and mapPosition survive.
		tagHistory.Clear ();
		tagIds.Clear ();
		inventory.Clear ();
		analytics.Clear ();
		config.Clear ();
	}

	public void reloadCharacterAtTopOfSection(){
		if (tagHistory.Count == 0) {
			return;
		}
		Stack<int> indexStack = indexesOfAllSectionTags();
		if (indexStack.Count == 0) {
			return;
		}
		// The stack top is the latest section tag. The replay includes that tag and drops
		// everything logged after it.
		int topIndex = indexStack.Peek();
		reloadCharacterFromIndex(topIndex);
	}
	
	public void reloadCharacterAtLastSection(){
		if (tagHistory.Count == 0) {
			return;
		}
		Stack<int> indexStack = indexesOfAllSectionTags();
		if (indexStack.Count == 0) {
			return;
		}
		// Drops the latest section and replays to the one before. With fewer than two section
		// tags, nothing changes.
		indexStack.Pop();
		if (indexStack.Count == 0) {
			return;
		}
		int topIndex = indexStack.Peek();
		reloadCharacterFromIndex(topIndex);
	}
	
	public void reloadCharacterAtDeathpoint(){
		int toIndex = indexOfDeathpoint ();
		Dictionary<string, object> tag = tagHistory[toIndex] as Dictionary<string, object>;
		// Logging is queued for idle time rather than run inline.
		IdleWorkQueue.addAction (() => {
			CloudServices.logEvent ("reloadAtDeathPoint",tag["value"] as string);
		});
		reloadCharacterFromIndex (toIndex);
		int staminaRestoreAmount = BBConfigManager.instance.intForKey ("undeath stamina restore");
		if (staminaRestoreAmount != 0) {
			// The stamina bonus is applied after the replay as a normal logged pickup of the life
			// stat.
			pickupItem (lifeID (), staminaRestoreAmount);
		}
	}
	
	public void reloadCharacterAtJumpback(){
		//first get jumpback checkpoint item
		string nextCheckpoint = BBConfigManager.instance.stringForKey ("jumpback checkpoint name");
		int toIndex = indexOfCheckpoint (nextCheckpoint);
		// 0 means not found, so a checkpoint that happens to be the first tag is ignored as well.
		if (toIndex == 0) {
			return;
		}

		reloadCharacterFromIndex (toIndex);
	}
	
	public void reloadCharacterAtCheckpoint(string checkpointName){
		int toIndex = indexOfCheckpoint (checkpointName);
		// When the checkpoint is not found, index 0 replays only the first tag.
		reloadCharacterFromIndex (toIndex);
	}

	void reloadCharacterFromIndex(int backToIndex, List<object> overrideHistory = null){
		List<object> useHistory = overrideHistory;
		if (useHistory == null) {
			// The history is copied because clearAll empties tagHistory. Replaying through
			// applyTag re-adds records up to and including backToIndex, and tagIds restarts empty.
			useHistory = new List<object> ();
			useHistory.AddRange(tagHistory);
		}
		clearAll ();
		notifyExternal = false;
		for(int i=0;i<=backToIndex;i++){
			applyTag (useHistory[i] as Dictionary<string,object>,true);
		}
		notifyExternal = true;
		purgeTemporaryItems ();
		// Config is pushed with notify false after a rewind.
		loadCharacterConfig (false);
	}

	int indexOfCheckpoint(string checkpointName){
		//start at end of list, work back to first found instance of the checkpoint name
		for (int i=tagHistory.Count-1; i>=0; i--) {
			Dictionary<string, object> record = tagHistory [i] as Dictionary<string,object>;
			// Missing "type" or "value" keys are tolerated here.
			string type = record.ContainsKey ("type") ? record ["type"] as string : null;
			string tagValue = record.ContainsKey ("value") ? record ["value"] as string : null;
			if (tagValue == checkpointName && type == "checkpoint") {
				return i;
			}
		}
		return 0; //need to go back to beginning
	}

	int indexOfDeathpoint(){
		//start at end of list, work back to first found deathpoint
		for (int i=tagHistory.Count-1; i>=0; i--) {
			Dictionary<string, object> record = tagHistory [i] as Dictionary<string,object>;
			string type = record ["type"] as string;
			if (type == "deathpoint") {
				return i;
			}
		}
		return 0; //need to go back to beginning
	}

	Stack<int> indexesOfAllSectionTags(){
		Stack<int> sectionIndexes = new Stack<int> ();
		for (int i=0; i<tagHistory.Count; i++) {
			Dictionary<string, object> record = tagHistory [i] as Dictionary<string,object>;
			string type = record["type"] as string;
			if (type == "section") {
				// Indexes are pushed in ascending order, so Peek returns the latest section tag.
				sectionIndexes.Push (i);
			}
		}
		return sectionIndexes;
	}

	public List<string> checkpointNames(){
		List<string> results = new List<string> ();
		string resurrectCheckpointName = BBConfigManager.instance.stringForKey ("jumpback checkpoint name");
		
		//start at end of list, work back to first found instance of the checkpoint name
		for (int i=tagHistory.Count-1; i>=0; i--) {
			Dictionary<string, object> record = tagHistory [i] as Dictionary<string,object>;
			string type = record["type"] as string;
			if (type == "checkpoint") {
				string tagValue = record["value"] as string;
				if(tagValue != resurrectCheckpointName){
					results.Add(tagValue);
				}
			}
		}
		return results;
	}


	public void loadCharacterConfig(bool notify = true){
		BBConfigManager.instance.addTempConfigEntries (config, notify);
	}
	
	void modItem (Dictionary<string,object> raw, int modifier){
		string itemID = raw ["gameID"] as string;
		string modifierID = raw ["modifierID"] as string;
		// For example, a modifier item at 3 with modifier -2 changes gameID by -6. A product of 0
		// changes nothing.
		int qty = inventoryItemQuantity (modifierID) * modifier;
		if (qty == 0) {
			return;
		}
		changeItemQuantity (itemID,qty);
	}
	
	public void applyTag(string tagType, string tagValue){
		Dictionary<string,object> raw = new Dictionary<string, object> ();
		raw ["type"] = tagType;
		raw ["value"] = tagValue;
		applyTag (raw);
	}
	
	void handleEquals(string raw){
		// Only the text before the first '=' and between the first and second '=' are used. For
		// example, "gold = 5+1" sets "gold" to whatever BBFilter evaluates "5+1" to.
		string[] parts = raw.Split ("="[0]);
		if (parts.Length < 2) {
			Debug.Log ("BAD EXPRESSION! " + raw);
			return;
		}
		string varName = trimmedGameID (parts [0]);
		int newValue = BBFilter.evaluateString (parts [1]);
		setItemQuantity (varName,newValue);
	}
	
	void handleBlock(string raw){
		// Takes one assignment per line and skips empty lines.
		string[] lines = raw.Split ("\n"[0]);
		for(int k=0;k<lines.Length;k++){
			string line = lines[k];
			if(line.Length < 1){
				continue;
			}
			handleEquals(line);
		}
	}
	
	void handleIfStatement(string ifBlock, string thenBlock, string elseBlock){
		int result = BBFilter.evaluateString (ifBlock);
		// Only a result above 0 counts as true, so negative results take the else branch.
		if (result > 0) {
			handleBlock(thenBlock);
		}
		else{
			handleBlock (elseBlock);
		}
	}

	public void changeItem(string gameID, int qty){
		// Turns a relative change into an absolute ingameSetQty record. Holding 4 and adding 3
		// logs qty "7", so a replay sets 7 whatever the count is at that point.
		qty += inventoryItemQuantity (gameID);
		Dictionary<string, object> record = new Dictionary<string, object>();
		record["type"] = "ingameSetQty";
		record["gameID"] = gameID;
		record["qty"] = qty.ToString();
		applyTag(record);
	}

	public void setItem(string gameID, int qty){
		Dictionary<string, object> record = new Dictionary<string, object>();
		record["type"] = "ingameSetQty";
		record["gameID"] = gameID;
		record["qty"] = qty.ToString();
		applyTag(record);
	}

	public void pickupItem(string gameID, int qty){
		// Unlike changeItem, this logs a relative change, which is re-added on each replay.
		Dictionary<string, object> record = new Dictionary<string, object>();
		record["type"] = "ingamePickup";
		record["gameID"] = gameID;
		record["qty"] = qty.ToString();
		applyTag(record);
	}
	
	void pickupItemWithID(string gameID){
		pickupItemWithID(gameID, 1);
	}
	
	void pickupItemWithID(string gameID, int qty){
		changeItemQuantity (gameID, qty);
	}
	
	void dropItemWithID(string gameID, int qty){
		changeItemQuantity (gameID, -qty);
	}
	
	string trimmedGameID(string gameID){
		return gameID.Trim ();
	}

	void changeItemQuantity(string gameID, int qty){
		int newQty = qty;
		string trimmedID = trimmedGameID (gameID);
		// A missing item starts from 0. For example, gold 8 with max_gold 10 plus 5 gives 10 after
		// clamping.
		if (inventory.ContainsKey (trimmedID)) {
			newQty = inventory [trimmedID];
			newQty += qty;
		}
		setItemQuantity (trimmedID, newQty);
	}

	public int maxForGameID(string gameID){
		return maxForTrimmedGameID (trimmedGameID (gameID));
	}

	public int maxForTrimmedGameID(string trimmedID){
		if (inventory.ContainsKey (maxID (trimmedID))) {
			return inventory [maxID (trimmedID)];
		}
		// -1 means no cap, so a stored max_ of -1 also removes the cap.
		return -1; //infinite
	}
	
	public int minForGameID(string gameID){
		return minForTrimmedGameID (trimmedGameID (gameID));
	}
	
	public int minForTrimmedGameID(string trimmedID){
		if (inventory.ContainsKey (minID (trimmedID))) {
			return inventory [minID (trimmedID)];
		}
		// Without a min_ entry the floor is 0, so counts cannot go negative.
		return 0;
	}

	void setItemQuantity(string gameID, int thisQty){
		setItemQuantity (gameID, thisQty, true);
	}
	
	void setItemQuantity(string gameID, int thisQty, bool notify){
		string trimmedID = trimmedGameID (gameID);
		int max = maxForTrimmedGameID (trimmedID);
		// The max is applied before the min, so the min wins when they conflict. For example, max
		// 5, min 7 and qty 10 gives 7.
		if (max >= 0 && thisQty > max) {
			thisQty = max;
		}
		int min = minForTrimmedGameID (trimmedID);
		if (thisQty < min) {
			thisQty = min;
		}
		inventory [trimmedID] = thisQty;
	}
	
	public int inventoryItemQuantity(string gameID){
		string trimmedID = trimmedGameID (gameID);
		if (inventory.ContainsKey (trimmedID)) {
			return inventory [trimmedID];
		}
		return 0;
	}
	
	void dumpInventory(){
	}
	
	void useItem(string gameID){
	}
	
	public string maxID(string gameID){
		return "max_" + gameID;
	}

	public string minID(string gameID){
		return "min_" + gameID;
	}

	public int maxLife(){
		return inventoryItemQuantity (maxID (lifeID ()));
	}
	
	public int life(){
		return inventoryItemQuantity (lifeID ());
	}
	
	public string lifeID(){
		return BBConfigManager.instance.stringForKey ("character life statid");
	}
	
	public int attack(){
		return inventoryItemQuantity (attackID ());
	}
	
	public string attackID(){
		return BBConfigManager.instance.stringForKey ("character attack statid");
	}
	
	public int defend(){
		return inventoryItemQuantity (defendID ());
	}
	
	public string defendID(){
		return BBConfigManager.instance.stringForKey ("character defend statid");
	}
	
	public string luckID(){
		return BBConfigManager.instance.stringForKey ("character luck statid");
	}
	
	public string weaponID(){
		return string.Empty;
	}
	
	public bool doneAnalytics(string val){
		return analytics.ContainsKey (val);
	}
	
	void refreshStats(){
	}
	
	void purgeTemporaryItems(){
		// Skipped during replays. The IDs are collected first because changing inventory while
		// enumerating its keys throws.
		if (!notifyExternal) {
			return;
		}
		BBBook book = BBBookController.instance.book;
		List<string> temporaryIDs = new List<string> ();
		foreach (string itemID in inventory.Keys) {
			if (book.isTemporaryID (itemID)) {
				temporaryIDs.Add (itemID);
			}
		}
		foreach(string itemID in temporaryIDs){
			// Zeroing goes through the min_ clamp, and the key stays in inventory.
			setItemQuantity(itemID,0,false);
		}
	}
	
	void setMapPosition(string raw){
		mapPosition = raw;
	}
	
	void stash(){
	}
	
	void unstash(){
	}
	
	/// <summary>
	/// Maps each tag type to its handler. applyTag only logs and runs types that have an entry
	/// here.
	/// </summary>
	Dictionary<string,System.Action<Dictionary<string,object>>> actionTable = new Dictionary<string,System.Action<Dictionary<string,object>>> ();
	void fillActionTable(){
		actionTable ["pickupConfig"] = (record) => {
			string configKey = record ["configKey"] as string;
			string configValue = record["configValue"] as string;
			config [configKey] = configValue;
			if (notifyExternal) {
				//config change might alter character behavior
				loadCharacterConfig (true);
			}
		};
		actionTable ["dropConfig"] = (record) => {
			string configKey = record ["configKey"] as string;
			config.Remove (configKey);
			//remove the config key from the book header as well, so it no longer gets loaded at game start
			BBConfigManager.instance.removeTempConfigEntry(configKey, true);
		};
		actionTable ["ingamePickup"] = (record) => {
			string gameID = record ["gameID"] as string;
			int qty = BBSystemHelper.intFromHashObject(record["qty"]);
			changeItemQuantity (gameID, qty);
		};
		actionTable ["section"] = (record) => {
			//sections are used in history mode
			currentSectionID = BBSystemHelper.intFromHashObject(record["value"]);
		};
		// Sets an absolute count, clamped by setItemQuantity.
		actionTable ["ingameSetQty"] = (record) => {
			string gameID = record ["gameID"] as string;
			int qty = BBSystemHelper.intFromHashObject(record["qty"]);
			setItemQuantity (gameID, qty);
		};
		actionTable ["checkpoint"] = (record) => {
			lastCheckpoint = record ["value"] as string;
		};
		// Empty on purpose, so deathpoints are logged and indexOfDeathpoint can find them.
		actionTable ["deathpoint"] = (record) => {};
		actionTable ["purgeTemporaryItems"] = (record) => {
			purgeTemporaryItems ();
		};
		actionTable ["name"] = (record) => {
			playerName = record ["value"] as string;
		};
		actionTable ["mapPosition"] = (record) => {
			setMapPosition (record["value"] as string);
		};
		actionTable ["pickup"] = (record) => {
			// Here the item data sits in a nested dictionary under "value".
			Dictionary<string, object> raw = record ["value"] as Dictionary<string, object>;
			string gameID = raw ["gameID"] as string;
			int qty = BBSystemHelper.intFromHashObject(raw["qty"]);
			changeItemQuantity (gameID, qty);
		};
		actionTable ["analytics"] = (record) => {
			string val = record ["value"] as string;
			// Only the first text recorded for a value is kept.
			if (!doneAnalytics(val)) {
				//only record analytics value once
				string extra = string.Empty;
				if(record.ContainsKey("text")){
					extra = record["text"] as string;
				}
				analytics [val] = extra; //empty string if nothing
			}
		};
		actionTable ["drop"] = (record) => {
			Dictionary<string, object> raw = record ["value"] as Dictionary<string, object>;
			string gameID = raw ["gameID"] as string;
			// The quantity is made positive, then negated, so a drop always removes. Both 3 and -3
			// become -3.
			int qty = Mathf.Abs(BBSystemHelper.intFromHashObject(raw["qty"])) * -1;
			changeItemQuantity (gameID, qty);
		};
		actionTable ["equals"] = (record) => {
			handleEquals (record["expression"] as string);
		};
		actionTable ["ifStatement"] = (record) => {
			handleIfStatement (record["if"] as string, record["then"] as string, record["else"] as string);
		};
	}
}
