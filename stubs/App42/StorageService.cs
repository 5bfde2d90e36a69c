// Stand-in for App42 Cloud API (ShepHertz App42 cloud SDK): JSON document storage; documents kept in <persistentDataPath>/App42/<db>/<collection>.json. Not the real library; see README.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimpleJSON;

namespace com.shephertz.app42.paas.sdk.csharp.storage
{
	public class StorageService
	{
		public void InsertJSONDocument(string dbName, string collectionName, JSONClass json, App42CallBack callBack)
		{
			InsertJSONDocument(dbName, collectionName, json.ToString(), callBack);
		}

		/// <summary>
		/// Every call here reads and writes local files and runs its callback before returning, on
		/// the caller's thread, unlike the App42 SDK, whose calls go over the network and answer
		/// later.
		/// </summary>
		public void InsertJSONDocument(string dbName, string collectionName, string json, App42CallBack callBack)
		{
			App42Log.Debug("insert document into " + dbName + "/" + collectionName);
			JObject doc = ParseDocument(json);
			if (doc == null) {
				callBack.OnException(new App42Exception("Passed JSON string '" + json + "' is not a valid JSON object", 400, 2605));
				return;
			}
			string path = App42Files.PathFor(dbName, collectionName + ".json");
			JArray records = App42Files.ReadArray(path);
			string now = DateTime.UtcNow.ToString("o");
			JObject record = new JObject();
			record["docId"] = Guid.NewGuid().ToString("N").Substring(0, 24);
			record["createdAt"] = now;
			record["updatedAt"] = now;
			record["jsonDoc"] = doc;
			records.Add(record);
			App42Files.WriteArray(path, records);
			callBack.OnSuccess(new Storage(dbName, collectionName, new List<JObject> { record }));
		}

		public void FindDocumentByKeyValue(string dbName, string collectionName, string key, string value, App42CallBack callBack)
		{
			App42Log.Debug("find documents in " + dbName + "/" + collectionName + " where " + key + " = " + value);
			List<JObject> found = new List<JObject>();
			foreach (JObject record in App42Files.ReadArray(App42Files.PathFor(dbName, collectionName + ".json"))) {
				JValue field = record["jsonDoc"][key] as JValue;
				if (field != null && field.Value != null && Convert.ToString(field.Value, System.Globalization.CultureInfo.InvariantCulture) == value) {
					found.Add(record);
				}
			}
			Answer(dbName, collectionName, found, "No document found in collection '" + collectionName + "' with " + key + " = " + value, callBack);
		}

		public void FindAllDocuments(string dbName, string collectionName, App42CallBack callBack)
		{
			App42Log.Debug("find all documents in " + dbName + "/" + collectionName);
			List<JObject> found = new List<JObject>();
			foreach (JObject record in App42Files.ReadArray(App42Files.PathFor(dbName, collectionName + ".json"))) {
				found.Add(record);
			}
			Answer(dbName, collectionName, found, "No documents found in collection '" + collectionName + "'", callBack);
		}

		public void UpdateDocumentByDocId(string dbName, string collectionName, string docId, string json, App42CallBack callBack)
		{
			App42Log.Debug("update document " + docId + " in " + dbName + "/" + collectionName);
			JObject doc = ParseDocument(json);
			if (doc == null) {
				callBack.OnException(new App42Exception("Passed JSON string '" + json + "' is not a valid JSON object", 400, 2605));
				return;
			}
			string path = App42Files.PathFor(dbName, collectionName + ".json");
			JArray records = App42Files.ReadArray(path);
			foreach (JObject record in records) {
				if ((string)record["docId"] == docId) {
					record["updatedAt"] = DateTime.UtcNow.ToString("o");
					record["jsonDoc"] = doc;
					App42Files.WriteArray(path, records);
					callBack.OnSuccess(new Storage(dbName, collectionName, new List<JObject> { record }));
					return;
				}
			}
			callBack.OnException(new App42NotFoundException("No document with id '" + docId + "' in collection '" + collectionName + "'", 2602));
		}

		static void Answer(string dbName, string collectionName, List<JObject> found, string notFoundMessage, App42CallBack callBack)
		{
			if (found.Count == 0) {
				callBack.OnException(new App42NotFoundException(notFoundMessage, 2601));
				return;
			}
			callBack.OnSuccess(new Storage(dbName, collectionName, found));
		}

		static JObject ParseDocument(string json)
		{
			try {
				return App42Files.Parse(json) as JObject;
			} catch (JsonReaderException) {
				return null;
			}
		}
	}

	public class Storage
	{
		string dbName;
		string collectionName;
		IList<JSONDocument> jsonDocList = new List<JSONDocument>();

		internal Storage(string dbName, string collectionName, List<JObject> records)
		{
			this.dbName = dbName;
			this.collectionName = collectionName;
			foreach (JObject record in records) {
				jsonDocList.Add(new JSONDocument((string)record["docId"], record["jsonDoc"].ToString(Formatting.None)));
			}
		}

		public IList<JSONDocument> GetJsonDocList()
		{
			return jsonDocList;
		}

		public override string ToString()
		{
			return "Storage " + dbName + "/" + collectionName + " (" + jsonDocList.Count + " documents)";
		}

		public class JSONDocument
		{
			string docId;
			string jsonDoc;

			internal JSONDocument(string docId, string jsonDoc)
			{
				this.docId = docId;
				this.jsonDoc = jsonDoc;
			}

			public string GetJsonDoc() { return jsonDoc; }
			public string GetDocId() { return docId; }
		}
	}
}
