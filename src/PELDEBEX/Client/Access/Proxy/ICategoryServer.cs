using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Client.Access.Proxy
{
	/// <summary>
	/// The server's category folders.
	/// </summary>
	public interface ICategoryServer
	{
		CategoryLong Read(Guid categoryId);

		Category CategoryFromCategoryId(Guid categoryId);

		Category CategoryRoot();

		/// <summary>
		/// The folders the user owns or that are shared to the user, with their paths.
		/// </summary>
		IList<Category> LoadAllCategoriesByUserId(Guid userId);

		Guid Insert(CategoryLong category);

		void Update(CategoryLong category);

		void Move(Guid categoryId, Guid targetId);

		void Delete(Guid categoryId, Entity user);
	}
}
