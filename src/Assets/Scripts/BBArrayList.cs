/*
 * A list of untyped objects that deep-copies itself by encoding to JSON and decoding the result
 * into a new list.
 */
using System.Collections.Generic;

public class BBArrayList : List<object> {

	public BBArrayList DeepCopy(){
	
		string listSource = BBJSONParser.JsonEncode (this);

		BBArrayList copy = new BBArrayList();
		copy.AddRange(BBJSONParser.JsonDecode (listSource) as List<object>);
		return copy;

	}

}
