// Stand-in for fastJSON (a JSON serializer): JSON.ToObject<Dictionary<string,object>>, handed on to Newtonsoft.Json with the project's shapes (objects Dictionary<string,object>, arrays List<object>, strings stay strings, numbers double, bools bool). Not the real library; see README.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace fastJSON
{
	public static class JSON
	{
		// Invalid JSON throws, as the library does.
		public static T ToObject<T>(string json)
		{
			using (JsonTextReader reader = new JsonTextReader(new StringReader(json))) {
				reader.DateParseHandling = DateParseHandling.None;
				reader.FloatParseHandling = FloatParseHandling.Double;
				JToken token = JToken.ReadFrom(reader);
				if (reader.Read()) {
					throw new JsonReaderException("Additional text after the JSON value");
				}
				return (T)ToPlain(token);
			}
		}

		static object ToPlain(JToken token)
		{
			switch (token.Type) {
			case JTokenType.Object:
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				foreach (JProperty property in ((JObject)token).Properties()) {
					dictionary[property.Name] = ToPlain(property.Value);
				}
				return dictionary;
			case JTokenType.Array:
				List<object> list = new List<object>();
				foreach (JToken item in (JArray)token) {
					list.Add(ToPlain(item));
				}
				return list;
			case JTokenType.Integer:
				object integer = ((JValue)token).Value;
				return integer is BigInteger ? (double)(BigInteger)integer : Convert.ToDouble(integer, CultureInfo.InvariantCulture);
			case JTokenType.Float:
				return Convert.ToDouble(((JValue)token).Value, CultureInfo.InvariantCulture);
			case JTokenType.Boolean:
				return (bool)((JValue)token).Value;
			case JTokenType.Null:
			case JTokenType.Undefined:
				return null;
			default:
				return Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture);
			}
		}
	}
}
