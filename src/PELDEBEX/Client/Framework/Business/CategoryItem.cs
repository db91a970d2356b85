/*
 * A category folder as a tree node keyed by its category id, filled from a server Category.
 * UserType becomes Owner when OwnerId equals Global.LoginUserId and Shared otherwise, so the login
 * user must be set before items are built. It has no system form: IfSystem is always false and
 * SystemId is empty.
 */
using System;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Client.Framework.Business
{
	/// <summary>
	/// A category folder in the cached tree.
	/// </summary>
	public class CategoryItem : ItemTreeNode, IEntityItem, IOwnerEntity
	{
		public CategoryItem(Guid categoryId)
		{
			CategoryId = categoryId;
		}

		public CategoryItem(Category category) : this(category.Id)
		{
			ParentId = category.ParentId;
			OwnerId = category.OwnerId;
			UserType = OwnerId == Global.Global.LoginUserId ? UserType.Owner : UserType.Shared;
			CategoryName = category.Name;
			Text = category.Name;
			Path = category.Path;
		}

		protected override object Key => CategoryId;

		public Guid CategoryId { get; }

		public Guid Id => CategoryId;

		public Guid ParentId { get; set; }

		public Guid OwnerId { get; set; }

		public string CategoryName { get; set; }

		public string Name => CategoryName;

		public string Path { get; set; }

		public EntityType EntityType => EntityType.Category;

		public string EmailAddress { get; set; }

		public UserType UserType { get; set; }

		public bool IfSystem => false;

		public Guid SystemId => Guid.Empty;

		public override object Clone()
		{
			// The key goes in through the constructor and the other fields are copied by the
			// initializer; CopyNodeTo then handles the node part.
			return CopyNodeTo(new CategoryItem(CategoryId)
			{
				ParentId = ParentId,
				OwnerId = OwnerId,
				CategoryName = CategoryName,
				Path = Path,
				EmailAddress = EmailAddress,
				UserType = UserType
			});
		}

		IEntityItem IEntityItem.Clone()
		{
			return (IEntityItem)Clone();
		}
	}
}
