using System;

// One downloadable book as set in the inspector (BBCloudDownload.bookConfigSets).
[Serializable]
public class CloudConfigSet
{
	/// <summary>
	/// Unity serializes these fields by name, so renaming one drops its inspector value.
	/// </summary>
	public string bookID;
	public int baseVersion;
	public string bookFilename;
	public string manifest;
	public string manifestFilename;
}
