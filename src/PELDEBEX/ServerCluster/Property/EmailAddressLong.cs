using System;

namespace PELDEBEX.ServerCluster.Property
{
	/// <summary>
	/// An e-mail address together with the entity it belongs to.
	/// </summary>
	[Serializable]
	public class EmailAddressLong : EmailAddress
	{
		public Object.Entity Owner { get; set; }
	}
}
