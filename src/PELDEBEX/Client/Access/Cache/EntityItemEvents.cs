using PELDEBEX.Client.Framework.Business;
namespace PELDEBEX.Client.Access.Cache
{

    /// <summary>
    /// Process-wide static events. Handlers stay registered, and their subscribers stay reachable,
    /// until they unsubscribe.
    /// </summary>
    public class EntityItemEvents
    {
        public static event UpdateEntityItemEventHandler UpdateEntityItem;

        public static event MoveEntityItemEventHandler MoveEntityItem;

        public static event AddEntityItemEventHandler AddEntityItem;

        public static event RemoveEntityItemEventHandler RemoveEntityItem;

        internal static void RaiseUpdateEntityItem(object e, IEntityItem o)
        {
            // Checking for null avoids a NullReferenceException when nothing is subscribed. The
            // event is read twice, so this is not atomic if a handler unsubscribes between the
            // check and the call.
            if (UpdateEntityItem != null)
            {
                UpdateEntityItem(e, o);
            }
        }

        internal static void RaiseMoveEntityItem(object e, IEntityItem o, IEntityItem t)
        {
            if (MoveEntityItem != null)
            {
                MoveEntityItem(e, o, t);
            }
        }

        internal static void RaiseAddEntityItem(object e, IEntityItem o, IEntityItem t)
        {
            if (AddEntityItem != null)
            {
                AddEntityItem(e, o, t);
            }
        }

        internal static void RaiseRemoveEntityItem(object e, IEntityItem o, IEntityItem t)
        {
            if (RemoveEntityItem != null)
            {
                RemoveEntityItem(e, o, t);
            }
        }
    }
}
