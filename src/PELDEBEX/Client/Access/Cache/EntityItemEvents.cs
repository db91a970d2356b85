/*
 * Exposes four static events that announce when an entity item has been updated, moved, added or
 * removed, together with internal methods that raise them. Each raise method invokes its event
 * only when at least one handler is attached. Because the events are static, handlers stay
 * attached across all instances until they unsubscribe.
 */
using PELDEBEX.Client.Framework.Business;
namespace PELDEBEX.Client.Access.Cache
{

    public class EntityItemEvents
    {
        public static event UpdateEntityItemEventHandler UpdateEntityItem;

        public static event MoveEntityItemEventHandler MoveEntityItem;

        public static event AddEntityItemEventHandler AddEntityItem;

        public static event RemoveEntityItemEventHandler RemoveEntityItem;

        /// <summary>
        /// Without the null check, raising an event that has no subscribers would throw a
        /// NullReferenceException.
        /// </summary>
        internal static void RaiseUpdateEntityItem(object sender, IEntityItem entityItem)
        {
            if (UpdateEntityItem != null)
            {
                UpdateEntityItem(sender, entityItem);
            }
        }

        /// <summary>
        /// Move, add and remove pass the parent item alongside the affected item; update passes
        /// only the item.
        /// </summary>
        internal static void RaiseMoveEntityItem(object sender, IEntityItem entityItem, IEntityItem parentItem)
        {
            if (MoveEntityItem != null)
            {
                MoveEntityItem(sender, entityItem, parentItem);
            }
        }

        internal static void RaiseAddEntityItem(object sender, IEntityItem entityItem, IEntityItem parentItem)
        {
            if (AddEntityItem != null)
            {
                AddEntityItem(sender, entityItem, parentItem);
            }
        }

        internal static void RaiseRemoveEntityItem(object sender, IEntityItem entityItem, IEntityItem parentItem)
        {
            if (RemoveEntityItem != null)
            {
                RemoveEntityItem(sender, entityItem, parentItem);
            }
        }
    }
}
