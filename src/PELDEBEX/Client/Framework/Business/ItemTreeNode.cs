using System;
using Crownwood.DotNetMagic.Controls;

namespace PELDEBEX.Client.Framework.Business
{
	/// <summary>
	/// A node of a cached tree. Two nodes are equal when they are of one kind and have one key, so a
	/// probe built from an id finds the stored node; siblings are ordered by their text.
	/// </summary>
	public abstract class ItemTreeNode : Node, IComparable, ICloneable
	{
		protected abstract object Key { get; }

		/// <summary>
		/// A copy of the node's own data, without its children.
		/// </summary>
		public abstract object Clone();

		protected ItemTreeNode CopyNodeTo(ItemTreeNode clone)
		{
			clone.Text = Text;
			clone.ImageIndex = ImageIndex;
			clone.SelectedImageIndex = SelectedImageIndex;
			clone.Checked = Checked;
			clone.Expanded = Expanded;
			return clone;
		}

		public int CompareTo(object obj)
		{
			return string.Compare(Text, (obj as Node)?.Text, StringComparison.CurrentCulture);
		}

		public override bool Equals(object obj)
		{
			return obj is ItemTreeNode other && other.GetType() == GetType() && Equals(other.Key, Key);
		}

		public override int GetHashCode()
		{
			return Key.GetHashCode();
		}

		public override string ToString()
		{
			return Text;
		}
	}
}
