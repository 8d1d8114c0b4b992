// Stand-in for the GDF game framework (see README.md): a key/value store kept as one plain text
// file, NAME.txt, in the working directory.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GDF
{
	public class DataBase
	{
		readonly string path;
		readonly Dictionary<string, string> values = new Dictionary<string, string>();

		public DataBase(string name)
		{
			path = name + ".txt";
		}

		public bool ExistsOnHD() => File.Exists(path);

		public void Load()
		{
			values.Clear();
			foreach (string line in File.ReadAllLines(path))
			{
				int split = line.IndexOf('=');
				if (split > 0) values[line.Substring(0, split)] = line.Substring(split + 1);
			}
		}

		public void Save() => File.WriteAllLines(path, values.Select(v => v.Key + "=" + v.Value));

		public string GetString(string key) => values.TryGetValue(key, out string value) ? value : "";
		public void SetString(string key, string value) => values[key] = value;
		public bool GetBool(string key) => GetString(key) == "true";
		public void SetBool(string key, bool value) => values[key] = value ? "true" : "false";
	}
}
