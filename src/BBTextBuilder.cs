/*
 * Joins story chunks into one display string, separated by single spaces. handleTag dispatches on
 * the chunk's action, appending plain text, inventory-dependent text, item counts, config strings
 * or player names, and for any other chunk it appends the "link" value if one is present.
 * lastStringWasAnInsert records that the previous piece was an inserted value, so following text
 * that starts with punctuation is joined without a space. stringValue returns the result, and
 * reset empties it for reuse.
 */
using System.Collections.Generic;
using System.Text;

public class BBTextBuilder {
	private StringBuilder content = new StringBuilder();
	private bool lastStringWasAnInsert;

	public BBTextBuilder() {
	}

	public string stringValue() {
		return content.ToString();
	}

	private bool wordsReported;
	public void recordWordCount() {
		if (wordsReported) return;
		wordsReported = true;
	}


	public void reset() {
		content.Remove(0, content.Length);
		lastStringWasAnInsert = false;
	}
	
	/// <summary>
	/// Returns false only for an unrecognised action that carries no link, so callers can tell
	/// which chunks this builder consumed.
	/// </summary>
	public bool handleTag(string action, Dictionary<string, object> chunk) {

		if (action == "text" || action == "t") {
			handleText(chunk["value"] as string);
			return true;			
		} else if (action == "conditionalText") {
			handleConditionalText(chunk);
			lastStringWasAnInsert = true;
			return true;
		} else if (action == "itemQuantity") {
			handleItemQuantity(chunk);
			lastStringWasAnInsert = true;
			return true;
		} else if (action == "cardCount") {
			handleCardQuantity(chunk);
			lastStringWasAnInsert = true;
			return true;
		} else if (action == "achievementCount") {
			handleAchievementQuantity(chunk);
			lastStringWasAnInsert = true;
			return true;
		} else if (action == "showConfig") {
			// handleText clears the insert flag, so the flag is set again afterwards to treat the
			// config value as an insert.
			string result = BBConfigManager.instance.stringForKey(chunk["value"] as string);
			handleText(result);
			lastStringWasAnInsert = true;
			return true;
		} else if (action == "playerName") {
			handlePlayerName(chunk);
			lastStringWasAnInsert = true;
			return true;
		} else if (action == "playerFullName") {
			handlePlayerFullName(chunk);
			lastStringWasAnInsert = true;
			return true;
		} else {
			// Link chunks leave lastStringWasAnInsert as it was.
			string linkText = null;
			if (chunk.ContainsKey("value")) {
				Dictionary<string,object> values = chunk["value"] as Dictionary<string,object>;
				if (values != null && values.ContainsKey("link")) {
					linkText = values["link"] as string;
				} 
			}

			if (linkText != null) {
                if (content.Length > 0) {
                    content.Append(" ");
                }
                content.Append(linkText);
				return true;
			} else {
				return false;
			}
		}
	}

	public void handleText(string text) {
		// Example: after an item count "3", the text ", then" gives "3, then", while the text
		// "keys" gives "3 keys". In any other case a space is added whenever the content is not
		// empty.
		if (lastStringWasAnInsert) {
			string puncList = ".,()!?\"'";
			if (!string.IsNullOrEmpty(text) && !puncList.Contains(text[0].ToString())) {
				content.Append(" ");
			}
		} else if (content.Length > 0) {
			content.Append(" ");
		}
		content.Append(text);
		lastStringWasAnInsert = false;
	}

	public void handleConditionalText(Dictionary<string, object> chunk) {

		string valueString = chunk["value"] as string;
		string itemString = chunk["gameID"] as string;

		// If either key is missing, nothing is appended.
		if (valueString == null || itemString == null) return;

		// gameID and value are parallel lists separated by slashes. The last value is the
		// fallback, and for each held item its matching value replaces the result, so later items
		// override earlier ones. Example: with gameID "key/map" and value "locked/open/none",
		// holding nothing gives "none", holding only key gives "locked", and holding both gives
		// "open".
		string[] itemTokens = itemString.Split("/"[0]);
		string[] strings = valueString.Split("/"[0]);
		string result = strings[strings.Length - 1];

		for (int i = 0; i < itemTokens.Length; i++) {
			if (BBGameController.instance.character.inventoryItemQuantity(itemTokens[i]) > 0) {
				// An item beyond the end of the value list maps to the last value.
				if (i < strings.Length) {
					result = strings[i];
				} else {
					result = strings[strings.Length - 1];
				}
			}
		}
		if (content.Length > 0) {
			content.Append(" ");
		}
		content.Append(result);
	}

	public void handleCardQuantity(Dictionary<string, object> chunk) {
	}

	public void handleAchievementQuantity(Dictionary<string, object> chunk) {
	}

	public void handleItemQuantity(Dictionary<string, object> chunk) {
		string itemString = chunk["value"] as string;
		int quantity = BBGameController.instance.character.inventoryItemQuantity(itemString);
		string stringQuantity = quantity.ToString();
		if (content.Length > 0) {
			content.Append(" ");
		}
		content.Append(stringQuantity);
	}

	public void handlePlayerName(Dictionary<string, object> chunk) {
		string result = BBGameController.instance.character.trimmedName();
		if (content.Length > 0) {
			content.Append(" ");
		}
		content.Append(result);
	}

	public void handlePlayerFullName(Dictionary<string, object> chunk) {
		string result = BBGameController.instance.character.playerName;
		if (content.Length > 0) {
			content.Append(" ");
		}
		content.Append(result);
	}

}
