/*
 * The client's service for the login user's category folders. Look-ups by id return CategoryItems
 * and Read returns the full CategoryLong. Every write takes a sender object with its data, and
 * Clone hands out an IItemTree built with a caller-given IComparer.
 */
using System;
using System.Collections;
using PELDEBEX.ServerCluster.Entity;

namespace PELDEBEX.Client.Framework.Business
{
	/// <summary>
	/// The login user's category folders.
	/// </summary>
	public interface ICategoryDB
	{
		CategoryLong Read(Guid categoryId);

		CategoryItem[] ReadAll();

		CategoryItem CategoryFromCategoryId(Guid categoryId);

		CategoryItem GetCategoryRoot();

		Guid GetRootCategoryId();

		Guid GetParentId(Guid categoryId);

		string GetCategoryName(Guid categoryId);

		IItemTree Clone(IComparer comparer);

		Guid Insert(object sender, CategoryLong category);

		void Move(object sender, Guid categoryId, Guid targetId);

		void Update(object sender, CategoryLong category);

		void Delete(object sender, Guid categoryId);

		Guid GetCategoryId(string categoryName, Guid parentId);

		void ShareToAllUsers(Guid categoryId);

		void Load();
	}
}
