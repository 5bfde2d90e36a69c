/*
 * Brings local copies of configured books up to date from a server at startup, then posts
 * BBCloudDownloadDidComplete. checkNewBook picks the book and calls startDownloads, which queues
 * each matching set in setsBeingProcessed and requests either a manifest (old path) or a JSON
 * patch (useNewBook path). Every success or error callback ends in finishedProcessing. When the
 * in-flight list empties, processingComplete clears the book cache if any set changed and posts
 * the completion notifications. On-device paths come from fileNameForSet, which adds the selected
 * language as a prefix.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;
using CielaSpike;
using fastJSON;

public class BBCloudDownload : MonoBehaviour
{
	public string configURL = "https://books.example/config/storeConfig.json";
	/// <summary>
	/// Old-path base: the manifest is fetched from bookURL + bookID + "/manifest.txt", and the
	/// archive from bookURL + bookID + "/" + manifest + ".zip" or ".flat".
	/// </summary>
	public string bookURL = "https://books.example/books/";
	/// <summary>
	/// New-path endpoint, queried with ?story=bookID, plus &amp;version=manifest when both a local
	/// manifest and the extracted directory exist.
	/// </summary>
	public string newBookURL = "https://api.example/prod/book";

	public bool useNewBook = false;
	public CloudConfigSet[] bookConfigSets;
	/// <summary>
	/// Book IDs with a request in flight. startProcessing adds an ID without duplicates and
	/// finishedProcessing removes it, and the list emptying is what triggers processingComplete.
	/// </summary>
	public List<string> setsBeingProcessed = new List<string>();
	/// <summary>
	/// Book IDs whose files were rewritten; any entry makes processingComplete clear the book
	/// cache.
	/// </summary>
	public List<string> setsThatChanged = new List<string>();
	public bool usesFlattenedFiles = false;
	public GameObject progressObject;
	public GameObject progressBar;
	public GameObject bigBlackThing;
	public bool unzipInBackground = false;
	public Vector3 panelPosition;
	public float completionProgress;
	
	bool isAlreadyLoading = false;

	static BBCloudDownload sharedInstance = null;

	/// <summary>
	/// Finds the scene's component on first access and caches it. If none exists it logs and
	/// returns null, so callers must handle null.
	/// </summary>
	public static BBCloudDownload instance
	{
		get
		{
			if (sharedInstance == null) 
			{
				sharedInstance = FindObjectOfType(typeof(BBCloudDownload)) as BBCloudDownload;
		
				if (sharedInstance == null) 
				{
					Debug.Log("Could not locate a HubControl object. You have to have exactly one BBCloudDownload in the scene.");
					return null;
				}
			}
			
			return sharedInstance;
		}
	}

	public bool showCloudDebugs = false;
	/// <summary>
	/// Makes BBCloudDownloadDidBegin post only for the first archive download during this
	/// component's lifetime.
	/// </summary>
	bool firstDownload = true;

	/// <summary>
	/// Index of the set chosen in checkNewBook; mainBookSet and the mainBookMM accessors read it.
	/// </summary>
	int mainBookSetIndex = 0;
	
	/// <summary>
	/// Entry point: selects the set named bookName and may seed its extracted directory from a
	/// bundled resource. It then either posts completion after 0.5 seconds (offline, or the build
	/// flag is set) or starts the downloads.
	/// </summary>
	public void checkNewBook(string bookName)
	{
		if (isAlreadyLoading)
		{
			return;
		}
		bool foundSet = false;
		for (int i = 0; i < bookConfigSets.Length; i++)
		{
			if (bookConfigSets[i].bookID == bookName)
			{
				mainBookSetIndex = i;
				foundSet = true;
				break;
			}
		}

		// When no set matches, set 0 is renamed to bookName with base version 1, so
		// startDownloads(bookName) then matches it; mainBookSetIndex keeps its previous value.
		if (!foundSet)
		{
			bookConfigSets[0].bookID = bookName;
			bookConfigSets[0].baseVersion = 1;
			bookConfigSets[0].bookFilename = bookName;
		}

		// On the new path, if the _external.patch directory is absent, a bundled GAML resource
		// whose JSON holds base64 "data" is unzipped there, giving the later patch request a local
		// base.
		if (foundSet && useNewBook)
		{
			string filename = fileNameForSet(bookConfigSets[mainBookSetIndex],"_external.patch");

			if (!Directory.Exists(filename))
			{

				Debug.Log("loading book from: GAML/"+bookConfigSets[mainBookSetIndex].bookID);
				TextAsset bookFile = Resources.Load("GAML/"+bookConfigSets[mainBookSetIndex].bookID) as TextAsset; 
					
				if (bookFile != null)
				{
					string bookString = bookFile.text;
					var bookDataSet = JSON.ToObject<Dictionary<string,object>>(bookString);
					if (bookDataSet.ContainsKey ("data"))
					{
						BBSystemHelper.extractZipFileFromBytes (Convert.FromBase64String (bookDataSet ["data"] as string), null, filename);
					}
				}
			}

		}

		Debug.Log("boot: start cloud download");

		BBNotificationServer.instance.postNotification("StartupDidBeginNewStep");

		// Offline: no request is made, but completion is still posted after 0.5 seconds, so
		// listeners waiting for it continue.
		if (Application.internetReachability == NetworkReachability.NotReachable) 
		{
			Debug.LogWarning ("WARNING: NetworkReachability.NotReachable");
			BBAnimationHelper.playAfterDelay(this,0.5f,()=>{		
			BBNotificationServer.instance.postNotification ("BBCloudDownloadDidComplete");});

		return;
		}

		// Setting -doNotLoadMouse to YES at build time skips downloading the same way.
		if (BuildTimeConfig.stringWithFlag ("-doNotLoadMouse") == "YES") 
		{
		    BBAnimationHelper.playAfterDelay(this,0.5f,()=>{		
			BBNotificationServer.instance.postNotification ("BBCloudDownloadDidComplete");});
			return;
		}
			

		if (showCloudDebugs)
		{
		    Debug.Log("START CLOUD DOWNLOAD CHECK");
		}
		startDownloads(bookName);
		startProgress();
	}


	void downloadManifestForConfigSet(CloudConfigSet configSet)
	{
		if (!useNewBook)
		{
			// Appending the current UTC tick count makes each request URL distinct, so a cached
			// older manifest is not returned.
			string url = manifestURL (configSet) + "?p=" + System.DateTime.UtcNow.Ticks;
			
			Action<string, string> errorAction = downloadManifestError;
			Action<string,WWW> successAction = downloadManifestSucess;

			BBDownloader.download (this, url, successAction, errorAction, configSet.bookID, null);
		} else
		{
			// GO TO NEW BOOK SITE
			string filename = fileNameForSet(configSet, "_manifest.txt");
			// Version to send: the manifest saved on the device, or else the non-empty one carried
			// in the config set.
			string savedManifest = BBSystemHelper.stringWithContentsOfFile(filename);
			
			// no file on device
			if (savedManifest == null && configSet.manifest != null && configSet.manifest != string.Empty)
			{
				// load manifest from build
				savedManifest = configSet.manifest;
			}

			string url = newBookURL + "?story=" + configSet.bookID;
			
			string lastZip = fileNameForSet(configSet, "_external.patch");
		
			// The version is sent only if the extracted directory also exists; otherwise the
			// request carries only the story ID.
			if (savedManifest != null && Directory.Exists (lastZip))
			{
				url = newBookURL + "?story=" + configSet.bookID + "&version=" + savedManifest;						
			}

			Action<string, string> errorAction = downloadPatchError;
			
			Action<string,WWW> successAction = downloadPatchSuccess;

			// The book ID doubles as the download ID, so the callbacks can find the set again
			// through configSetWithID.
			BBDownloader.download (this, url, successAction, errorAction, configSet.bookID, null);


		}
	}

	/// <summary>
	/// Linear search by bookID; the first match wins, and null is returned when there is none.
	/// </summary>
	CloudConfigSet configSetWithID(string bookID)
	{
		for (int i =0; i<bookConfigSets.Length; i++)
		{
			if (bookConfigSets[i].bookID == bookID)
			{
				return bookConfigSets[i];
			}
		}
		
		return null;

	}

	/// <summary>
	/// A failed request still counts as finished, so it cannot stop the overall completion.
	/// </summary>
	public void downloadPatchError(string downloadID, string error)
	{
		Debug.Log ("ERROR!!! " + downloadID + " " + error);
		finishedProcessing (downloadID);
	}
	
	public void downloadPatchSuccess(string downloadID, WWW www)
	{
		Debug.Log (www.bytesDownloaded / 1024 + " kb downloaded, " + downloadID);
		CloudConfigSet configSet = configSetWithID (downloadID);

		Action fileSavedCallback = () =>
		{
			if (showCloudDebugs)
			{
				Debug.Log ("bookfile saved: " + downloadID);
			}
		
			
			// save manifest for this book
			BBSystemHelper.saveStringToFile (configSet.manifest, configSet.manifestFilename);
			setsThatChanged.Add (downloadID);
			if (showCloudDebugs)
			{
				Debug.Log ("manifest saved: " + downloadID);
			}
			finishedProcessing (downloadID);
		};
		
		
		// The reply is a JSON object with "type", "manifest" and base64 "data"; a missing type is
		// treated as "error".
		var bookDataSet = JSON.ToObject<Dictionary<string,object>>(www.text);
		
		// empty data response from server means the book hasn't changed but we may want to update register the manifest
		
		string bookRequestType = bookDataSet.ContainsKey("type") ? bookDataSet["type"] as string : "error";
		string newManifest = bookDataSet.ContainsKey ("manifest") ? bookDataSet ["manifest"] as string : null;

		// Only a non-error type with a manifest updates the set; otherwise the set finishes with
		// nothing saved. A whole or patch reply without data still saves the new manifest and
		// marks the set as changed.
		if (bookRequestType != "error" && newManifest != null)
		{
			configSet.manifest = newManifest;
			configSet.manifestFilename = fileNameForSet (configSet, "_manifest.txt");
			configSet.bookFilename = fileNameForSet (configSet, "_external.patch");

			if (bookRequestType == "whole" && bookDataSet.ContainsKey ("data"))
			{
				// completely remove old directory

				if (Directory.Exists (configSet.bookFilename))
				{
					// A whole-book reply replaces the directory entirely, so no files from the
					// older version remain.
					Directory.Delete (configSet.bookFilename, true);
				}

				// new files directory to expand into
				BBSystemHelper.extractZipFileFromBytes (Convert.FromBase64String (bookDataSet ["data"] as string), 
				                                        null, 
				                                        configSet.bookFilename
				                                        );
				
				
			} else if (bookRequestType == "patch" && bookDataSet.ContainsKey ("data"))
			{
				// expand package
				List<string> patchFiles = BBSystemHelper.extractZipFileFromBytes (Convert.FromBase64String (bookDataSet ["data"] as string), 
				                                      null, 
				                                      configSet.bookFilename + ".temp"
				                                      );
				// move each file over the top of the actual files

				foreach (string s in patchFiles)
				{  	
					// Each path extracted under the .temp staging directory maps to the same
					// relative path in the book directory. For example,
					// ".../x_external.patch.temp/a.json" becomes ".../x_external.patch/a.json" and
					// is moved over it; files the patch does not include stay as they are.
					string inPathFile = s.Replace(configSet.bookFilename + ".temp", configSet.bookFilename);
					BBSystemHelper.moveFile (s, inPathFile);
				}

				// The staging directory is removed once every patched file has been moved.
				Directory.Delete(configSet.bookFilename + ".temp", true);
								
			}
			
			fileSavedCallback();
		} else
		{
			finishedProcessing (downloadID);
		}
	}
	
	
	public void downloadManifestError(string downloadID, string error)
	{
		Debug.Log ("ERROR!!! " + downloadID + " " + error);
		finishedProcessing (downloadID);
	}
	
	public void downloadManifestSucess(string bookID, WWW www)
	{		
		Action<string,string> errorAction = downloadJSONError;
		
		Action<string,WWW> successAction = downloadJSONSucess;
		
		/// code to determine if manifest says we need to re-download.
		
		if (showCloudDebugs)
		{
			Debug.Log ("Loaded manifest for book: " + bookID + " ->" + www.text);
		}
		
		CloudConfigSet configSet = configSetWithID (bookID);
		
		if (configSet == null)
		{
			// An ID with no matching set goes through the archive error handler, which finishes
			// it.
			errorAction(bookID, "cannot find config set for: "+ bookID);
			return;
		}

		// delete pre-editor files
		if (File.Exists(fileNameForSet(configSet,"_external.txt")))
		{
			File.Delete(fileNameForSet(configSet,"_external.txt"));	
		}
		
		// only download big file if we don't already have it
		if (!File.Exists (fileNameForSet (configSet,"_external.data")) 
		    || needToLoadBookWithManifest (www.text,configSet))
		{
			// Downloads when there is no _external.data file yet, or when
			// needToLoadBookWithManifest reports a newer version.
			if (firstDownload)
			{
				BBNotificationServer.instance.postNotification ("BBCloudDownloadDidBegin");
			}
			firstDownload = false;		
			// The manifest text also names the archive: manifest "12_ab" gives bookURL + bookID +
			// "/12_ab.zip". The manifest is written to disk only after the archive has been saved.
			configSet.manifest = www.text;
			configSet.manifestFilename = fileNameForSet (configSet, "_manifest.txt");		
			configSet.bookFilename = fileNameForSet (configSet, "_external.data");
			string downloadURL = bookURL + configSet.bookID  + "/" + configSet.manifest + ".zip";
			
			if (usesFlattenedFiles)
			{
				downloadURL = bookURL + configSet.bookID  + "/" + configSet.manifest + ".flat";
			}
			
			// The archive bytes arrive in downloadJSONSucess under the same book ID.
			BBDownloader.download (this, downloadURL, successAction, errorAction, bookID, null);

		} else
		{		
			// Already up to date: the set finishes without a download.
			finishedProcessing (bookID);
		}
	}
	
	public void downloadJSONError(string downloadID, string error)
	{
		Debug.Log ("CANNOT DOWNLOAD JSON! ERROR!!! " + downloadID + " " + error);
		finishedProcessing (downloadID);
	}
	
	public void downloadJSONSucess(string downloadID, WWW www)
	{
		CloudConfigSet configSet = configSetWithID (downloadID);
		
		Action fileSavedCallback = () =>
		{
			if (showCloudDebugs)
			{
				Debug.Log ("bookfile saved: " + downloadID);
			}
			
			
			// save manifest for this book
			BBSystemHelper.saveStringToFile (configSet.manifest, configSet.manifestFilename);
			setsThatChanged.Add (downloadID);
			if (showCloudDebugs)
			{
				Debug.Log ("manifest saved: " + downloadID);
			}
			finishedProcessing (downloadID);
		};
		
		
		if (showCloudDebugs)
		{
			Debug.Log ("Successfully downloaded main file:" + downloadID);
		}
		if (showCloudDebugs)
		{
			Debug.Log ("need to unzip book file: " + downloadID);
		}
		
		// The raw bytes are written unextracted to the _external.data path chosen in
		// downloadManifestSucess. Saving the manifest afterwards lets the next run's comparison
		// match this version.
		BBSystemHelper.writeDataToFile (configSet.bookFilename, www.bytes,false);
		fileSavedCallback ();
	
	}
	
	/// <summary>
	/// Coroutine that extracts an archive into the documents directory through StartCoroutineAsync.
	/// It reads and deletes the first extracted file, and invokes callback even when nothing was
	/// extracted.
	/// </summary>
	public IEnumerator unzipDownloadedBook (string filename, byte[] bytes, Action callback)
	{
		yield return this.StartCoroutineAsync (BBSystemHelper.extractZipFileFromBytesAsync (bytes, 
		                                                                                    "ZIP_PASSWORD_PLACEHOLDER", 
		                                                                                    BBSystemHelper.documentsDirectory(),
		                                                                                    (filesInZip) =>
		                                                                                    {
			if (filesInZip.Count > 0)
			{
				Debug.LogWarning ("loading book from: " + filesInZip[0]);
				string bookString = BBSystemHelper.stringWithContentsOfFile (filesInZip[0]);
				File.Delete (filesInZip[0]);
				Debug.LogWarning ("Unzippped! " + bookString);
			}
			callback();
		}
						));		
	}
	
	
	
	void startProcessing(string bookID)
	{
		if (showCloudDebugs)
		{
			Debug.Log ("start processing book:" + bookID);
		}
		// Ignoring duplicates means one finishedProcessing call is enough to release a book.
		if (setsBeingProcessed.Contains (bookID))
		{
			return;
		}
		setsBeingProcessed.Add (bookID);
			
	}
	
	void finishedProcessing(string bookID)
	{		
		// IDs that are unknown or already finished are ignored, so a second callback for the same
		// book cannot trigger completion again.
		if (!setsBeingProcessed.Contains (bookID))
		{
			return;
		}
		
		if (showCloudDebugs)
		{
			Debug.Log ("finish processing book:" + bookID);
		}
		setsBeingProcessed.Remove (bookID);
		if (setsBeingProcessed.Count == 0)
		{
			processingComplete ();
		}
	}
	
	/// <summary>
	/// Also called directly from startDownloads when nothing was queued, and from cancelDownloads.
	/// It clears the in-flight list itself before posting.
	/// </summary>
	void processingComplete()
	{
		if (showCloudDebugs)
		{
			Debug.Log ("PROCESSING COMPLETE!!!");
		}
		
		if (setsThatChanged.Count > 0)
		{
			if (showCloudDebugs)
			{
				Debug.Log ("Loaded new book, so clear the cache");
			}
			BBBookController.clearCache ();
		}			
		
		setsBeingProcessed.Clear ();		
				
		Debug.Log("boot: cloud download finished");
				
		BBNotificationServer.instance.postNotification("StartupDidBeginNewStep");

		BBNotificationServer.instance.postNotification ("BBCloudDownloadDidComplete");
	}
	
	void startProgress()
	{
	}
	
	void startDownloads(string bookName = null)
	{
		string language = PlayerPrefs.GetString("au.com.privivel.language", "en");
		if (showCloudDebugs)
		{
		    Debug.Log("language >"+language + "<");
		}
		foreach (CloudConfigSet configSet in bookConfigSets)
		{
			if (bookName != null && configSet.bookID != bookName)
			{
				continue;
			}

			// The segment after the last dot acts as a language tag. With "en", "story" is fetched
			// and "story.fr" is skipped; with "fr", only "story.fr" is fetched. An ID without a
			// dot is tested whole, so a two-letter ID is skipped under "en".
			string[] configExtension = configSet.bookID.Split(new char[]{'.'});
			if (language == "en")
			{
				// only skip two letter extensions
				if (configExtension[configExtension.Length-1].Length == 2)
				{
					continue;
				}

				startProcessing(configSet.bookID);
				downloadManifestForConfigSet(configSet);
			} else if (configExtension[configExtension.Length-1] == language)
			{
				startProcessing(configSet.bookID);
				downloadManifestForConfigSet(configSet);
			}

			

		}
		
		// no set to download (all skipped for the language)
		if (setsBeingProcessed.Count == 0)
		{
			// Nothing was queued, so completion is posted straight away and startup can still
			// proceed.
			processingComplete ();
		}
	}
	
	/// <summary>
	/// Stops coroutines running on this component, then completes whatever requests are still in
	/// flight.
	/// </summary>
	public void cancelDownloads()
	{
		StopAllCoroutines();
		processingComplete ();
	}


	// MANIFEST STUFF	
	
	public int versionWithManifest(string manifest)
	{
		// The part before the first underscore is the version, so "12_ab" uses "12"; a manifest
		// without an underscore uses the whole string. The conversion is done by
		// BBSystemHelper.intFromHashObject.
		string[] manifestParts = manifest.Split (new char[]{'_'});
		
		return BBSystemHelper.intFromHashObject(manifestParts[0]);
	}
	
	/// <summary>
	/// Returns false when the manifest equals the saved one or its version is at or below
	/// baseVersion. With baseVersion 3, manifest "3_x" uses the bundled book and "4_x" downloads.
	/// </summary>
	public bool needToLoadBookWithManifest(string manifest, CloudConfigSet configSet)
	{
		string filename = fileNameForSet (configSet, "_manifest.txt");
		
		string savedManifest = BBSystemHelper.stringWithContentsOfFile(filename);
		
		if (savedManifest == manifest)
		{
			if (showCloudDebugs)
			{
				Debug.Log ("manifest matches, no need to download."+ manifest);
			}
			return false;
		}
		
		int manifestVersion = versionWithManifest (manifest);
		
		int baseVersion = configSet.baseVersion;
		
		if (showCloudDebugs)
		{
			Debug.Log ("check manifest version number:" + manifestVersion + "<->" + baseVersion);
		}
		// we can use the resource file included in the app
		if (manifestVersion <= baseVersion)
		{
			return false;
		}
		if (showCloudDebugs)
		{
			Debug.Log ("version mismatch, download required");
		}
		
		return true;

	}
	
	/// <summary>
	/// Builds documentsDirectory + "/" + [language + "_"] + label + externalFileCode + suffix,
	/// where label is the config entry for bookID, or bookID itself if that entry is empty. For
	/// example, language "fr" and bookID "story" with no entry give ".../fr_story" + code +
	/// "_manifest.txt". The language is read on every call, so changing it points to different
	/// files.
	/// </summary>
	public string fileNameForSet(CloudConfigSet configSet, string suffix)
	{
		string bookLabel = BBConfigManager.instance.stringForKey(configSet.bookID);
		
		if (bookLabel == null || bookLabel.Length == 0)
		{
			bookLabel = configSet.bookID;
		}
		
		string directory = BBSystemHelper.documentsDirectory();

		string language = PlayerPrefs.GetString("au.com.privivel.language", "en");
		
		if (language != "en")
		{
			bookLabel = language + "_" + bookLabel;
		}

		return directory + "/" + bookLabel + BBConfigManager.instance.externalFileCode + suffix;
	}
	
	
	public string manifestURL(CloudConfigSet configSet)
	{		
		return bookURL + configSet.bookID + "/manifest.txt";
	}

	

	
	public void closeProgressBar()
	{
		progressBar.SetActive (false);
	}
	
	public void cancelUpdate()
	{
		progressBar.SetActive (false);
		bigBlackThing.SetActive (false);
	}
	
	

	void loadParseManifest()
	{
		
		CloudConfigSet configSet = mainBookSet ();
		if (showCloudDebugs)
		{
			Debug.Log ("found: " + configSet.bookID);
		}
		
	}

	CloudConfigSet mainBookSet()
	{
		// Used by the accessors below; after an unmatched checkNewBook the index still points at
		// the earlier set.
		return bookConfigSets [mainBookSetIndex];
	}	
	
	public string mainBookMMID()
	{
		CloudConfigSet configSet = mainBookSet ();
		return configSet.bookID;
	}
	
	public string mainBookMMVersion()
	{
		CloudConfigSet configSet = mainBookSet ();
		return configSet.baseVersion.ToString();
	}
	
	
}
