/*
 * Holds a section's content as a list of chunk dictionaries. When the config flag for the flat
 * file format is on, it renames the short keys "t" and "v" to "type" and "value" in place as
 * chunks are loaded. It also builds clearline and filter tag chunks in that same long-key shape.
 */
using System.Collections.Generic;

public class BBSection
{
	public int displayID=0;
	public int sectionID=0;

	public bool randomizeSections=true;

	public List<object> contentChunks=new List<object>();

	public BBSection(int anID,List<object> chunks)
	{
		sectionID=anID;
		randomizeSections=false;
		displayID=sectionID;

		reparseContent(chunks);
	}

	public void reparseContent(List<object> newChunks)
	{
		// A null or empty list keeps the existing chunks instead of clearing them.
		if(newChunks==null || newChunks.Count==0) return;

		contentChunks.Clear();
		bool shouldUncompress=BBConfigManager.instance.boolForKey ("mercury mouse flat file format");
		for(int i=0;i<newChunks.Count;i++)
		{
			Dictionary<string,object> aChunk=newChunks[i] as Dictionary<string,object>;
			if(shouldUncompress)
			{

				uncompressChunk("t","type",aChunk);
				uncompressChunk ("v","value",aChunk);
			}
			contentChunks.Add (aChunk);
		}
	}

	public void uncompressChunk(string shortKey, string longKey, Dictionary<string,object> chunk)
	{
		if(!(chunk.ContainsKey (shortKey))) return;

		chunk[longKey]=chunk[shortKey];
		chunk.Remove (shortKey);
	}

	public void applyConfigs()
	{
	}

	public Dictionary<string,object> clearlineTag()
	{
		return new Dictionary<string,object>(){
			{"type","clearline"}
		};
	}

	public Dictionary<string,object> filterTag(string filter)
	{
		return new Dictionary<string,object>(){
			{"type","filter"},
			{"value",filter}
		};
	}
}
