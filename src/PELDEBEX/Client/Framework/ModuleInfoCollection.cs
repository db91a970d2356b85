/*
 * Holds one process-wide ModuleInfo as the default module, and logs each module's initializing
 * text under its namespace through a logger created once.
 */
using Microsoft.Extensions.Logging;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.Client.Framework
{
	/// <summary>
	/// The client's modules and their start-up progress.
	/// </summary>
	public static class ModuleInfoCollection
	{
		private static readonly ILogger Logger = AppLogger.CreateLogger(typeof(ModuleInfoCollection));

		public static ModuleInfo DefaultModule { get; } = new ModuleInfo();

		public static void OnModuleInitializing(string moduleNamespace, string text)
		{
			Logger.LogInformation("{Module}: {Text}", moduleNamespace, text);
		}
	}
}
