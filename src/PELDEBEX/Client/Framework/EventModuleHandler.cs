namespace PELDEBEX.Client.Framework;

/// <summary>
/// Handles a message that the server pushed, by the name it was registered under.
/// </summary>
public delegate System.EventArgs EventModuleHandler(string eventName, object sender, System.EventArgs e);
