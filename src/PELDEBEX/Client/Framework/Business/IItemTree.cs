/*
 * Declares the operations on an ItemTreeNode tree: reading one node, its children or its whole
 * subtree, adding, moving, updating, removing and checking nodes one at a time or as an array, and
 * walking every node with Traverse. ItemTreeNode equality goes by kind and key, so the node passed
 * in need not be the stored instance. Clone optionally takes the comparer for the copy, and Reset
 * and the Index properties are state the implementer keeps.
 */
using System;
using System.Collections;

namespace PELDEBEX.Client.Framework.Business
{
	/// <summary>
	/// A cached tree of nodes, each kept among its siblings in comparer order.
	/// </summary>
	public interface IItemTree
	{
		int IndexNode { get; set; }

		int IndexOpen { get; set; }

		int IndexRoot { get; set; }

		ItemTreeNode RootItem { get; set; }

		ItemTreeNode GetItem(ItemTreeNode item);

		ItemTreeNode[] GetChildItems(ItemTreeNode itemParent);

		ItemTreeNode[] GetChildItemsRecursive(ItemTreeNode itemParent);

		ItemTreeNode[] GetAllItems();

		bool IfIncludes(ItemTreeNode item, ItemTreeNode childItem);

		ItemTreeNode AddItem(ItemTreeNode item, ItemTreeNode parentItem);

		void AddRange(ItemTreeNode[] items, ItemTreeNode parentItem);

		ItemTreeNode UpdateItem(ItemTreeNode item);

		ItemTreeNode MoveItem(ItemTreeNode item, ItemTreeNode parentItem);

		bool RemoveItem(ItemTreeNode item);

		void RemoveRange(ItemTreeNode[] items);

		ItemTreeNode CheckItem(ItemTreeNode item, bool check);

		ItemTreeNode[] CheckItemRange(ItemTreeNode[] items, bool check);

		IItemTree Clone(IComparer comparer);

		IItemTree Clone();

		void Reset();

		void Traverse(Action<ItemTreeNode> action);
	}
}
