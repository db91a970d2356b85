/*
 * Static events announce that a relation between two typed entities was added or removed. Each
 * internal raise helper packs either the two endpoints plus relation type, or a ready relation
 * item, into LinkEventArgs and calls every subscriber in turn on the caller's thread. Because the
 * events are static, handlers stay attached until they unsubscribe.
 */
using System;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Client.Access.Cache
{
    public class EntityRelationEvents
    {
        public static event LinkEventHandler NewLink;

        internal static void RaiseNewLink(object sender, EntityType leftType, Guid leftId, EntityType rightType, Guid rightId, PELDEBEX.ServerCluster.Object.EntityRelationType type)
        {
            // With no subscribers the event is null, so nothing is built or raised.
            if (NewLink != null)
            {
                NewLink(sender, new LinkEventArgs(leftType, leftId, rightType, rightId, type));
            }
        }

        /// <summary>
        /// Subscribers receive this same relation instance, not a new item.
        /// </summary>
        internal static void RaiseNewLink(object sender, EntityRelationItem relation)
        {
            if (NewLink != null)
            {
                NewLink(sender, new LinkEventArgs(relation));
            }
        }

        public static event LinkEventHandler RemoveLink;

        internal static void RaiseRemoveLink(object sender, EntityType leftType, Guid leftId, EntityType rightType, Guid rightId, PELDEBEX.ServerCluster.Object.EntityRelationType type)
        {
            if (RemoveLink != null)
            {
                RemoveLink(sender, new LinkEventArgs(leftType, leftId, rightType, rightId, type));
            }
        }

        internal static void RaiseRemoveLink(object sender, EntityRelationItem relation)
        {
            if (RemoveLink != null)
            {
                RemoveLink(sender, new LinkEventArgs(relation));
            }
        }
    }
    /// <summary>
    /// The parameterless constructor leaves EntityRelation null, so handlers cannot assume it is
    /// set.
    /// </summary>
    public class LinkEventArgs : EventArgs
    {
        public LinkEventArgs() { }
        public LinkEventArgs(EntityRelationItem relation)
        {
            this.EntityRelation = relation;
        }
        public LinkEventArgs(EntityType leftType, Guid leftId, EntityType rightType, Guid rightId, PELDEBEX.ServerCluster.Object.EntityRelationType type)
        {
            // Builds a new relation item from the five parts.
            this.EntityRelation = new EntityRelationItem(leftType, leftId, rightType, rightId, type);
        }
        public EntityRelationItem EntityRelation;
    }
}
