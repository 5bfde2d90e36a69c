/*
 * Loads one book when constructed. readBookText finds its JSON on disk under the name bookFilePath
 * builds, and the constructor decodes it into version, gameObjects, temporaryItems and the
 * sections keyed by integer ID, which the lookup methods then read. A missing or malformed book
 * does not throw: it is logged and leaves loaded false with empty tables, so callers check
 * isBookLoaded first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;

// A book read from what BBCloudDownload left in the documents directory: the unpacked "_external.patch/book.json"
// (new protocol, bundled book) or the "_external.data" file (old protocol: a zip holding book.json, or book.json itself).
public class BBBook {
	string bookName;
	/// <summary>
	/// Holds the book's own "version" value as decoded, whatever its type, and stays an empty
	/// string when the book has none.
	/// </summary>
	public object version = string.Empty;

	Dictionary<int,BBSection> sections = new Dictionary<int,BBSection>();
	List<object> gameObjects = new List<object>();
	List<object> temporaryItems = new List<object>();
	bool loaded = false;

	public BBBook(string bookName) {
		this.bookName = bookName;

		string bookText = readBookText();
		if (bookText == null) {
			Debug.Log("No book on disk for " + bookName);
			return;
		}

		Dictionary<string,object> book = BBJSONParser.JsonDecode(bookText) as Dictionary<string,object>;
		if (book == null || !(book.ContainsKey("sections"))) {
			Debug.Log("Book " + bookName + " is not a valid book");
			return;
		}

		if (book.ContainsKey("version")) {
			version = book["version"];
		}
		if (book.ContainsKey("gameObjects")) {
			gameObjects = book["gameObjects"] as List<object>;
		}
		if (book.ContainsKey("temporaryItems")) {
			temporaryItems = book["temporaryItems"] as List<object>;
		}

		Dictionary<string,object> bookSections = book["sections"] as Dictionary<string,object>;
		foreach (string sectionKey in bookSections.Keys) {
			int sectionID = BBSystemHelper.intFromHashObject(sectionKey);
			// Keys that parse to the same ID overwrite each other, so the one enumerated last
			// wins.
			sections[sectionID] = new BBSection(sectionID, bookSections[sectionKey] as List<object>);
		}
		// Set only after every section is built, so any early return above leaves the book
		// unloaded.
		loaded = true;
	}

	// same file name as BBCloudDownload.fileNameForSet: [<lang>_]<label><externalFileCode><suffix>, label = config[bookID] or bookID
	string bookFilePath(string suffix) {
		string language = PlayerPrefs.GetString("au.com.privivel.language", "en");
		string languagePrefix = language + "_";
		string bookID = bookName;
		// A language prefix already on the name is stripped so the config lookup uses the bare ID,
		// and it is put back on the label below. With language "fr", bookName "fr_story", config
		// story = "Tale" and externalFileCode "X", the suffix "_external.data" gives
		// "fr_TaleX_external.data". With "en", the name "story" gives "TaleX_external.data".
		if (language != "en" && bookName.StartsWith(languagePrefix, StringComparison.Ordinal)) {
			bookID = bookName.Substring(languagePrefix.Length);
		}

		string bookLabel = BBConfigManager.instance.stringForKey(bookID);
		if (bookLabel == null || bookLabel.Length == 0) {
			bookLabel = bookID;
		}
		if (language != "en") {
			bookLabel = languagePrefix + bookLabel;
		}
		return BBSystemHelper.documentFilePath(bookLabel + BBConfigManager.instance.externalFileCode + suffix);
	}

	string readBookText() {
		string patchFolder = bookFilePath("_external.patch");
		// The unpacked patch folder wins over the data file when both exist.
		if (Directory.Exists(patchFolder)) {
			return BBSystemHelper.stringWithContentsOfFile(Path.Combine(patchFolder, "book.json"));
		}

		string dataFile = bookFilePath("_external.data");
		if (!File.Exists(dataFile)) {
			return null;
		}
		// a zip starts with "PK"; a .flat file is the book's JSON itself
		int first, second;
		using (FileStream stream = File.OpenRead(dataFile)) {
			// ReadByte gives -1 past the end, so a file shorter than two bytes fails the test
			// below and is read as text.
			first = stream.ReadByte();
			second = stream.ReadByte();
		}
		if (first == 'P' && second == 'K') {
			return BBSystemHelper.extractZipFileToString(dataFile, null);
		}
		return BBSystemHelper.stringWithContentsOfFile(dataFile);
	}

	public bool isBookLoaded() {
		return loaded;
	}

	public BBSection sectionWithID(int sectionID) {
		BBSection section;
		// Null for an unknown ID or an unloaded book.
		sections.TryGetValue(sectionID, out section);
		return section;
	}

	public List<object> gameObjectsOfType(string type) {
		List<object> result = new List<object>();
		foreach (object item in gameObjects) {
			Dictionary<string,object> gameObject = item as Dictionary<string,object>;
			if (gameObject.ContainsKey("type") && (gameObject["type"] as string) == type) {
				result.Add(gameObject);
			}
		}
		return result;
	}

	public Dictionary<string,object> gameObjectWithID(string gameID) {
		foreach (object item in gameObjects) {
			Dictionary<string,object> gameObject = item as Dictionary<string,object>;
			if (gameObject.ContainsKey("gameID") && (gameObject["gameID"] as string) == gameID) {
				return gameObject;
			}
		}
		return null;
	}

	public bool isTemporaryID(string itemID) {
		return temporaryItems.Contains(itemID);
	}
}
