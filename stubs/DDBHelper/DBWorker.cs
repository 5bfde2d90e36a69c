// Stand-in for DDBHelper (the game's in-house AWS DynamoDB wrapper): DBWorker, the DynamoDB tables as an in-memory store for this run: PutItem stores (an item with the same hash and range key is replaced), GetItem reads one back, QueryCount counts the items matching a hash key value and, of those, the ones matching a filter. Callbacks answer at once, on the caller's thread. Not the real library; see README.
using System;
using System.Collections.Generic;

namespace DDBHelper
{
	public class DBWorker
	{
		static DBWorker instance;

		public static DBWorker Instance { get { return instance ?? (instance = new DBWorker()); } }

		// table name -> (hash key, range key) -> item
		readonly Dictionary<string, Dictionary<(string, string), DBObject>> tables = new Dictionary<string, Dictionary<(string, string), DBObject>>();

		public void PutItem(string tableName, DBObject item, Action<Exception> callback)
		{
			if (!tables.TryGetValue(tableName, out Dictionary<(string, string), DBObject> table))
				tables[tableName] = table = new Dictionary<(string, string), DBObject>();
			table[(item.hashKey, item.rangeKey)] = item.Copy();
			if (callback != null) callback(null);
		}

		public void GetItem(string tableName, string hashKey, string rangeKey, Action<DBObject, Exception> callback)
		{
			DBObject item = null;
			if (tables.TryGetValue(tableName, out Dictionary<(string, string), DBObject> table) && table.TryGetValue((hashKey, rangeKey), out item))
				item = item.Copy();
			callback(item, null);
		}

		// Query on an index by its hash key (hashKey = hashValue), counting: scanned = the items the key selects,
		// count = those of them whose filterKey attribute equals filterValue.
		public void QueryCount(string tableName, string indexName, string hashKey, string hashValue, string filterKey, string filterValue, Action<int, int, Exception> callback, bool consistentRead)
		{
			int scanned = 0, count = 0;
			if (tables.TryGetValue(tableName, out Dictionary<(string, string), DBObject> table))
			{
				foreach (DBObject item in table.Values)
				{
					if (!Equals(item.GetString(hashKey), hashValue)) continue;
					scanned++;
					if (Equals(item.GetString(filterKey), filterValue)) count++;
				}
			}
			callback(scanned, count, null);
		}
	}
}
