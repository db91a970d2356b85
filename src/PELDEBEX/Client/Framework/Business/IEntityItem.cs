using System;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Client.Framework.Business
{
	/// <summary>
	/// An entity as the client caches it.
	/// </summary>
	public interface IEntityItem
	{
		Guid Id { get; }

		string Name { get; }

		EntityType EntityType { get; }

		string EmailAddress { get; set; }

		UserType UserType { get; set; }

		/// <summary>
		/// True for a system entity, which stands for the record SystemId names.
		/// </summary>
		bool IfSystem { get; }

		Guid SystemId { get; }

		/// <summary>
		/// An independent copy.
		/// </summary>
		IEntityItem Clone();
	}
}
