using System;
using Microsoft.Extensions.Logging;

namespace PELDEBEX.Utils.Common
{
	/// <summary>
	/// Hands out the client's loggers, one category per type, writing to the console.
	/// </summary>
	public static class AppLogger
	{
		private static readonly ILoggerFactory Factory = LoggerFactory.Create(builder => builder.AddConsole());

		public static ILogger CreateLogger(Type type)
		{
			return Factory.CreateLogger(type);
		}
	}
}
