using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;

namespace PELDEBEX.Library.LogList
{
	/// <summary>
	/// An append-only log file of records; replaying it gives the items that survive.
	/// </summary>
	public class LogList<T>
	{
		private readonly string path;

		public LogList(string path)
		{
			this.path = path;
		}

		public void Insert(LogEntry<T> entry)
		{
			using (var stream = new FileStream(path, FileMode.Append, FileAccess.Write))
			{
				new BinaryFormatter().Serialize(stream, entry);
			}
		}

		/// <summary>
		/// Replays the log: a later record for a key replaces or deletes an earlier one. The items
		/// left come most recent first, or in the order they were logged.
		/// </summary>
		public IList<T> LoadList(bool mostRecentFirst)
		{
			var items = new List<KeyValuePair<string, T>>();
			if (File.Exists(path))
			{
				using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
				{
					var formatter = new BinaryFormatter();
					while (stream.Position < stream.Length)
					{
						var entry = (LogEntry<T>)formatter.Deserialize(stream);
						items.RemoveAll(pair => pair.Key == entry.Key);
						if (entry.Type == LogType.Insert)
						{
							items.Add(new KeyValuePair<string, T>(entry.Key, entry.Item));
						}
					}
				}
			}
			var result = items.Select(pair => pair.Value).ToList();
			if (mostRecentFirst)
			{
				result.Reverse();
			}
			return result;
		}
	}
}
