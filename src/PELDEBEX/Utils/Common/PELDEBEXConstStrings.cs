namespace PELDEBEX.Utils.Common;

/// <summary>
/// Keys of the settings the server keeps for a user.
/// </summary>
public static class PELDEBEXConstStrings
{
	public const string _QUERY_MODE_IN_COMMON = "PELDEBEX.Common";
	public const string USER_SEND_PROJECT_NOFITY = "SendProjectNotify";
}
