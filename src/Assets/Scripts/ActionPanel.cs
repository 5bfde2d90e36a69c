/*
 * Builds the in-game action menu from the current book section. actionPanel walks the section's
 * content chunks and sorts each "turnto" chunk into the move, talk or examine list chosen by the
 * most recent "actionPanel" marker. It then shows one button for each non-empty list, plus a
 * deduce button when a deduce marker appeared. It also saves the open state on the character so
 * RestoreSnapshot can reopen the panel. Each click handler closes the panel and hands its list to
 * the matching sub-panel, while the returnTo commands only set a flag that the next actionPanel
 * run acts on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ActionPanel : MercuryMouseActions {
	public Button moveButton;
	public Button talkButton;
	public Button deduceButton;
	public Button examineButton;

	public TalkPanel talkPanel;
	public MovePanel movePanel;
	public ExaminePanel examinePanel;
	public JournalPanel journalPanel;
	public DeducePanel deducePanel;
	
	private GameObjectHandler handler;
	/// <summary>
	/// These lists are rebuilt on every actionPanel call. The click handlers pass these same list
	/// objects to the sub-panels, so the next actionPanel run clears and refills the lists those
	/// panels were given.
	/// </summary>
	private List<Dictionary<string, object>> moveList = new List<Dictionary<string, object>>();
	private List<Dictionary<string, object>> talkList = new List<Dictionary<string, object>>();
	private List<Dictionary<string, object>> examineList = new List<Dictionary<string, object>>();
	/// <summary>
	/// Holds the most recent "filter" chunk seen during the scan, and it stays in force for every
	/// later chunk until another filter chunk replaces it.
	/// </summary>
	private Dictionary<string, object> filter;
	private bool showDeduce;
	/// <summary>
	/// Set by the returnTo command handlers, then read and cleared at the end of the next
	/// actionPanel call.
	/// </summary>
	private bool returningDeduce;
	private bool returningExamine;

	private void Awake() {
		handler = this.GetComponent<GameObjectHandler>();
		// Registers handlers in the inherited extraCommands table under these command names, and
		// each handler takes the triggering chunk dictionary.
		extraCommands["actionPanel"] = actionPanel;
		extraCommands["returnToExaminePanel"] = returnToExaminePanel;
		extraCommands["returnToDeducePanel"] = returnToDeducePanel;
		// The methods BBSectionWillChange and RestoreSnapshot below carry the same names as these
		// two notifications.
		BBNotificationServer.instance.addObserver(this.gameObject, "BBSectionWillChange");
		BBNotificationServer.instance.addObserver(this.gameObject, "RestoreSnapshot");
	}

	public void BBSectionWillChange() {
		deactivateActionPanel();
	}

	public void RestoreSnapshot() {
		// Reads the flag that actionPanel sets to true and deactivateActionPanel sets to false, so
		// a restored snapshot reopens the panel only if it was open when the snapshot was saved.
		bool isActive = BBGameController.instance.character.getExtraStateBool("actionPanel");
		if (isActive) {
			actionPanel();
		} else {
			handler.runAnimations("Default");
		}
	}

	public void activateActionPanel() {
		actionPanel();
	}

	public void deactivateActionPanel() {
		BBGameController.instance.character.setExtraState("actionPanel", false);
		BBNotificationServer.instance.postNotification("DisableButtons");
		handler.runAnimations("Default");
	}

	public void actionPanel(Dictionary<string, object> chunk = null) {
		// Reset before the scan so that a filter left over from the previous call does not carry
		// over.
		filter = null;
		handler.runAnimations("Default", true);
		BBMasterLayout.instance.waitMode = BBWaitMode.ACTION;
		BBGameController.instance.character.setExtraState("actionPanel", true);
		BBNotificationServer.instance.postNotification("EnableButtons");
		BBMasterLayout.instance.setChunkIndex(BBMasterLayout.instance.totalChunks());

		moveList.Clear();
		talkList.Clear();
		examineList.Clear();
		showDeduce = false;
		
		// A turnto chunk that comes before any actionPanel marker falls into the move list.
		List<Dictionary<string, object>> currentList = moveList;
		List<object> chunks = BBBookController.instance.currentSection.contentChunks;
		for (int i = 0; i < chunks.Count; i++) {
			Dictionary<string, object> localChunk = chunks[i] as Dictionary<string,object>;
			string type = localChunk["type"] as string;

			if (type == "filter") {
				filter = localChunk;
			} else if (filter != null && BBFilter.checkFilter(filter)) {
				continue;
			}

			if (type == "actionPanel") {
				string value = localChunk["value"] as string;
				if (value == "move") {
					currentList = moveList;
				} else if (value == "talk") {
					currentList = talkList;
				} else if (value == "examine") {
					currentList = examineList;
				} else if (value == "deduce") {
					showDeduce = true;
				}
			}

			if (type == "turnto") {
				Dictionary<string, object> values = localChunk["value"] as Dictionary<string,object>;
				// A turnto with a missing, null or empty expression is always offered. Otherwise
				// it is kept only when the expression evaluates above zero. Example: the chunks
				// move marker, turnto A, talk marker, then turnto B whose expression gives 0 leave
				// moveList = [A] and talkList empty, so only the move button shows.
				if (!values.ContainsKey("expression") || values["expression"] == null || values["expression"] as string == string.Empty) {
					currentList.Add(localChunk);
				} else {
					string expression = values["expression"] as string;
					int result = BBFilter.evaluateString(expression);
					if (result > 0) {
						currentList.Add(localChunk);
					}
				}
			}
		}
		string currentLocation = BBConfigManager.instance.stringForKey("location");
		Dictionary<string,int> inv = BBGameController.instance.character.inventoryDictionary();
		List<string> keys = new List<string>(inv.Keys);
		int clueCount = 0;
		for (int i = 0; i < keys.Count; i++) {
			string key = keys[i];
			if (key.StartsWith(currentLocation + "Clue")) {
				clueCount++;
			}
		}

		// The button for an empty list stays hidden.
		moveButton.gameObject.SetActive(moveList.Count > 0);
		talkButton.gameObject.SetActive(talkList.Count > 0);
		deduceButton.gameObject.SetActive(showDeduce);
		examineButton.gameObject.SetActive(examineList.Count > 0);
		// Examine wins when both return flags are set, and the deduce flag then stays set for a
		// later call.
		if (returningExamine) {
			returningExamine = false;
			clickExamine();
		} else if (returningDeduce) {
			returningDeduce = false;
			clickDeduce();
		}
	}

	public void clickExamine() {
		// All four click handlers follow the same order. They hide every button, clear the saved
		// open state and post DisableButtons through deactivateActionPanel, then open the
		// sub-panel.
		moveButton.gameObject.SetActive(false);
		talkButton.gameObject.SetActive(false);
		deduceButton.gameObject.SetActive(false);
		examineButton.gameObject.SetActive(false);
		deactivateActionPanel();
		examinePanel.activateExaminePanel(examineList);
	}

	public void returnToExaminePanel(Dictionary<string, object> chunk) {
		returningExamine = true;
	}

	public void returnToDeducePanel(Dictionary<string, object> chunk) {
		returningDeduce = true;
	}


	public void clickTalk() {
		moveButton.gameObject.SetActive(false);
		talkButton.gameObject.SetActive(false);
		deduceButton.gameObject.SetActive(false);
		examineButton.gameObject.SetActive(false);
		deactivateActionPanel();
		talkPanel.activateTalkPanel(talkList);
	}

	public void clickDeduce() {
		moveButton.gameObject.SetActive(false);
		talkButton.gameObject.SetActive(false);
		deduceButton.gameObject.SetActive(false);
		examineButton.gameObject.SetActive(false);
		deactivateActionPanel();
		deducePanel.activateDeducePanel();
	}

	public void clickMove() {
		moveButton.gameObject.SetActive(false);
		talkButton.gameObject.SetActive(false);
		deduceButton.gameObject.SetActive(false);
		examineButton.gameObject.SetActive(false);
		deactivateActionPanel();
		movePanel.activateMovePanel(moveList);
	}

}
