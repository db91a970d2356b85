namespace PELDEBEX.Client.Framework;

/// <summary>
/// Base of the client's data services.
/// </summary>
public abstract class BaseClass
{
}
