/*
 * Resource keys for LanguageService.GetString; a key with no text in the resources comes back
 * unchanged.
 */
namespace PELDEBEX.Client.Language;

/// <summary>
/// Keys of the client's texts.
/// </summary>
public static class LanguageConstStrings
{
	public const string LOAD_PROJECT_EXCEPTION = "peldebex.project.loadProjectException";
	public const string SUBSCRIPT_PROJECT_EXCEPTION = "peldebex.project.subscribeProjectException";
	public const string MESSAGE_TOOL_PROMPT = "peldebex.message.toolPrompt";
}
