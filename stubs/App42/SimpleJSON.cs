// Stand-in for SimpleJSON (the JSON classes bundled with the App42 SDK): JSONClass, a string-valued JSON object that prints as JSON. Not the real library; see README.
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace SimpleJSON
{
	public class JSONClass
	{
		Dictionary<string, string> values = new Dictionary<string, string>();

		public string this[string aKey]
		{
			set { values[aKey] = value; }
		}

		public override string ToString()
		{
			StringBuilder json = new StringBuilder("{");
			foreach (KeyValuePair<string, string> pair in values) {
				if (json.Length > 1) {
					json.Append(",");
				}
				json.Append(JsonConvert.ToString(pair.Key)).Append(":").Append(JsonConvert.ToString(pair.Value));
			}
			return json.Append("}").ToString();
		}
	}
}
