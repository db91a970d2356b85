/*
 * Keeps a tree of ItemTreeNode objects in which each parent's children stay ordered by a comparer.
 * It also keeps a lookup from every node it has registered to the stored instance. Nearly every
 * operation first resolves its argument through that lookup, so callers may pass any node that
 * counts as equal, and the method then works on the stored one. AddItem, UpdateItem and MoveItem
 * each insert a node among its siblings by walking the children until the comparer finds a larger
 * one. RootItem must be set before anything can be added, because AddItem requires the parent to
 * be in the lookup already. Clone(IComparer) rebuilds the whole tree with children sorted by a
 * given comparer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Access.Cache;
using PELDEBEX.Client.Framework.Business;

namespace ItemTreeModel
{
    internal class ItemTree : IItemTree
    {
        #region Private member

        /// <summary>
        /// Maps each registered node to itself, so that TryGetValue with any node the dictionary
        /// counts as equal returns the stored instance that actually sits in the tree.
        /// </summary>
        private readonly IDictionary<ItemTreeNode, ItemTreeNode> itemLookup;
        /// <summary>
        /// Decides sibling order in every sorted insertion; Reset puts it back to Comparer.Default,
        /// and Clone can swap in a different one.
        /// </summary>
        private IComparer itemComparer;
        /// <summary>
        /// These three index fields start at -1 and are only stored here and copied by Clone;
        /// nothing else in this class reads them.
        /// </summary>
        private int indexNode;
        private int indexOpen;
        private int indexRoot;
        private ItemTreeNode rootItem;

        #endregion  

        /// <summary>
        /// Initializes a new instance of the <see cref="ItemTree"/> class.
        /// </summary>
        public ItemTree()
        {
            itemLookup = new Dictionary<ItemTreeNode, ItemTreeNode>();
            itemComparer = Comparer.Default;
            indexNode = -1;
            indexOpen = -1;
            indexRoot = -1;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the index of the node.
        /// </summary>
        public int IndexNode
        {
            get { return indexNode; }
            set { indexNode = value; }
        }
        /// <summary>
        /// Gets or sets the index of the open.
        /// </summary>
        public int IndexOpen
        {
            get { return indexOpen; }
            set { indexOpen = value; }
        }

        /// <summary>
        /// Gets or sets the index of the root.
        /// </summary>
        public int IndexRoot
        {
            get { return indexRoot; }
            set { indexRoot = value; }
        }

        /// <summary>
        /// Gets or sets the root item.
        /// </summary>
        public ItemTreeNode RootItem
        {
            get { return rootItem; }

            set
            {
                if (value == null)
                    throw new AccessCacheException(AccessCacheExceptionType.ItemIsNull);

                rootItem = value;
                // Registering the root is what lets AddItem later find it as a parent; any
                // previous root's entry stays in the lookup.
                itemLookup[rootItem] = rootItem;
            }
        }

        #endregion

        #region IItemTree Members       

        /// <summary>
        /// Get specific <see cref="ItemTreeNode"></see> item.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public ItemTreeNode GetItem(ItemTreeNode item)
        {
            // Returns the stored instance rather than the argument, or null when the node was
            // never registered.
            if (!itemLookup.TryGetValue(item, out ItemTreeNode existingItem))
            {
                return null;
            }
            return existingItem;
        }

        /// <summary>
        /// Get child <see cref="ItemTreeNode"></see> items.
        /// </summary>
        /// <param name="itemParent"></param>
        /// <returns></returns>
        public ItemTreeNode[] GetChildItems(ItemTreeNode itemParent)
        {
            if (!itemLookup.TryGetValue(itemParent, out ItemTreeNode existingItem))
            {
                throw new AccessCacheException(AccessCacheExceptionType.ItemNotFound);
            }

            // Gives only the direct children, in their current sorted order; an unregistered
            // parent throws instead of returning an empty array.
            return existingItem.Nodes.Cast<ItemTreeNode>().ToArray();
        }

        /// <summary>
        /// Get child <see cref="ItemTreeNode"></see> items recursively.
        /// </summary>
        /// <param name="itemParent"></param>
        /// <returns></returns>
        public ItemTreeNode[] GetChildItemsRecursive(ItemTreeNode itemParent)
        {
            if (!itemLookup.TryGetValue(itemParent, out ItemTreeNode existingItem))
            {
                throw new AccessCacheException(AccessCacheExceptionType.ItemNotFound);
            }

            List<ItemTreeNode> itemList = new List<ItemTreeNode>();

            // Iterative depth-first walk that excludes the starting node; each popped node appends
            // all its children before any of them is expanded. For a root with children A and B,
            // where A has A1 and B has B1, the result is A, B, B1, A1.
            Stack<ItemTreeNode> itemStack = new Stack<ItemTreeNode>();
            itemStack.Push(existingItem);

            while (itemStack.Count != 0)
            {
                ItemTreeNode item = itemStack.Pop();

                foreach (ItemTreeNode childItem in item.Nodes)
                {
                    itemList.Add(childItem);
                    itemStack.Push(childItem);
                }
            }

            return itemList.ToArray();
        }

        /// <summary>
        /// Get all items of this tree.
        /// </summary>
        /// <returns></returns>
        public ItemTreeNode[] GetAllItems()
        {
            // With no root set, this returns an empty array instead of throwing.
            if (this.rootItem == null)
                return new ItemTreeNode[] { };

            // The root comes first, followed by its descendants in the order
            // GetChildItemsRecursive produces them.
            List<ItemTreeNode> returnValue = new List<ItemTreeNode>() { rootItem };
            returnValue.AddRange(this.GetChildItemsRecursive(this.rootItem));

            return returnValue.ToArray();
        }

        /// <summary>
        /// Checks if <see cref="ItemTreeNode"></see> item includs another <see cref="ItemTreeNode"></see> item.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="childItem"></param>
        /// <returns><c>true</c> if the item includes another item, otherwise <c>false</c></returns>
        public bool IfIncludes(ItemTreeNode item, ItemTreeNode childItem)
        {
            // Equality is checked before the lookup, so a node counts as including itself even if
            // it is not in the tree.
            if (item.Equals(childItem))
            {
                return true;
            }
            if (!itemLookup.TryGetValue(item, out ItemTreeNode existingItem))
            {
                throw new AccessCacheException(AccessCacheExceptionType.ItemNotFound);
            }
            if (!itemLookup.TryGetValue(childItem, out ItemTreeNode existingChildItem))
            {
                throw new AccessCacheException(AccessCacheExceptionType.ItemNotFound);
            }

            // The match is by reference against the stored child instance, after both arguments
            // have been resolved through the lookup.
            return this.GetChildItemsRecursive(existingItem).Any(srcChildItem => (ReferenceEquals(srcChildItem, existingChildItem)));
        }

        /// <summary>
        /// Add new <see cref="ItemTreeNode"></see> item.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="parentItem"></param>
        public ItemTreeNode AddItem(ItemTreeNode item, ItemTreeNode parentItem)
        {
            if (!itemLookup.TryGetValue(parentItem, out ItemTreeNode existingItem))
            {
                throw new AccessCacheException(AccessCacheExceptionType.ParentItemNotFound);
            }

            // An empty child list takes the item directly, because the loop below would not run
            // and nothing would be inserted.
            if (existingItem.Nodes.Count == 0)
            {
                existingItem.Nodes.Add(item);
            }
            else
            {
                // alle Childs die existieren prüfen und Reihenfolge korigieren, wenn item kleiner ist als derzeigies child-item
                foreach (ItemTreeNode childItem in existingItem.Nodes)
                {
                    // The item goes in front of the first child that the comparer ranks above it;
                    // items that compare equal end up after the existing ones. With children 2 and
                    // 5, adding 3 inserts at index 1, giving 2, 3, 5.
                    if (this.itemComparer.Compare(item, childItem) < 0)
                    {
                        existingItem.Nodes.Insert(childItem.Index, item);
                        break;
                    }
                    else if (childItem.Index == existingItem.Nodes.Count - 1)
                    {
                        // When no child ranks higher, the last child triggers an append. Adding 7
                        // to children 2 and 5 reaches index 1, which is Count - 1, and inserts at
                        // index 2.
                        existingItem.Nodes.Insert(childItem.Index + 1, item);
                        break;
                    }
                }
            }

            // The item is registered only after it has been placed, so a missing parent leaves the
            // lookup unchanged.
            itemLookup[item] = item;

            return item;
        }

        /// <summary>
        /// Add new range of tree items.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="parentItem"></param>
        public void AddRange(ItemTreeNode[] items, ItemTreeNode parentItem)
        {
            // Each item goes through AddItem on its own, so each one finds its sorted place among
            // the children present at that moment.
            for (int index = 0; index < items.Length; index++)
            {
                this.AddItem(items[index], parentItem);
            }
        }

        /// <summary>
        /// Update existing tree item.
        /// </summary>
        /// <param name="item"></param>
        public ItemTreeNode UpdateItem(ItemTreeNode item)
        {
            // The clone is what gets placed into the tree in place of the stored node; it has to
            // compare equal to the stored node for the lookup below to find it.
            item = (ItemTreeNode)item.Clone();
            if (!itemLookup.TryGetValue(item, out ItemTreeNode existingItem))
            {
                throw new AccessCacheException(AccessCacheExceptionType.ItemNotFound);
            }

            Crownwood.DotNetMagic.Controls.TreeControl treeControl = existingItem.TreeControl;
            // The former parent, or its absence for the root, decides whether the clone goes back
            // under that parent or into the tree control as the new root.
            ItemTreeNode formerParentItem = (ItemTreeNode)existingItem.Parent;
            // von aktuellem Parent löschen
            if (formerParentItem != null)
            {
                formerParentItem.Nodes.Remove(existingItem);
                this.itemLookup.Remove(existingItem);
            }
            else
            {
                if (treeControl != null)
                {
                    treeControl.Nodes.Remove(existingItem);
                }
                this.itemLookup.Remove(existingItem);
            }

            // The children are copied into an array so that the reattach loop below works from a
            // fixed list rather than a live node collection.
            ItemTreeNode[] childItems = new ItemTreeNode[existingItem.Nodes.Count];
            for (int index = 0; index < existingItem.Nodes.Count; index++)
            {
                childItems[index] = ((ItemTreeNode)existingItem.Nodes[index]);
            }

            if (formerParentItem != null)
            {
                // zum bisherigen Parent hinzufügen
                if (formerParentItem.Nodes.Count == 0)
                {
                    formerParentItem.Nodes.Add(item);
                }
                else
                {
                    // This uses the same sorted insertion as AddItem, so a changed value can move
                    // the clone to a different position among its siblings.
                    foreach (ItemTreeNode childItem in formerParentItem.Nodes)
                    {
                        if (this.itemComparer.Compare(item, childItem) < 0)
                        {
                            formerParentItem.Nodes.Insert(childItem.Index, item);
                            break;
                        }
                        else if (childItem.Index == formerParentItem.Nodes.Count - 1)
                        {
                            formerParentItem.Nodes.Insert(childItem.Index + 1, item);
                            break;
                        }
                    }
                }

                itemLookup[item] = item;
            }
            else
            {
                if (treeControl != null)
                {
                    treeControl.Nodes.Add(item);
                }
                // Going through the RootItem setter registers the clone in the lookup in place of
                // the removed entry.
                RootItem = item;
            }

            // The clone's own child list is cleared before the former children are attached, so it
            // ends up with exactly the stored node's children.
            item.Nodes.Clear();
            foreach (ItemTreeNode childNode in childItems)
            {
                item.Nodes.Add(childNode);
            }

            // The expanded state is copied from the replaced node.
            item.Expanded = existingItem.Expanded;

            return item;
        }

        /// <summary>
        /// Move item with childs to another parent.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="parentItem"></param>
        public ItemTreeNode MoveItem(ItemTreeNode item, ItemTreeNode parentItem)
        {
            ItemTreeNode existingItem;
            ItemTreeNode formerParentItem = null;
            ItemTreeNode existingParentItem = null;

            // The item must be registered and have a parent, and the target must be registered; a
            // failure in any of these throws ItemNotFound. The root therefore cannot be moved.
            bool isFound = this.itemLookup.TryGetValue(item, out existingItem);
            if (isFound)
            {
                formerParentItem = (ItemTreeNode)existingItem.Parent;
                isFound = this.itemLookup.TryGetValue(parentItem, out existingParentItem);
            }

            if (isFound == false || formerParentItem == null)
                throw new AccessCacheException(AccessCacheExceptionType.ItemNotFound);
            // A node cannot be moved onto itself or under one of its own descendants.
            if (IfIncludes(existingItem, existingParentItem))
                throw new AccessCacheException(AccessCacheExceptionType.TargetIsChildOfSource);

            //from current parent remove
            formerParentItem.Nodes.Remove(existingItem);
            
            // to the new parent
            if (existingParentItem.Nodes.Count == 0)
            {
                existingParentItem.Nodes.Add(existingItem);
            }
            else
            {
                // The moved node keeps its own descendants and its lookup entries, and it is
                // placed among the new siblings by the same comparer walk used in AddItem.
                foreach (ItemTreeNode treeNode in existingParentItem.Nodes)
                {
                    if (this.itemComparer.Compare(existingItem, treeNode) < 0)
                    {
                        existingParentItem.Nodes.Insert(treeNode.Index, existingItem);
                        break;
                    }
                    else if (treeNode.Index == existingParentItem.Nodes.Count - 1)
                    {
                        existingParentItem.Nodes.Insert(treeNode.Index + 1, existingItem);                      
                        break;
                    }
                }
            }
            return existingItem;
        }

        /// <summary>       
        /// Remove item from tree and all its child items in addition.
        /// </summary>
        /// <param name="item"></param>
        public bool RemoveItem(ItemTreeNode item)
        {
            if (!itemLookup.TryGetValue(item, out ItemTreeNode existingItem))
            {
                return false;
            }
            // A node without a parent, such as the root, is not removed and returns false.
            if (existingItem.Parent == null)
            {
                return false;
            }
            existingItem.Parent.Nodes.Remove(existingItem);
            // Descendants leave the tree with the item, so their lookup entries go too.
            foreach (ItemTreeNode childItem in GetChildItemsRecursive(existingItem))
                itemLookup.Remove(childItem);
            itemLookup.Remove(existingItem);

            return true;
        }

        /// <summary>
        /// Remove range of tree items from tree.
        /// </summary>
        /// <param name="items"></param>
        public void RemoveRange(ItemTreeNode[] items)
        {
            for (int index = 0; index < items.Length; index++)
            {
                // Each result of RemoveItem is ignored, so items that are missing or that are
                // roots are simply skipped.
                this.RemoveItem(items[index]);
            }
        }

        /// <summary>
        /// Checks or unchecks tree item.
        /// </summary>
        /// <param name="item"></param>
        /// <param name="check"></param>
        public ItemTreeNode CheckItem(ItemTreeNode item, bool check)
        {
            // Only the stored instance is changed; an unknown node yields null rather than an
            // exception.
            if (!itemLookup.TryGetValue(item, out ItemTreeNode existingItem))
            {
                return null;
            }

            existingItem.Checked = check;

            return existingItem;
        }

        /// <summary>
        /// Checks or unchecks range of tree items.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="check"></param>
        public ItemTreeNode[] CheckItemRange(ItemTreeNode[] items, bool check)
        {
            List<ItemTreeNode> returnValue = new List<ItemTreeNode>();

            ItemTreeNode[] treeItems = this.GetAllItems();
            // ToDictionary throws on duplicate items, and it makes membership tests by node
            // equality fast.
            Dictionary<ItemTreeNode, ItemTreeNode> itemsToCheck = items.ToDictionary(item => item);

            // Every node in the tree is set: the listed nodes get check and all other nodes get
            // its opposite. Only the listed nodes that are found in the tree are returned.
            foreach (ItemTreeNode treeItem in treeItems)
            {
                if (itemsToCheck.ContainsKey(treeItem))
                {
                    treeItem.Checked = check;
                    returnValue.Add(treeItem);
                }
                else
                {
                    treeItem.Checked = !check;
                }
            }

            return returnValue.ToArray();
        }

        /// <summary>
        /// Clone the <see cref="IItemTree"></see> with childs.
        /// </summary>
        /// <returns></returns>
        public IItemTree Clone(IComparer comparer)
        {
            // The clone copies the index fields and uses the given comparer, which decides the
            // order of its children.
            ItemTree clone = new ItemTree
            {
                itemComparer = comparer,
                IndexOpen = this.IndexOpen,
                IndexNode = this.IndexNode,
                IndexRoot = this.IndexRoot
            };

            ItemTreeNode cloneItem = (ItemTreeNode)this.rootItem.Clone();
            clone.rootItem = cloneItem;
            clone.itemLookup[cloneItem] = cloneItem;

            // The two stacks are pushed and popped together, so each popped source node is paired
            // with its own clone, which becomes the parent of the cloned children.
            Stack<ItemTreeNode> sourceStack = new Stack<ItemTreeNode>();
            Stack<ItemTreeNode> cloneStack = new Stack<ItemTreeNode>();

            sourceStack.Push(this.rootItem);
            cloneStack.Push(cloneItem);

            ArrayList childItems = new ArrayList();
            while (sourceStack.Count != 0)
            {
                ItemTreeNode item = sourceStack.Pop();
                ItemTreeNode cloneParentItem = cloneStack.Pop();

                childItems.Clear();
                childItems.AddRange(item.Nodes);
                // The source children are sorted by the clone's comparer before copying, so the
                // clone's sibling order can differ from the source's.
                childItems.Sort(clone.itemComparer);

                foreach (ItemTreeNode childItem in childItems)
                {
                    sourceStack.Push(childItem);

                    ItemTreeNode cloneChildItem = (ItemTreeNode)childItem.Clone();
                    cloneParentItem.Nodes.Add(cloneChildItem);
                    clone.itemLookup[cloneChildItem] = cloneChildItem;

                    cloneStack.Push(cloneChildItem);
                }
            }
            return clone;
        }

        /// <summary>
        /// Clone the <see cref="ItemTreeNode"></see> object.
        /// </summary>
        /// <returns></returns>
        public IItemTree Clone()
        {
            // Keeps this tree's comparer, so the clone has the same sibling order.
            return this.Clone(this.itemComparer);
        }

        /// <summary>
        /// Reset the tree cache.
        /// </summary>
        public void Reset()
        {
            // Clears the lookup, the root and the comparer, while the three index fields keep
            // their values.
            itemLookup.Clear();
            rootItem = null;
            itemComparer = Comparer.Default;
        }

        /// <summary>
        /// Trsaverse through all items of the tree.
        /// </summary>
        /// <param name="action"></param>
        public void Traverse(Action<ItemTreeNode> action)
        {
            Stack<ItemTreeNode> parentItems = new Stack<ItemTreeNode>();
            parentItems.Push(RootItem);
            // The root is visited first; after that, the visiting order matches
            // GetChildItemsRecursive, with each node's children handled before any of them is
            // expanded.
            action.Invoke(RootItem);

            while (parentItems.Count != 0)
            {
                ItemTreeNode item = parentItems.Pop();

                foreach (ItemTreeNode childItem in item.Nodes)
                {
                    action.Invoke(childItem);
                    parentItems.Push(childItem);
                }
            }
        }
        #endregion
    }
}
