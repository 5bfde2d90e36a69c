/*
 * Static helpers for the rest of the game. They cover file I/O in the persistent data folder using
 * write-to-temp-then-move saves, JSON list persistence through BBJSONParser, and coercion of
 * decoded values to int, float and bool. They also provide zip extraction with SharpZipLib,
 * including a coroutine that runs off the main thread through Ninja jumps, orientation locking
 * kept in PlayerPrefs, and command-line flag lookup. The save helpers build on removeFileAtPath,
 * and the list loaders build on stringWithContentsOfFile, which turns empty or unreadable files
 * into null.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Globalization;


using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;

using CielaSpike;

public class BBSystemHelper : MonoBehaviour {
	/// <summary>
	/// Discards the message and returns, so calls through this method print nothing.
	/// </summary>
	public static void log(string message) {
		return;
	}

	/// <summary>
	/// Splits the OS description on spaces and, for each token starting with a digit, compares its
	/// part before the first dot. For example, "iOS 12.4.1" against 11 gives 12 &gt; 11, true, but
	/// against 12 it gives false because the test is strictly greater.
	/// </summary>
	public static bool systemIsHigherThan(int systemVersion) {
		string[] pieces = SystemInfo.operatingSystem.Split(" "[0]);

		foreach (string piece in pieces) {
			if (piece.Length > 0 && char.IsDigit(piece, 0) == true) {
				string[] numbers = piece.Split("."[0]);

				int systemNumber;
				if (int.TryParse(numbers[0], out systemNumber) && systemNumber > systemVersion) {
					return true;
				}
			}
		}

		return false;
	}


	/// <summary>
	/// The destination is removed first because File.Copy without the overwrite flag throws when
	/// the destination exists.
	/// </summary>
	public static void copyFile(string source, string destination) {
		removeFileAtPath(destination);
		File.Copy(source, destination);
	}

	/// <summary>
	/// Same pre-delete as copyFile, because File.Move throws when the destination already exists.
	/// </summary>
	public static void moveFile(string source, string destination) {
		removeFileAtPath(destination);
		File.Move(source, destination);
	}

	/// <summary>
	/// Every branch ends in a slash so callers can append a file name directly;
	/// streamingAssetsDirectoryURL prefixes these same paths with a scheme.
	/// </summary>
	public static string streamingAssetsDirectory() {
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			return Application.dataPath + "/Raw/";
		}

		if (Application.platform == RuntimePlatform.Android) {
			//this captures assets within the APK.
			return Application.dataPath + "!/assets/";
		}

		return Application.dataPath + "/StreamingAssets/";
	}

	public static string streamingAssetsDirectoryURL() {
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			return "file://" + streamingAssetsDirectory();
		}

		if (Application.platform == RuntimePlatform.Android) {
			//this captures assets within the APK.
			return "jar:file://" + streamingAssetsDirectory();
		}

		return "file://" + streamingAssetsDirectory();
	}


	public static string documentsDirectory() {
		return Application.persistentDataPath + "/";
	}

	public static string documentFilePath(string lastPathComponent) {
		string documentsDir = documentsDirectory();
		return documentsDir + "/" + lastPathComponent;
	}

	//Returns full paths.
	public static List<string> allFilesInDocumentDirectory() {
		string documentsDir = documentsDirectory();

		List<string> dirList = new List<string>();
		dirList.AddRange(Directory.GetFiles(documentsDir));

		return dirList;
	}

	/// <summary>
	/// Copies the strings into a List&lt;object&gt; for the JSON encoder and returns whether the
	/// write succeeded.
	/// </summary>
	public static bool saveListToFile(List<string> datalist, string filepath) {
		List<object> arrayList = new List<object>();
		for (int i = 0; i < datalist.Count; i++) {
			arrayList.Add(datalist[i]);
		}

		return saveStringToFile(BBJSONParser.JsonEncode(arrayList), filepath);
	}

	/// <summary>
	/// A missing, empty or unreadable file gives an empty list rather than null, unlike
	/// arrayListWithContentsOfFile. A non-string element becomes a null entry because of the
	/// as-cast.
	/// </summary>
	public static List<string> listWithContentsOfFile(string filepath) {
		List<string> list = new List<string>();

		string json = stringWithContentsOfFile(filepath);
		if (json == null) {
			return list;
		}

		List<object> arrayList = (List<object>) BBJSONParser.JsonDecode(json);

		for (int i = 0; i < arrayList.Count; i++) {
			list.Add(arrayList[i] as string);
		}

		return list;
	}


	public static bool saveStringToFile(string data, string filepath) {
		return writeStringToFile(filepath, data, false);
	}

	public static string lastPathComponent(string filepath) {
		return Path.GetFileName(filepath);
	}

	/// <summary>
	/// Writes the whole result to a fixed temporary file first and only then replaces the target,
	/// so an exception while writing leaves the old file as it was. Any failure is logged and
	/// returns false.
	/// </summary>
	public static bool writeDataToFile(string filePath, byte[] data, bool append ) {
		try {
			string tempSaveFile = documentsDirectory() + "temporaryAtomicBinarySaveFile";
			
			// FileMode.Create truncates any temporary file left over from an earlier call.
			BinaryWriter writer = new BinaryWriter(File.Open(tempSaveFile, FileMode.Create));
			// Appending copies the whole old file in first, so a 10-byte file plus 5 new bytes
			// becomes 15 bytes. With no existing file, only the new data is written.
			if (append && File.Exists(filePath)) {
				writer.Write(File.ReadAllBytes(filePath));
			}
			writer.Write(data);
			writer.Close();
			
			// File.Move throws when the destination exists, so the old file must go first.
			removeFileAtPath(filePath);
			File.Move(tempSaveFile, filePath);
			
			return true;
		} catch (System.Exception e) {
			Debug.Log("Error: writeDataToFile " + e);
			return false;
		}
	}

	/// <summary>
	/// Text counterpart of writeDataToFile, with its own temporary file name so text and binary
	/// saves do not share one.
	/// </summary>
	public static bool writeStringToFile(string filePath, string data, bool append ) {
		try {
			string tempSaveFile = documentsDirectory() + "temporaryAtomicSaveFile";
			StreamWriter writer = new StreamWriter(tempSaveFile, false);
			if (append && File.Exists(filePath)) {
				writer.Write(File.ReadAllText(filePath));
			}
			writer.Write(data);
			writer.Close();

			removeFileAtPath(filePath);
			File.Move(tempSaveFile, filePath);

			return true;
		} catch (System.Exception e) {
			Debug.Log("Error: writeStringToFile " + e);
			return false;
		}
	}

	public static void removeFileAtPath(string filePath) {
		if (File.Exists(filePath)) {
			File.Delete(filePath);
		}
	}

	/// <summary>
	/// Deletes only files directly in the folder; subfolders and their contents remain, and a
	/// missing folder throws.
	/// </summary>
	public static void removeAllFilesInDirectory(string directory) {
		DirectoryInfo directoryInfo = new DirectoryInfo(directory);

		foreach (FileInfo file in directoryInfo.GetFiles()) {
			file.Delete();
		}
	}

	/// <summary>
	/// Returns null both for a zero-length file and for any logged read error, so callers cannot
	/// tell an empty file from a missing one.
	/// </summary>
	public static string stringWithContentsOfFile(string filePath) {
		try {
			StreamReader reader = new StreamReader(filePath);
			string data = reader.ReadToEnd();
			reader.Close();
			
			if (data.Length == 0) {
				return null;
			}

			return data;
		} catch (System.Exception e) {
			Debug.Log("Error: stringWithContentsOfFile " + e);
			return null;
		}
	}
	
	/// <summary>
	/// Null covers a missing or empty file, a parse failure, and JSON whose top level is not a
	/// list, since the as-cast yields null even when success is true.
	/// </summary>
	public static List<object> arrayListWithContentsOfFile(string filePath) {
		string text = stringWithContentsOfFile(filePath);
		if (text == null) {
			return null;
		}
		
		bool success = false;
		List<object> list = BBJSONParser.JsonDecode(text, ref success) as List<object>;
		if (success == false) {
			return null;
		}
		
		return list;
	}

	public static void saveArrayListToFile(List<object> theList, string filePath) {
		string text = BBJSONParser.JsonEncode(theList);
		saveStringToFile(text, filePath);
	}

	public static void debugList(List<string> theList) {
		if (theList == null) {
			Debug.Log("NULL List");
			return;
		}
		
		int k = 0;
		foreach (string data in theList) {
			Debug.Log("index:" + k + " " + data);
			++k;
		}
	}

	public static void debugArray(List<object> theList) {
		if (theList == null) {
			Debug.Log("NULL List");
			return;
		}

		for (int i = 0; i < theList.Count; i++) {
			Debug.Log("index:" + i + " " + theList[i]);
		}
	}

	/// <summary>
	/// Recurses into values whose exact type is Dictionary&lt;string, object&gt;, printing their
	/// pairs without the parent key. Every other value is logged through ToString.
	/// </summary>
	public static void debugBBHashTable(Dictionary<string, object> theTable) {
		if (theTable == null) {
			Debug.Log("NULL Table");
			return;
		}

		int k = 0;
		foreach (string key in theTable.Keys) {

			if (theTable[key].GetType() == typeof(Dictionary<string, object>)) {
				debugBBHashTable(theTable[key] as Dictionary<string, object>);
			} else {
				Debug.Log("'" + key + "' -> '" + theTable[key] + "'");
			}


			++k;
		}
	}
	
	/// <summary>
	/// Parses the value's text with invariant culture and NumberStyles.Any; null or unparsable
	/// input gives 0. For example, "3.0" gives 3, while "3.5" fails and gives 0.
	/// </summary>
	public static int intFromHashObject(object unknownType) {
		if (unknownType == null) {
			return 0;
		}

		int result = 0;

		string theString = unknownType.ToString();
		if (int.TryParse(theString, NumberStyles.Any, CultureInfo.InvariantCulture, out result) == false) {
			Debug.Log("cannot parse: " + unknownType);
			return 0;
		}

		return result;
	}

	/// <summary>
	/// A boxed int or double must be unboxed to its exact type, hence the two checks. Any other
	/// type, such as a string, goes through BBConfigManager.parseFloat on its text, and null gives
	/// 0.
	/// </summary>
	public static float floatFromHashObject(object unknownType) {
		if (unknownType == null) {
			return 0;
		}

		if (unknownType.GetType() == typeof(int)) {
			return (int)unknownType;
		} else if (unknownType.GetType() == typeof(double)) {
			return (float)(double)unknownType;
		}

		return BBConfigManager.parseFloat(unknownType.ToString());
	}

	/// <summary>
	/// Only the exact text "YES" is true; "yes", "true" or a boxed bool true (whose text is "True")
	/// all give false.
	/// </summary>
	public static bool boolFromHashObject(object unknownType) {
		if (unknownType.ToString() == "YES") {
			return true;
		}

		return false;
	}


	/// <summary>
	/// Expects an orthographic camera, whose orthographicSize is half the view height in world
	/// units. Units per pixel is that size over half the pixel height, and multiplying by the pixel
	/// width gives the full visible width. For example, size 5 on 1920x1080 gives 5/540*1920 ≈
	/// 17.78.
	/// </summary>
	public static float worldScreenWidth(Camera cam) {
		float verticalAxisUnitWidth = cam.orthographicSize;
		float halfPixelHeight = Screen.height;
		halfPixelHeight /= 2;
		float unitRatio = verticalAxisUnitWidth / halfPixelHeight;
		float fullPixelWidth = Screen.width;
		fullPixelWidth *= unitRatio;

		return fullPixelWidth;
	}

	/// <summary>
	/// For "{1.5,2}", the braces are trimmed from both ends, the rest is split on commas, and the
	/// first two pieces give (1.5, 2). Fewer than two pieces throws.
	/// </summary>
	public static Vector2 vector2FromString(string raw) {
		string rawWithout = raw.Trim(new char[]{'{', '}'});

		string[] pieces = rawWithout.Split(","[0]);

		return new Vector2(BBConfigManager.parseFloat(pieces[0]), BBConfigManager.parseFloat(pieces[1]));
	}


	/// <summary>
	/// Coroutine for CielaSpike's Ninja runner. JumpBack moves the extraction off Unity's main
	/// thread, and JumpToUnity returns to it before the callback, so the callback may use Unity
	/// APIs. If extraction throws, the callback is never called.
	/// </summary>
	public static IEnumerator extractZipFileFromBytesAsync(byte[] bytes, string password, string outFolder, System.Action<List<string>> callback) {
		//Jump to be executed on a separate thread
		yield return Ninja.JumpBack;

		List<string> filesInZip = new List<string>();

		// Unzip
		ZipFile zf = null;
		try {
			
			MemoryStream inputMemoryStream = new MemoryStream(bytes);
			zf = new ZipFile(inputMemoryStream);
			
			if (!String.IsNullOrEmpty(password)) {
				zf.Password = password; // AES encrypted entries are handled automatically
			}
			
			foreach (ZipEntry zipEntry in zf) {
				
				if (zipEntry.IsDirectory) {
					continue;
				}
				
				String entryFileName = zipEntry.Name;
				
				byte[] buffer = new byte[4096];
				Stream contentsStream = zf.GetInputStream(zipEntry);
				
				// Path.Combine returns a rooted entry name unchanged, so the check below rejects
				// absolute names as well as names that climb out with "..". Skipped entries are
				// left out of the returned list.
				String fullZipToPath = Path.Combine(outFolder, entryFileName);
				if (!isPathInsideFolder(outFolder, fullZipToPath)) {
					continue;
				}
				
				filesInZip.Add(fullZipToPath);
				
				// An entry named "img/a.png" creates outFolder/img before the file is written.
				string directoryName = Path.GetDirectoryName(fullZipToPath);
				if (directoryName.Length > 0) {
					Directory.CreateDirectory(directoryName);
				}

				using (FileStream streamWriter = File.Create(fullZipToPath)) {
					StreamUtils.Copy(contentsStream, streamWriter, buffer);
					Debug.LogWarning(fullZipToPath);
				}
			}
			
		} finally {
			if (zf != null) {
				zf.IsStreamOwner = true;	// Makes close also close the underlying stream
				zf.Close(); 	// Ensure we release resources
				
			}
		}

		//Jump back to be executed on Unity's game thread
		yield return Ninja.JumpToUnity;
		callback(filesInZip);
		yield return null;
	}

	/// <summary>
	/// Both paths are made absolute, and the base gets a trailing separator so a sibling with the
	/// same prefix fails. For example, base "/data/out" rejects "/data/outer/x" and
	/// "/data/out/../secret". An empty folder means the current directory, and the ordinal
	/// comparison treats differing letter case as outside.
	/// </summary>
	private static bool isPathInsideFolder(string folder, string path) {
		string baseDir = Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder);
		if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString())) {
			baseDir += Path.DirectorySeparatorChar;
		}
		return Path.GetFullPath(path).StartsWith(baseDir, StringComparison.Ordinal);
	}

	/// <summary>
	/// Synchronous form of extractZipFileFromBytesAsync with the same skipping rules, returning the
	/// written paths in archive order.
	/// </summary>
	public static List<string> extractZipFileFromBytes(byte[] bytes, string password, string outFolder) {
		List<string> filesInZip = new List<string>();
		
		// Unzip
		ZipFile zf = null;
		try {
			
			MemoryStream inputMemoryStream = new MemoryStream(bytes);
			zf = new ZipFile(inputMemoryStream);
			
			if (!String.IsNullOrEmpty(password)) {
				zf.Password = password; // AES encrypted entries are handled automatically
			}
			
			foreach (ZipEntry zipEntry in zf) {
				
				if (zipEntry.IsDirectory) {
					continue;
				}
				
				String entryFileName = zipEntry.Name;
				
				byte[] buffer = new byte[4096];
				Stream contentsStream = zf.GetInputStream(zipEntry);
				
				String fullZipToPath = Path.Combine(outFolder, entryFileName);
				if (!isPathInsideFolder(outFolder, fullZipToPath)) {
					continue;
				}
				
				filesInZip.Add(fullZipToPath);
				
				string directoryName = Path.GetDirectoryName(fullZipToPath);
				if (directoryName.Length > 0) {
					Directory.CreateDirectory(directoryName);
				}
				
				using (FileStream streamWriter = File.Create(fullZipToPath)) {
					StreamUtils.Copy(contentsStream, streamWriter, buffer);
				}
			}
		
		} finally {
			if (zf != null) {
				zf.IsStreamOwner = true;	// Makes close also close the underlying stream
				zf.Close(); 	// Ensure we release resources
				
			}
		}
		
		return filesInZip;
	}


	
	//Returns the content of the first file of the archive
	public static string extractZipFileToString(string archiveFilenameIn, string password) {
		ZipFile zf = null;
		try {
			// Opens the archive from disk. The return inside the loop ends at the first
			// non-directory entry, the finally block still closes the archive, and an archive with
			// no file entries gives null.
			zf = new ZipFile(archiveFilenameIn);
			
			if (!String.IsNullOrEmpty(password)) {
				zf.Password = password; // AES encrypted entries are handled automatically
			}
			
			foreach (ZipEntry zipEntry in zf) {
				
				if (zipEntry.IsDirectory) {
					continue;
				}
				
				String entryFileName = zipEntry.Name;
				
				byte[] buffer = new byte[4096];
				Stream contentsStream = zf.GetInputStream(zipEntry);

				using (Stream memoryStream = new MemoryStream()) {
					StreamUtils.Copy(contentsStream, memoryStream, buffer);

					// The copy leaves the position at the end; without this rewind, ReadToEnd
					// would return an empty string.
					memoryStream.Position = 0;

					using (StreamReader sr = new StreamReader(memoryStream)) {
						return sr.ReadToEnd();
					}
				}
			}
		} finally {
			if (zf != null) {
				zf.IsStreamOwner = true;	// Makes close also close the underlying stream
				zf.Close(); 	// Ensure we release resources
			}
		}

		return null;
	}

	/// <summary>
	/// In-memory counterpart of extractZipFileToString, with the same first-file rule and the same
	/// null result when there are no file entries.
	/// </summary>
	public static string extractBytesToString(byte[] bytes, string password) {
		ZipFile zf = null;
		try {
			MemoryStream inputMemoryStream = new MemoryStream(bytes);
			zf = new ZipFile(inputMemoryStream);
			
			if (!String.IsNullOrEmpty(password)) {
				zf.Password = password; // AES encrypted entries are handled automatically
			}
			
			foreach (ZipEntry zipEntry in zf) {
				
				if (zipEntry.IsDirectory) {
					continue;
				}
				
				String entryFileName = zipEntry.Name;
				
				byte[] buffer = new byte[4096];
				Stream contentsStream = zf.GetInputStream(zipEntry);
				
				using (Stream memoryStream = new MemoryStream()) {
					StreamUtils.Copy(contentsStream, memoryStream, buffer);

					memoryStream.Position = 0;

					using (StreamReader sr = new StreamReader(memoryStream)) {
						return sr.ReadToEnd();
					}
				}
			}
		} finally {
			if (zf != null) {
				zf.IsStreamOwner = true;	// Makes close also close the underlying stream
				zf.Close(); 	// Ensure we release resources
			}
		}
		
		return null;
	}


	/// <summary>
	/// Disk-based counterpart of extractZipFileFromBytes, writing entries under outFolder with the
	/// same path check.
	/// </summary>
	public static List<string> extractZipFile(string archiveFilenameIn, string password, string outFolder) {
		List<string> filesInZip = new List<string>();

		ZipFile zf = null;
		try {
			zf = new ZipFile(archiveFilenameIn);
			
			if (!String.IsNullOrEmpty(password)) {
				zf.Password = password; // AES encrypted entries are handled automatically
			}
			
			foreach (ZipEntry zipEntry in zf) {
				
				if (zipEntry.IsDirectory) {
					continue;
				}
				
				String entryFileName = zipEntry.Name;
				
				byte[] buffer = new byte[4096];
				Stream contentsStream = zf.GetInputStream(zipEntry);
				
				String fullZipToPath = Path.Combine(outFolder, entryFileName);
				if (!isPathInsideFolder(outFolder, fullZipToPath)) {
					continue;
				}
				
				filesInZip.Add(fullZipToPath);
				
				string directoryName = Path.GetDirectoryName(fullZipToPath);
				if (directoryName.Length > 0) {
					Directory.CreateDirectory(directoryName);
				}
				
				using (FileStream streamWriter = File.Create(fullZipToPath)) {
					StreamUtils.Copy(contentsStream, streamWriter, buffer);
				}
			}
		} finally {
			if (zf != null) {
				zf.IsStreamOwner = true;	// Makes close also close the underlying stream
				zf.Close(); 	// Ensure we release resources
			}
		}

		return filesInZip;
	}


	/// <summary>
	/// Stores the lock flag and, when locking, the orientation to hold, then applies it through
	/// setLockedOrientation. The device reading maps to the matching screen orientation and
	/// defaults to Portrait.
	/// </summary>
	public static void lockOrientation(bool isLocked) {
		Debug.Log("LOCK ORIENTATION " + isLocked);

		if (isLocked == false) {
			PlayerPrefs.SetInt("BBScreenOrientationIsLocked", 0);

			setLockedOrientation();
		} else {
			PlayerPrefs.SetInt("BBScreenOrientationIsLocked", 1);
			
			ScreenOrientation theOrientation = ScreenOrientation.Portrait;
			
			if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft) {
				theOrientation = ScreenOrientation.LandscapeLeft;
			}
			if (Input.deviceOrientation == DeviceOrientation.LandscapeRight) {
				theOrientation = ScreenOrientation.LandscapeRight;
			}
			if (Input.deviceOrientation == DeviceOrientation.PortraitUpsideDown) {
				theOrientation = ScreenOrientation.PortraitUpsideDown;
			}
			
			// A flat or unknown reading gives no direction, so the current screen shape from
			// ResolutionController decides between LandscapeLeft and Portrait.
			if (Input.deviceOrientation == DeviceOrientation.Unknown ||
			    Input.deviceOrientation == DeviceOrientation.FaceUp ||
			    Input.deviceOrientation == DeviceOrientation.FaceDown) {

				if (ResolutionController.isLandscape()) {
					theOrientation = ScreenOrientation.LandscapeLeft;
				} else {
					theOrientation = ScreenOrientation.Portrait;
				}
			}
			
			Debug.Log("LOCK ORIENTATION set to:" + theOrientation + " " + Input.deviceOrientation);
			
			PlayerPrefs.SetInt("BBScreenOrientationLockValue", (int)theOrientation);
			PlayerPrefs.Save();
			
			setLockedOrientation();
		}
	}
	
	/// <summary>
	/// Reapplies whatever lockOrientation last stored in PlayerPrefs; with no stored flag, the
	/// screen auto-rotates.
	/// </summary>
	public static void setLockedOrientation() {
		int isLocked = PlayerPrefs.GetInt("BBScreenOrientationIsLocked", 0);
		
		if (isLocked == 1) {
			ScreenOrientation theOrientation = (ScreenOrientation)PlayerPrefs.GetInt("BBScreenOrientationLockValue", 0);
			Debug.Log("DO LOCK ORIENTATION set to:" + theOrientation);
			Screen.orientation = theOrientation;
		} else {
			Debug.Log("DO UNLOCK ORIENTATION set to: auto");
			Screen.orientation = ScreenOrientation.AutoRotation;
		}
	}

	/// <summary>
	/// Desktop only. It collects every argument after each occurrence of the flag until one
	/// starting with "-", joins them with spaces and strips double quotes. For example, "-level" in
	/// "-level forest night -fast" gives "forest night"; a missing flag, or one with no values,
	/// gives null.
	/// </summary>
	public static string commandLineArgWithFlag(string flag) {
		string[] commandLine = null;
		if (Application.isMobilePlatform == false) {
			commandLine = Environment.GetCommandLineArgs();
		}

		if (commandLine == null) {
			return null;
		}

		string result = null;
		bool valuesWaiting = false;
		for (int i = 0; i < commandLine.Length; i++) {
			if (valuesWaiting == true) {
				if (commandLine[i].StartsWith("-") == true) {
					valuesWaiting = false;
				} else {
					if (result != null) {
						result += " " + commandLine[i];
					} else {
						result = commandLine[i];
					}
				}
			}

			// This test runs after the value handling, so the flag token itself is never
			// collected, and a repeated flag appends its values to the earlier ones.
			if (commandLine[i] == flag) {
				valuesWaiting = true;
			}
		}

		if (result == null) {
			return null;
		}

		result = result.Replace("\"", string.Empty);

		return result;
	}

}
