/*
 * Checks the user, account and permission lookups the cache offers after Login. These are user and
 * role queries, the role tree clone, address lists built from account records, the Outlook
 * signature file, and access rights from the login user's role and each object's owner. Tests seed
 * Server.Accounts or add users around Login and compare what Shared.UserDB and Shared.PermissionDB
 * return.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Module;
using Xunit;

namespace PELDEBEX.Client.Access.Cache.Tests
{
    public class UserTests : World
    {
        /// <summary>
        /// A mail or task as the library's caller hands it in.
        /// </summary>
        private class Mail : IOwnerItem
        {
            public Guid OwnerId { get; set; }
        }

        [Fact]
        public void UsersAndRolesAfterLogin()
        {
            // Carol is added before Login, so Init sees her as a second Manager.
            var carol = AddUser("Carol", Manager);
            Login(Alice);

            var me = Shared.UserDB.CurrentUser();
            // Edits made to returned user objects must not reach later reads.
            me.UserName = "changed";
            Assert.Equal("Alice", Shared.UserDB.CurrentUser().Name);
            Shared.UserDB.ReadAll()[0].UserName = "changed";
            Assert.Equal(new[] { "Alice", "Bob", "Carol" }, Shared.UserDB.ReadAll().Select(u => u.Name).OrderBy(n => n));
            Assert.Equal("Bob", Shared.UserDB.UserFromUserId(Bob.Id).Name);
            Assert.Equal(Staff.Id, Shared.UserDB.RoleFromUserId(Bob.Id).Id);
            Assert.Equal(new[] { "Alice", "Carol" }, Shared.UserDB.UsersFromRoleId(Manager.Id).Select(u => u.Name).OrderBy(n => n));
            // Alice and Carol share the Manager role, so that check passes; Alice against Staff
            // Bob fails. For roles, equal levels pass and Manager against Staff fails.
            Assert.True(Shared.UserDB.IfHigherUserLevel(Alice.Id, carol.Id));
            Assert.False(Shared.UserDB.IfHigherUserLevel(Alice.Id, Bob.Id));
            Assert.True(Shared.UserDB.IfHigherRoleLevel(Staff.Id, Staff.Id));
            Assert.False(Shared.UserDB.IfHigherRoleLevel(Manager.Id, Staff.Id));
        }

        [Fact]
        public void CloneCopiesTheRoleTree()
        {
            Login(Alice);
            // The probe carries only the role id and serves as the key for finding the Manager
            // node in the cloned tree.
            var probe = new UserTreeItem(new RoleItem(Manager.Id));

            var tree = Shared.UserDB.Clone(Comparer.Default);
            var manager = tree.GetItem(probe);
            // Only Alice sits under Manager, since no other Manager user exists in this test.
            Assert.Equal(new[] { "Alice" }, tree.GetChildItems(manager).Select(n => n.Text));
            manager.Text = "changed";

            // A fresh clone still shows the old text, so editing one clone leaves the cache's tree
            // untouched.
            Assert.Equal("Manager", Shared.UserDB.Clone(Comparer.Default).GetItem(probe).Text);
        }

        [Fact]
        public void AccountsGiveTheAddressLists()
        {
            Login(Alice);
            var signature = Path.Combine(LogFolder, "signature.htm");
            File.WriteAllText(signature, "");
            // No other test reads the account list, so this first call loads it from the server.
            Server.Accounts[Alice.Id] = new List<AccountBase> { new EmailAccount { Enabled = false, EmailAddress = "old@mail.test" } };
            // The one account on the server is disabled, so no address is listed.
            Assert.Empty(Shared.UserDB.CurrentUserAddressList());
            var bag = new UpdateBag<AccountBase>
            {
                ItemList =
                {
                    new EmailAccount { Enabled = true, EmailAddress = "alice@mail.test", IsDefault = true, IsBulkEmailAccount = true },
                    new Microsoft365Account { Enabled = true, EmailAddress = "alice@m365.test" },
                    new GoogleAccount { Enabled = true, EmailAddress = "alice@google.test" },
                    new OutlookAccount { Enabled = true, SignatureServerFile = new ServerFile { FileFullPath = Path.Combine(LogFolder, "missing.htm") } },
                    new OutlookAccount { Enabled = true, SignatureServerFile = new ServerFile { FileFullPath = signature } }
                }
            };

            // Five accounts are sent and six come back, while Global.Accounts ends with five.
            Assert.Equal(6, Shared.UserDB.UpdateAccounts(bag).ItemList.Count);

            Assert.Equal(5, Global.Global.Accounts.Count);
            var list = Shared.UserDB.CurrentUserAddressList();
            // Only the mail, Microsoft 365 and Google accounts give addresses, in the order sent;
            // the Outlook accounts have no address set.
            Assert.Equal(new[] { "alice@mail.test", "alice@m365.test", "alice@google.test" }, list.Select(a => a.Address));
            Assert.True(list[0].IsDefault && list[0].IsBulkEmailAccount);
            Assert.False(list[1].IsDefault || list[1].IsBulkEmailAccount);
            // The first Outlook account points at a file that does not exist, so the second one's
            // signature is returned.
            Assert.Equal(signature, Shared.UserDB.GetOutlookSyncAccountSignature().FileFullPath);

            var google = Global.Global.Accounts.OfType<GoogleAccount>().Single();
            google.EmailAddress = "alice@gmail.test";
            // UpdateAccount makes the new address show up at the same position in the list.
            Shared.UserDB.UpdateAccount(google);
            Assert.Equal("alice@gmail.test", Shared.UserDB.CurrentUserAddressList()[2].Address);

            // Loaded once: what changes on the server later is not read again.
            Server.Accounts[Alice.Id].Clear();
            Assert.Equal(3, Shared.UserDB.CurrentUserAddressList().Count);
            File.Delete(signature);
            // With the file deleted no signature is found, and null comes back.
            Assert.Null(Shared.UserDB.GetOutlookSyncAccountSignature());
        }

        [Fact]
        public void AnotherUsersAddressesComeFromTheServer()
        {
            Login(Alice);
            Server.Accounts[Bob.Id] = new List<AccountBase> { new OutlookAccount { Enabled = true, EmailAddress = "bob@outlook.test" } };
            // An Outlook account gives no address here even with one set.
            Assert.Empty(Shared.UserDB.GetEmailAddressListFromUserId(Bob.Id));

            Server.Accounts[Bob.Id].Add(new GoogleAccount { Enabled = true, EmailAddress = "bob@google.test", IsDefault = true });

            // Unlike the login user's list, this one is read from the server again, so the added
            // Google account appears.
            var list = Shared.UserDB.GetEmailAddressListFromUserId(Bob.Id);
            Assert.Equal("bob@google.test", list.Single().Address);
            Assert.True(list[0].IsDefault);
        }

        [Fact]
        public void PermissionsFollowTheRoleAndTheOwner()
        {
            Login(Alice);
            var acme = Shared.CompanyDB.CompanyFromCompanyId(Acme);
            var globex = Shared.CompanyDB.CompanyFromCompanyId(Globex);
            var own = new Mail();
            var bobs = new Mail { OwnerId = Bob.Id };
            var permissions = Shared.PermissionDB;

            // Alice is Manager, so her own Acme gets every entity right and Bob's shared Globex
            // gets only Read.
            Assert.True(permissions.IsAuthorized(acme, AccessRight.Delete));
            Assert.True(permissions.IsAuthorized(globex, AccessRight.Read));
            Assert.False(permissions.IsAuthorized(globex, AccessRight.Write));
            // For an array every object must pass, so one shared company makes Write fail.
            Assert.True(permissions.IsAuthorized(new IOwnerEntity[] { acme, globex }, AccessRight.Read));
            Assert.False(permissions.IsAuthorized(new IOwnerEntity[] { acme, globex }, AccessRight.Write));
            // The test expects own to get Manager's owned-item rights, Read and Write but not
            // Delete, and Bob's mail the shared-item Read.
            Assert.True(permissions.IsAuthorized(own, AccessRight.Write));
            Assert.False(permissions.IsAuthorized(own, AccessRight.Delete));
            Assert.True(permissions.IsAuthorized(bobs, AccessRight.Read));
            Assert.False(permissions.IsAuthorized(new IOwnerItem[] { own, bobs }, AccessRight.Write));
            Assert.True(permissions.AllowRunAs() && permissions.AllowSystemConfig());

            Login(Bob);
            // Staff has neither RunAs nor SystemConfig.
            Assert.False(Shared.PermissionDB.AllowRunAs() || Shared.PermissionDB.AllowSystemConfig());
        }
    }
}
