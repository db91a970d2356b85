/*
 * Subscribes to the static item and relation events when constructed and unsubscribes on dispose,
 * so a test can wrap the code under test in a using block and then check what was raised. Each
 * item event appends its kind plus the item's Id to Log and the item to Items, while link events
 * add only to Log. Because the events are static, anything raised anywhere while an instance lives
 * is recorded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Framework.Business;
using Xunit;

namespace PELDEBEX.Client.Access.Cache.Tests
{
    /// <summary>
    /// Records the change events while it lives, in order: "Add id", "Update id", "Move id",
    /// "Remove id", "NewLink relation", "RemoveLink relation"; <see cref="Items"/> keeps the items
    /// the item events carried.
    /// </summary>
    internal sealed class EventLog : IDisposable
    {
        /// <summary>
        /// Items grows only on item events, so its indexes line up with Log's only when no link
        /// event occurred.
        /// </summary>
        public readonly List<string> Log = new List<string>();
        public readonly List<IEntityItem> Items = new List<IEntityItem>();

        public EventLog()
        {
            EntityItemEvents.AddEntityItem += OnAdd;
            EntityItemEvents.UpdateEntityItem += OnUpdate;
            EntityItemEvents.MoveEntityItem += OnMove;
            EntityItemEvents.RemoveEntityItem += OnRemove;
            EntityRelationEvents.NewLink += OnNewLink;
            EntityRelationEvents.RemoveLink += OnRemoveLink;
        }

        /// <summary>
        /// Must mirror the constructor; a handler left subscribed keeps this instance alive and
        /// recording into later tests.
        /// </summary>
        public void Dispose()
        {
            EntityItemEvents.AddEntityItem -= OnAdd;
            EntityItemEvents.UpdateEntityItem -= OnUpdate;
            EntityItemEvents.MoveEntityItem -= OnMove;
            EntityItemEvents.RemoveEntityItem -= OnRemove;
            EntityRelationEvents.NewLink -= OnNewLink;
            EntityRelationEvents.RemoveLink -= OnRemoveLink;
        }

        /// <summary>Checks that the log holds these events, in any order.</summary>
        public void Unordered(params string[] expected) => Assert.Equal(expected.OrderBy(l => l), Log.OrderBy(l => l));

        /// <summary>
        /// Kind already ends with a space, so an update of an item whose Id is 42 logs "Update 42".
        /// </summary>
        private void Item(string kind, IEntityItem item)
        {
            Items.Add(item);
            Log.Add(kind + item.Id);
        }

        private void OnAdd(object sender, IEntityItem item, IEntityItem parent) => Item("Add ", item);
        private void OnUpdate(object sender, IEntityItem item) => Item("Update ", item);
        private void OnMove(object sender, IEntityItem item, IEntityItem parent) => Item("Move ", item);
        private void OnRemove(object sender, IEntityItem item, IEntityItem parent) => Item("Remove ", item);
        /// <summary>
        /// The relation is written through its string form.
        /// </summary>
        private void OnNewLink(object sender, LinkEventArgs e) => Log.Add("NewLink " + e.EntityRelation);
        private void OnRemoveLink(object sender, LinkEventArgs e) => Log.Add("RemoveLink " + e.EntityRelation);
    }
}
