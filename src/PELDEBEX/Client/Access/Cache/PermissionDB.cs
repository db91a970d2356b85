/*
 * Answers permission checks for the current user by picking the role's owned or shared rights,
 * depending on whether the owner id matches the logged-in user id.
 */
using System;
using System.Linq;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Client.Access.Cache
{
    public class PermissionDB : IPermissionDB
    {
        private PermissionDB()
        {
            
        }

        public static PermissionDB InstanceOf()
        {
            // Creates the single instance on the first call and returns it afterwards.
            return _instance ?? (_instance = new PermissionDB());
        }

        /// <summary>
        /// Owned means OwnerId equals LoginUserId; any other id, Guid.Empty included, is checked
        /// against SharedEntity.
        /// </summary>
        public bool IsAuthorized(IOwnerEntity entity, ServerCluster.Entity.AccessRight accessRight)
        {           
            var wUserRole = Shared.UserDB.CurrentUser().Role;

            if (entity.OwnerId == Global.Global.LoginUserId)
            {
                // Flag test: true if accessRight shares any bit with the role's rights, so a
                // combined accessRight passes when just one of its flags is granted.
                return (wUserRole.OwnedEntity & accessRight) != 0;
            }
            else
            {
                return (wUserRole.SharedEntity & accessRight) != 0;
            }
        }

        public bool IsAuthorized(System.Collections.Generic.IEnumerable<IOwnerEntity> entities, ServerCluster.Entity.AccessRight accessRight)
        {
            // All returns true for an empty sequence and stops at the first entity that is denied.
            return entities.All(e => IsAuthorized(e, accessRight));
        }

        public bool IsAuthorized(IOwnerItem item, ServerCluster.Entity.AccessRight accessRight)
        {
            var wUserRole = Shared.UserDB.CurrentUser().Role;

            // Unlike entities, an item whose owner is Guid.Empty counts as owned and is checked
            // against OwnedItem.
            if (item.OwnerId == Global.Global.LoginUserId ||
                item.OwnerId == Guid.Empty)
            {
                return (wUserRole.OwnedItem & accessRight) != 0;
            }
            else
            {
                return (wUserRole.SharedItem & accessRight) != 0;
            }
        }

        public bool IsAuthorized(System.Collections.Generic.IEnumerable<IOwnerItem> items, ServerCluster.Entity.AccessRight accessRight)
        {
            return items.All(e => IsAuthorized(e, accessRight));
        }

        public bool AllowRunAs()
        {
            return Shared.UserDB.CurrentUser().Role.RunAs;            
        }

        public bool AllowSystemConfig()
        {
            return Shared.UserDB.CurrentUser().Role.SystemConfig;
        }

        #region SingleInstance
        private static PermissionDB _instance;
        #endregion
    }
}
