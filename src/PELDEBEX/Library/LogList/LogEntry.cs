using System;

namespace PELDEBEX.Library.LogList
{
	/// <summary>
	/// One record of a LogList: an item inserted under a key, or the key deleted.
	/// </summary>
	[Serializable]
	public class LogEntry<T>
	{
		public LogEntry(string key, LogType type, T item)
		{
			Key = key;
			Type = type;
			Item = item;
		}

		public string Key { get; }

		public LogType Type { get; }

		public T Item { get; }
	}
}
