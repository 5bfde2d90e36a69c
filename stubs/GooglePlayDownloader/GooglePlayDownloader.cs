// Stand-in for the GooglePlayDownloader plugin (Google Play APK expansion files, "OBB", on Android). Not the real plugin; see README.
// The player here is a desktop one (Application.platform), never Android: RunningOnAndroid() is false, so its callers
// take their desktop path; off Android there is no shared storage to hold expansion files, nor a Play store to fetch them.
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader
{
	public static bool RunningOnAndroid()
	{
		return Application.platform == RuntimePlatform.Android;
	}

	// the folder where Google Play puts this app's expansion files; null when there is no such storage (off Android)
	public static string GetExpansionFilePath()
	{
		return null;
	}

	// the main expansion file in that folder, or null when it is not there
	public static string GetMainOBBPath(string expansionFilePath)
	{
		if (expansionFilePath == null) return null;
		string main = Path.Combine(expansionFilePath, "main." + Application.version + "." + Application.identifier + ".obb");
		return File.Exists(main) ? main : null;
	}

	// asks the Play store to download the expansion files; there is no store here
	public static void FetchOBB()
	{
		Debug.LogWarning("GooglePlayDownloader: no Google Play store here, the expansion files can't be fetched.");
	}
}
