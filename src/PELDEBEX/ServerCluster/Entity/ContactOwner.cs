using System;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Property;

namespace PELDEBEX.ServerCluster.Entity
{
	/// <summary>
	/// A contact as the server lists it for a user, with its default addresses.
	/// </summary>
	[Serializable]
	public class ContactOwner
	{
		public Contact Contact { get; set; } = new Contact();

		public UserEntityType UserEntityType { get; set; }

		public Guid SystemId { get; set; }

		public string EmailAddress { get; set; }

		public PostAddress PostAddress { get; set; }
	}
}
