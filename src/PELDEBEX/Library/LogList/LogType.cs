namespace PELDEBEX.Library.LogList;

/// <summary>
/// What a log record does to its key.
/// </summary>
public enum LogType
{
	Insert,
	Delete
}
