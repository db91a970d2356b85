/*
 * Singleton that keeps a directory of users and roles in a shared entity repository and caches the
 * current user's mail accounts. Load reads every user from the server, fills the repository's user
 * table and builds a role tree of a synthetic root, one node per role and the users under their
 * role. Most queries then read that repository under its reader lock and hand out clones. Accounts
 * are fetched lazily from the server's account store, and RefreshEmailAddresses rebuilds the
 * derived address list each time they change. SetUserCache must run before Load or any repository
 * query, because nothing else assigns the repository.
 */
namespace UserDirectory
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Crownwood.DotNetMagic.Controls;
    using PELDEBEX.ServerCluster.Entity;
    using PELDEBEX.ServerCluster.Module;
    using PELDEBEX.ServerCluster.Object;
    using PELDEBEX.Client.Access.Proxy;
    using PELDEBEX.Client.Framework.Business;
    using PELDEBEX.Client.Icon;
    using PELDEBEX.Client.Global;
    using PELDEBEX.Utils.Common;
    using Microsoft.Extensions.Logging;
    internal class UserDirectoryService : IUserDB
    {
        /// <summary>
        /// Assigned once in the static constructor at the bottom of the class.
        /// </summary>
        private static readonly ILogger Logger;
        private readonly IClientImpl _server;
        /// <summary>
        /// Holds the user table, the role tree and the lock guarding both; it stays null until
        /// SetUserCache is called, so every repository method needs that call first.
        /// </summary>
        private EntityCache.EntityRepository _repository;
        /// <summary>
        /// Set by Load from the repository owner id; CurrentUser throws while it is still null.
        /// </summary>
        private Entity _currentUserEntity;
        /// <summary>
        /// Null until the first address or signature request loads it; UpdateAccount indexes into
        /// it, so it needs one of those calls to have run first.
        /// </summary>
        private IList<AccountBase> _accounts;
        /// <summary>
        /// Derived from _accounts by RefreshEmailAddresses and stored as an array, so callers get a
        /// fixed-size list.
        /// </summary>
        private IList<EmailAddressItem> _emailAddresses;
        private static UserDirectoryService _instance;
        /// <summary>
        /// Creates the instance on the first call and returns the same one afterwards.
        /// </summary>
        public static UserDirectoryService GetInstance()
        {
            return _instance ?? (_instance = new UserDirectoryService());
        }

        private UserDirectoryService()
        {
            // Reads the server once, so the instance keeps the server that was current at
            // construction.
            _server = ServerProvider.Server;
        }

        public IItemTree Clone(IComparer comparer)
        {
            // Waits up to 10000 ms; the acquire sits outside the try so the finally never releases
            // a lock that was not obtained.
            _repository.GetLock().AcquireReaderLock(10000);
            try
            {
                return _repository.GetRoleTree().Clone(comparer);
            }
            finally
            {
                _repository.GetLock().ReleaseReaderLock();
            }
        }

        public UserItem CurrentUser()
        {
            _repository.GetLock().AcquireReaderLock(10000);
            try
            {
                // Resolves the current user through the user table by id and returns a clone, so
                // callers cannot change the cached item; a missing entity or a missing table entry
                // each raise their own error.
                if (_currentUserEntity != null)
                {
                    UserItem user = (UserItem)_repository.GetUsers().GetItem(_currentUserEntity.Id);
                    if (user != null)
                    {
                        return (UserItem)user.Clone();
                    }
                    throw new ApplicationException(string.Format(Resources.StringTable.GetString(4616), _currentUserEntity.Id));
                }
                throw new ApplicationException(Resources.StringTable.GetString(4676));
            }
            finally
            {
                _repository.GetLock().ReleaseReaderLock();
            }
        }

        public IList<EmailAddressItem> CurrentUserAddressList()
        {
            // Lazy load on first use; unlike UpdateAccounts, this path keeps disabled accounts
            // too.
            if (_accounts == null)
            {
                _accounts = _server.AccountDB.LoadAll(false);
                RefreshEmailAddresses();
            }
            return _emailAddresses;
        }

        public ServerFile GetOutlookSyncAccountSignature()
        {
            if (_accounts == null)
            {
                _accounts = _server.AccountDB.LoadAll(false);
                RefreshEmailAddresses();
            }
            // Returns the first Outlook account whose signature file exists on the local disk, or
            // null when none does.
            foreach (AccountBase account in _accounts)
            {
                OutlookAccount outlookAccount = account as OutlookAccount;
                if (outlookAccount != null && outlookAccount.SignatureServerFile != null && File.Exists(outlookAccount.SignatureServerFile.FileFullPath))
                {
                    return outlookAccount.SignatureServerFile;
                }
            }
            return null;
        }

        public UpdateBag<AccountBase> UpdateAccounts(UpdateBag<AccountBase> updates)
        {
            UpdateBag<AccountBase> updateBag = _server.AccountDB.Update(updates);
            // After the server applies the batch, only enabled accounts are kept, and the same
            // list is published to Global.Accounts so both views match.
            _accounts = updateBag.ItemList.Where(account => account.Enabled).ToList();
            Global.Accounts = _accounts;
            RefreshEmailAddresses();
            return updateBag;
        }

        public AccountBase UpdateAccount(AccountBase account)
        {
            AccountBase accountBase = _server.AccountDB.Update(account);
            // Replaces every cached entry with the same id by the server's returned copy; an
            // account not already cached is not added.
            for (int i = 0; i < _accounts.Count; i++)
            {
                if (_accounts[i].Id == accountBase.Id)
                {
                    _accounts[i] = accountBase;
                }
            }
            // The address list is rebuilt before the list is published, so both reflect the
            // update.
            RefreshEmailAddresses();
            Global.Accounts = _accounts;
            return accountBase;
        }

        public RoleItem RoleFromUserId(Guid userId)
        {
            _repository.GetLock().AcquireReaderLock(10000);
            try
            {
                // Finds the user's node in the role tree and takes its parent, which BuildRoleTree
                // always makes the user's role node, then returns a clone of that role.
                return ((UserTreeItem)_repository.GetRoleTree().GetItem(new UserTreeItem(new UserItem(userId))).Parent).RoleItem.Clone();
            }
            finally
            {
                _repository.GetLock().ReleaseReaderLock();
            }
        }

        public UserItem UserFromUserId(Guid userId)
        {
            // Unlike the other reads, this goes straight to the repository with no reader lock and
            // no clone.
            return (UserItem)_repository.GetEntity(new Entity(EntityType.User, userId));
        }

        public IList<UserItem> ReadAll()
        {
            _repository.GetLock().AcquireReaderLock(10000);
            try
            {
                // The list from GetAllItems is overwritten in place, each entry replaced by its
                // clone, so nothing returned shares state with the cache.
                IList<UserItem> allItems = _repository.GetUsers().GetAllItems();
                for (int i = 0; i < allItems.Count; i++)
                {
                    allItems[i] = (UserItem)allItems[i].Clone();
                }
                return allItems;
            }
            finally
            {
                _repository.GetLock().ReleaseReaderLock();
            }
        }

        public UserItem[] UsersFromRoleId(Guid roleId)
        {
            _repository.GetLock().AcquireReaderLock(10000);
            try
            {
                UserTreeItem roleNode = (UserTreeItem)_repository.GetRoleTree().GetItem(new UserTreeItem(new RoleItem(roleId)));
                ArrayList userList = new ArrayList();
                // Only user children are taken; any child of another type is skipped, then each
                // collected user is cloned.
                foreach (UserTreeItem item in roleNode.Nodes)
                {
                    if (item.Type == UserTreeItem.ItemType.User)
                    {
                        userList.Add(item.UserItem);
                    }
                }
                UserItem[] users = (UserItem[])userList.ToArray(typeof(UserItem));
                for (int i = 0; i < users.Length; i++)
                {
                    users[i] = (UserItem)users[i].Clone();
                }
                return users;
            }
            finally
            {
                _repository.GetLock().ReleaseReaderLock();
            }
        }

        public bool IfHigherUserLevel(Guid userId, Guid otherUserId)
        {
            _repository.GetLock().AcquireReaderLock(10000);
            try
            {
                // Compares the role nodes of the two users, so two users in the same role compare
                // by that one node.
                UserTreeItem roleNode = (UserTreeItem)_repository.GetRoleTree().GetItem(new UserTreeItem(new UserItem(userId))).Parent;
                UserTreeItem otherRoleNode = (UserTreeItem)_repository.GetRoleTree().GetItem(new UserTreeItem(new UserItem(otherUserId))).Parent;
                return _repository.GetRoleTree().IfIncludes(roleNode, otherRoleNode);
            }
            finally
            {
                _repository.GetLock().ReleaseReaderLock();
            }
        }

        public bool IfHigherRoleLevel(Guid roleId, Guid otherRoleId)
        {
            _repository.GetLock().AcquireReaderLock(10000);
            try
            {
                // Same test as IfHigherUserLevel, but the role nodes are looked up by role id
                // directly.
                UserTreeItem firstItem = (UserTreeItem)_repository.GetRoleTree().GetItem(new UserTreeItem(new RoleItem(roleId)));
                UserTreeItem secondItem = (UserTreeItem)_repository.GetRoleTree().GetItem(new UserTreeItem(new RoleItem(otherRoleId)));
                return _repository.GetRoleTree().IfIncludes(firstItem, secondItem);
            }
            finally
            {
                _repository.GetLock().ReleaseReaderLock();
            }
        }

        public void SetUserCache(EntityCache.EntityRepository repository)
        {
            _repository = repository;
        }

        public void Load()
        {
            try
            {
                // Set before the tree is built because BuildRoleTree compares each user id with it
                // to pick the icon.
                _currentUserEntity = new Entity(EntityType.User, _repository.ownerId);
                Logger.LogDebug(Resources.StringTable.GetString(4724));
                // Start time for the load duration logged at the end.
                DateTime utcNow = DateTime.UtcNow;
                IList<UserShort> users = _server.UserDB.ReadAll();
                IDictionary<Guid, Role> roles = new Dictionary<Guid, Role>();
                foreach (UserShort user in users)
                {
                    try
                    {
                        // A failed insert is logged and skipped, and that user's role is then not
                        // recorded here; the user can still appear in the tree if another user
                        // brings in the same role.
                        _repository.GetUsers().Insert(user.Id, new UserItem(user));
                        // Keyed by role id, so duplicates collapse: five users spread over two
                        // roles give two entries, the last seen Role object winning.
                        roles[user.Role.Id] = user.Role;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex, Resources.StringTable.GetString(4768));
                    }
                }
                // Synthetic root with an empty id and name that every role node hangs under.
                Role rootRole = new Role
                {
                    Id = Guid.Empty,
                    Name = string.Empty
                };
                _repository.GetRoleTree().RootItem = new UserTreeItem(rootRole)
                {
                    ImageIndex = ControlIconList.Group
                };
                // Builds the tree below the fresh root from the collected roles and the full user
                // list.
                BuildRoleTree(_repository.GetRoleTree(), (UserTreeItem)_repository.GetRoleTree().RootItem, roles.Values, users);
                TimeSpan timeSpan = (DateTime.UtcNow - utcNow);
                // Logs the elapsed time in milliseconds since the start mark.
                Logger.LogDebug(Resources.StringTable.GetString(4826), timeSpan.TotalMilliseconds);
            }
            catch (Exception e)
            {
                // Any failure is logged and swallowed, so the repository may be left partly
                // filled.
                Logger.LogError(e, Resources.StringTable.GetString(1412));
            }
        }

        private void BuildRoleTree(IItemTree tree, UserTreeItem rootItem, IEnumerable<Role> roles, IList<UserShort> users)
        {
            // Builds a single level: each role becomes a direct child of the root, and no role is
            // nested under another.
            foreach (Role role in roles)
            {
                UserTreeItem roleNode = new UserTreeItem(role)
                {
                    ImageIndex = ControlIconList.Group
                };
                tree.AddItem(roleNode, rootItem);
                // Users are matched by RoleId and the whole list is scanned once per role, so 3
                // roles and 100 users mean 300 checks.
                foreach (UserShort user in users.Where(user => user.RoleId == role.Id))
                {
                    UserTreeItem userNode = new UserTreeItem(user);
                    userNode.ImageIndex = ControlIconList.User;
                    tree.AddItem(userNode, roleNode);
                    // The current user's node gets a distinct icon after being added; all others
                    // keep the plain user icon.
                    if (user.Id == _currentUserEntity.Id)
                    {
                        userNode.ImageIndex = ControlIconList.UserSystemNode;
                    }
                }
            }
        }

        private void RefreshEmailAddresses()
        {
            // Maps the three supported account kinds to address items in account order; any other
            // account type yields no address, and only EmailAccount carries the bulk flag.
            List<EmailAddressItem> emlAdr = new List<EmailAddressItem>();
            foreach (AccountBase accountBase in _accounts)
            {
                EmailAccount emailAccount = accountBase as EmailAccount;
                if (emailAccount != null)
                {
                    EmailAddressItem emlItem = new EmailAddressItem(emailAccount.FullName, emailAccount.EmailAddress)
                    {
                        Signature = emailAccount.SignatureServerFile
                    };
                    if (emailAccount.IsDefault)
                    {
                        emlItem.IsDefault = true;
                    }
                    if (emailAccount.IsBulkEmailAccount)
                    {
                        emlItem.IsBulkEmailAccount = true;
                    }
                    emlAdr.Add(emlItem);
                }
                else
                {
                    Microsoft365Account microsoft365Account = accountBase as Microsoft365Account;
                    if (microsoft365Account != null)
                    {
                        EmailAddressItem emlItem = new EmailAddressItem(microsoft365Account.FullName, microsoft365Account.EmailAddress)
                        {
                            Signature = microsoft365Account.SignatureServerFile
                        };
                        if (microsoft365Account.IsDefault)
                        {
                            emlItem.IsDefault = true;
                        }
                        emlAdr.Add(emlItem);
                    }
                    else
                    {
                        GoogleAccount googleAccount = accountBase as GoogleAccount;
                        if (googleAccount != null)
                        {
                            EmailAddressItem emlItem = new EmailAddressItem(googleAccount.FullName, googleAccount.EmailAddress)
                            {
                                Signature = googleAccount.SignatureServerFile
                            };
                            if (googleAccount.IsDefault)
                            {
                                emlItem.IsDefault = true;
                            }
                            emlAdr.Add(emlItem);
                        }
                    }
                }
            }
            // Replaces the cached list as a whole rather than changing the old one.
            _emailAddresses = emlAdr.ToArray();
        }

        public IList<EmailAddressItem> GetEmailAddressListFromUserId(Guid userId)
        {
            // Fetches the given user's accounts from the server on every call, with no caching,
            // and maps them exactly as RefreshEmailAddresses does.
            IList<AccountBase> accounts = _server.AccountDB.LoadAll(userId, false);
            List<EmailAddressItem> emlAdr = new List<EmailAddressItem>();
            foreach (AccountBase accountBase in accounts)
            {
                EmailAccount emailAccount = accountBase as EmailAccount;
                if (emailAccount != null)
                {
                    EmailAddressItem emlItem = new EmailAddressItem(emailAccount.FullName, emailAccount.EmailAddress)
                    {
                        Signature = emailAccount.SignatureServerFile
                    };
                    if (emailAccount.IsDefault)
                    {
                        emlItem.IsDefault = true;
                    }
                    if (emailAccount.IsBulkEmailAccount)
                    {
                        emlItem.IsBulkEmailAccount = true;
                    }
                    emlAdr.Add(emlItem);
                }
                else
                {
                    Microsoft365Account microsoft365Account = accountBase as Microsoft365Account;
                    if (microsoft365Account != null)
                    {
                        EmailAddressItem emlItem = new EmailAddressItem(microsoft365Account.FullName, microsoft365Account.EmailAddress)
                        {
                            Signature = microsoft365Account.SignatureServerFile
                        };
                        if (microsoft365Account.IsDefault)
                        {
                            emlItem.IsDefault = true;
                        }
                        emlAdr.Add(emlItem);
                    }
                    else
                    {
                        GoogleAccount googleAccount = accountBase as GoogleAccount;
                        if (googleAccount != null)
                        {
                            EmailAddressItem emlItem = new EmailAddressItem(googleAccount.FullName, googleAccount.EmailAddress)
                            {
                                Signature = googleAccount.SignatureServerFile
                            };
                            if (googleAccount.IsDefault)
                            {
                                emlItem.IsDefault = true;
                            }
                            emlAdr.Add(emlItem);
                        }
                    }
                }
            }
            // Returns a growable List, unlike the array cached for the current user.
            return emlAdr;
        }
        static UserDirectoryService()
        {
            // The logger category comes from the declaring type found through reflection on this
            // static constructor.
            Logger = AppLogger.CreateLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
        }
    }
}
