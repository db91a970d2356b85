namespace PELDEBEX.Client.Access.Proxy;

/// <summary>
/// The connection to the PELDEBEX server. The library's caller sets it before it first touches
/// the cache; each service reads it once.
/// </summary>
public static class ServerProvider
{
	public static IClientImpl Server { get; set; }
}
