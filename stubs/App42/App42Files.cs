// Stand-in for App42 Cloud API (ShepHertz App42 cloud SDK): where the stand-in's "server" keeps its data, under <persistentDataPath>/App42/, so it survives a restart. Not the real library; see README.
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace com.shephertz.app42.paas.sdk.csharp
{
	internal static class App42Files
	{
		public static string PathFor(params string[] parts)
		{
			string path = Path.Combine(Application.persistentDataPath, "App42");
			foreach (string part in parts) {
				path = Path.Combine(path, part);
			}
			return path;
		}

		public static JArray ReadArray(string path)
		{
			if (!File.Exists(path)) {
				return new JArray();
			}
			return (JArray)Parse(File.ReadAllText(path));
		}

		// Strings stay strings (no date guessing), as a JSON server stores them.
		public static JToken Parse(string json)
		{
			using (JsonTextReader reader = new JsonTextReader(new StringReader(json))) {
				reader.DateParseHandling = DateParseHandling.None;
				JToken token = JToken.ReadFrom(reader);
				if (reader.Read()) {
					throw new JsonReaderException("Additional text after the JSON value");
				}
				return token;
			}
		}

		public static void WriteArray(string path, JArray array)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			string temp = path + ".tmp";
			File.WriteAllText(temp, array.ToString());
			File.Move(temp, path, true);
		}
	}
}
