// Stand-in for DDBHelper (the game's in-house AWS DynamoDB wrapper): DBObject, one item of a table: its hash and range key values and named string/number attributes. Not the real library; see README.
using System.Collections.Generic;

namespace DDBHelper
{
	public class DBObject
	{
		public readonly string hashKey;
		public readonly string rangeKey;
		internal readonly Dictionary<string, object> attributes = new Dictionary<string, object>();

		public DBObject(string hashKey, string rangeKey, bool isNew)
		{
			this.hashKey = hashKey;
			this.rangeKey = rangeKey;
		}

		public void SetString(string name, string value) { attributes[name] = value; }
		public void SetNumber(string name, double value) { attributes[name] = value; }

		public string GetString(string name) { return attributes.TryGetValue(name, out object value) ? value as string : null; }
		public double GetNumber(string name) { return attributes.TryGetValue(name, out object value) && value is double number ? number : 0; }

		internal DBObject Copy()
		{
			DBObject copy = new DBObject(hashKey, rangeKey, false);
			foreach (KeyValuePair<string, object> attribute in attributes) copy.attributes[attribute.Key] = attribute.Value;
			return copy;
		}
	}
}
