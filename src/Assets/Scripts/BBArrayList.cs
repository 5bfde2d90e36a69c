using UnityEngine;
using System.Collections.Generic;

public class BBArrayList : List<object> {

	public BBArrayList DeepCopy(){
	
		string listSource = BBJSONParser.JsonEncode (this);

		return BBJSONParser.JsonDecode (listSource) as BBArrayList;

	}

}
