namespace PELDEBEX.Client.Framework.Default.EventArgs;

/// <summary>
/// Names of pushed client events.
/// </summary>
public static class ClientEventArgs
{
	public const string SynchronizeContact = "PELDEBEX.Client.SynchronizeContact";
}
