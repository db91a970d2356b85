namespace PELDEBEX.Client.Framework;

/// <summary>
/// Names of pushed events.
/// </summary>
public static class EventConstString
{
	public const string EVENT_SYNCHRONIZEPROJECT = "PELDEBEX.Client.SynchronizeProject";
}
