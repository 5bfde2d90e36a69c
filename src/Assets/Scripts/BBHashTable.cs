/*
 * A string-keyed dictionary that can read values through dotted key paths into nested
 * dictionaries, and can merge other tables into itself.
 */
using System.Collections.Generic;

public class BBHashTable : Dictionary<string, object> {

	public BBHashTable(){

	}

	public BBHashTable (IDictionary<string, object> dict) {

		foreach (string key in dict.Keys) {
			this[key] = dict[key];
		}

	}

	public object valueForKeyPath(string keyPath) {

		List<string> keyPathComponents = new List<string> ();
		// "."[0] is the '.' character, so "a.b.c" becomes the tokens a, b and c.
		keyPathComponents.AddRange (keyPath.Split ("."[0]));
		return valueForKeyPath (keyPathComponents, this);

	}

	/// <summary>
	/// Each level removes the first token from the passed list and recurses, so the list is
	/// consumed. The result is null if a key is missing or an intermediate value is not a
	/// Dictionary&lt;string, object&gt;; a stored null also gives null.
	/// </summary>
	public object valueForKeyPath(List<string> pathTokens, Dictionary<string, object> table) {

		if (pathTokens.Count==1) {

			//last key, try to return value
			if (table.ContainsKey(pathTokens[0])) {
				return table[pathTokens[0]];
			}
			
			return null;

		}
		else {
			
			//not last key, need to continue traversing tables or return null
			if (table.ContainsKey(pathTokens[0])) {
				
				Dictionary<string, object> subTable = table[pathTokens[0]] as Dictionary<string, object>;
				
				if (subTable == null) {
					return null;
				}
				
				pathTokens.RemoveAt(0);
				
				return valueForKeyPath (pathTokens, subTable);
				
			}
			
			return null;
			
		}

	}

	/// <summary>
	/// Entries from the other table overwrite existing keys with the same name.
	/// </summary>
	public void addEntries(BBHashTable otherTable) {

		List<string> keys = new List<string> (otherTable.Keys);

		for (int i = 0; i < keys.Count; i++) {
		
			this [keys [i]] = otherTable [keys [i]];
		
		}



	}

	/// <summary>
	/// Contains searches the values, not the keys.
	/// </summary>
	public bool Contains(object item)
	{
		return ContainsValue (item);
	}
}
