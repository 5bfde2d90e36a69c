/*
 * Converts between JSON text and plain .NET values. Decoding reads one token with Newtonsoft, then
 * plainValue maps objects to Dictionary<string,object>, arrays to List<object>, every number to
 * double, booleans to bool, and other scalars to invariant-culture strings. Encoding walks the
 * same shapes back through a JsonTextWriter, recursing into dictionaries and lists. Date parsing
 * is off, so date-like strings stay strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// The project's JSON codec (Procurios style): objects decode to Dictionary<string,object>, arrays to List<object>,
// strings stay strings, numbers become double, true/false bool. Newtonsoft reads and writes the text.
public class BBJSONParser {

	public static object JsonDecode(string json) {
		bool success = true;
		// The flag is discarded, so callers of this overload see null both for failed input and
		// for a JSON null.
		return JsonDecode(json, ref success);
	}

	public static object JsonDecode(string json, ref bool success) {
		success = false;
		if (json == null) {
			return null;
		}
		try {
			using (JsonTextReader reader = new JsonTextReader(new StringReader(json))) {
				reader.DateParseHandling = DateParseHandling.None;
				reader.FloatParseHandling = FloatParseHandling.Double;
				JToken token = JToken.ReadFrom(reader);
				// Content left after the first value makes the decode fail with null.
				if (reader.Read()) {
					return null;
				}
				success = true;
				return plainValue(token);
			}
		} catch (JsonReaderException) {
			// Malformed text returns null with success still false.
			return null;
		}
	}

	static object plainValue(JToken token) {
		switch (token.Type) {
		case JTokenType.Object:
			Dictionary<string,object> table = new Dictionary<string,object>();
			foreach (JProperty property in ((JObject)token).Properties()) {
				table[property.Name] = plainValue(property.Value);
			}
			return table;
		case JTokenType.Array:
			List<object> list = new List<object>();
			foreach (JToken item in (JArray)token) {
				list.Add(plainValue(item));
			}
			return list;
		case JTokenType.Integer:
			object integer = ((JValue)token).Value;
			// Integers beyond long's range arrive as BigInteger, and every integer becomes a
			// double, so 9007199254740993 decodes as 9007199254740992.
			return integer is System.Numerics.BigInteger ? (double)(System.Numerics.BigInteger)integer : Convert.ToDouble(integer, CultureInfo.InvariantCulture);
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

	public static string JsonEncode(object json) {
		StringWriter text = new StringWriter(CultureInfo.InvariantCulture);
		using (JsonTextWriter writer = new JsonTextWriter(text)) {
			writeValue(writer, json);
		}
		return text.ToString();
	}

	static void writeValue(JsonWriter writer, object value) {
		if (value == null) {
			writer.WriteNull();
		} else if (value is string || value is char) {
			writer.WriteValue(value.ToString());
		} else if (value is bool) {
			writer.WriteValue((bool)value);
		} else if (value is IDictionary) {
			writer.WriteStartObject();
			foreach (DictionaryEntry entry in (IDictionary)value) {
				writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
				writeValue(writer, entry.Value);
			}
			writer.WriteEndObject();
		} else if (value is IList) {
			writer.WriteStartArray();
			foreach (object item in (IList)value) {
				writeValue(writer, item);
			}
			writer.WriteEndArray();
		} else if (value is float) {
			// Kept as float so the writer prints its shortest float form, e.g. 0.1f as 0.1 rather
			// than a widened 0.100000001490116.
			writer.WriteValue((float)value);
		} else if (value is double || value is decimal) {
			writer.WriteValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
		} else if (value is Enum) {
			// Enums are written as their numeric value, not their name.
			writer.WriteValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
		} else if (value.GetType().IsPrimitive) {
			// Remaining primitives such as int, long or byte go out raw as their invariant text,
			// e.g. 42 as 42.
			writer.WriteRawValue(Convert.ToString(value, CultureInfo.InvariantCulture));
		} else {
			// anything else (a Vector3, a callback) is written as its text
			writer.WriteValue(value.ToString());
		}
	}
}
