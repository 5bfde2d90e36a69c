// Stand-in for the Unity engine (UnityEngine.PlayerPrefs): one JSON file in persistentDataPath. Not the real engine; see README.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	/// <summary>
	/// Ints, floats and strings kept in &lt;persistentDataPath&gt;/PlayerPrefs.json, written on every change and on Save().
	/// A key holds one type: asking it as another type gives the default, as in Unity.
	/// </summary>
	public static class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, float> floats = new Dictionary<string, float>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}
		static Store store;
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
		static Store S
		{
			get
			{
				if (store == null || loadedFrom != FilePath) Load();
				return store;
			}
		}
		internal static void Load()
		{
			loadedFrom = FilePath;
			store = File.Exists(loadedFrom) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(loadedFrom)) ?? new Store() : new Store();
		}
		static void Remove(string key) { S.ints.Remove(key); S.floats.Remove(key); S.strings.Remove(key); }

		/// <summary>
		/// Each setter writes the file at once; Unity keeps changes in memory until Save is called
		/// or the application quits.
		/// </summary>
		public static void SetInt(string key, int value) { Remove(key); S.ints[key] = value; Save(); }
		public static void SetFloat(string key, float value) { Remove(key); S.floats[key] = value; Save(); }
		public static void SetString(string key, string value) { Remove(key); S.strings[key] = value; Save(); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return S.ints.TryGetValue(key, out int v) ? v : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { return S.floats.TryGetValue(key, out float v) ? v : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return S.strings.TryGetValue(key, out string v) ? v : defaultValue; }
		public static bool HasKey(string key) { return S.ints.ContainsKey(key) || S.floats.ContainsKey(key) || S.strings.ContainsKey(key); }
		public static void DeleteKey(string key) { Remove(key); Save(); }
		public static void DeleteAll() { store = new Store(); loadedFrom = FilePath; Save(); }
		public static void Save()
		{
			string path = FilePath;
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, JsonConvert.SerializeObject(S, Formatting.Indented));
		}
	}
}
