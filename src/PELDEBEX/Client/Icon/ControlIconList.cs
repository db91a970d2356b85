namespace PELDEBEX.Client.Icon;

/// <summary>
/// Indexes of the icons in the client's tree image list.
/// </summary>
public static class ControlIconList
{
	public const int Category = 0;
	public const int CategoryNode = 1;
	public const int CategoryNodeOpen = 2;
	public const int Group = 3;
	public const int User = 4;
	public const int UserSystemNode = 5;
}
