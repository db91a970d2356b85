/*
 * A document category as a tree node keyed by its category id, copying parent id, name and icon
 * index from a DocumentCategory. The name also becomes the node's Text. Clone builds a new item
 * with the same fields and passes it through CopyNodeTo.
 */
using System;
using PELDEBEX.ServerCluster.Document;

namespace PELDEBEX.Client.Framework.Business
{
	/// <summary>
	/// A document category in a tree.
	/// </summary>
	public class DocumentCategoryItem : ItemTreeNode
	{
		public DocumentCategoryItem(Guid categoryId)
		{
			CategoryId = categoryId;
		}

		public DocumentCategoryItem(DocumentCategory category) : this(category.Id)
		{
			ParentId = category.ParentId;
			CategoryName = category.CategoryName;
			Text = category.CategoryName;
			IconIndex = category.IconIndex;
		}

		protected override object Key => CategoryId;

		public Guid CategoryId { get; }

		public Guid ParentId { get; set; }

		public string CategoryName { get; set; }

		public int IconIndex { get; set; }

		public override object Clone()
		{
			return CopyNodeTo(new DocumentCategoryItem(CategoryId) { ParentId = ParentId, CategoryName = CategoryName, IconIndex = IconIndex });
		}
	}
}
