using System.Collections.Generic;

namespace PELDEBEX.Client.Framework
{
	/// <summary>
	/// A client module: the events it handles, by name.
	/// </summary>
	public class ModuleInfo
	{
		private readonly IDictionary<string, EventModuleHandler> supportedEvents = new Dictionary<string, EventModuleHandler>();

		public void AddSupportedEvent(string eventName, EventModuleHandler handler, bool flag)
		{
			supportedEvents.TryGetValue(eventName, out var existing);
			supportedEvents[eventName] = existing + handler;
		}

		/// <summary>
		/// Raises the event registered under that name, as the push channel does for a message;
		/// null when nothing handles it.
		/// </summary>
		public System.EventArgs RaiseSupportedEvent(string eventName, object sender, System.EventArgs e)
		{
			return supportedEvents.TryGetValue(eventName, out var handler) ? handler(eventName, sender, e) : null;
		}
	}
}
