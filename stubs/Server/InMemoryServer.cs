// Stand-in for the PELDEBEX server, which can't be had here: an in-memory server behind
// IClientImpl with only the calls the library makes. It does the real work on its tables: ids are
// made on insert, a user sees what the user owns and what is shared to the user, relations are
// stored as the client writes them. Data is put in through the tables or the insert calls. Where
// the real server knows the session's user, it reads Global.LoginUserId. It pushes no sync
// messages: a caller raises them through ModuleInfoCollection.DefaultModule.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.ServerCluster.Document;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;
using PELDEBEX.ServerCluster.Server;

namespace Stubs.Server
{
    public class InMemoryServer : IClientImpl
    {
        private long stamp;

        public InMemoryServer()
        {
            CategoryDB = new CategoryServer(this);
            CompanyDB = new CompanyServer(this);
            ContactDB = new ContactServer(this);
            ProjectDB = new ProjectServer(this);
            UserDB = new UserServer(this);
            AccountDB = new AccountServer(this);
            EmailAddressDB = new EmailAddressServer(this);
            EntityRelationDB = new EntityRelationServer(this);
            FolderDB = new FolderServer(this);
            DocumentCategoryDB = new DocumentCategoryServer(this);
            ServerSettingDB = new ServerSettingServer(this);
        }

        #region Tables
        public List<UserShort> Users { get; } = new List<UserShort>();

        public Dictionary<Guid, CategoryLong> Categories { get; } = new Dictionary<Guid, CategoryLong>();

        public Dictionary<Guid, Stored<CompanyLong>> Companies { get; } = new Dictionary<Guid, Stored<CompanyLong>>();

        public Dictionary<Guid, Stored<ContactLong>> Contacts { get; } = new Dictionary<Guid, Stored<ContactLong>>();

        public Dictionary<Guid, Stored<ProjectLong>> Projects { get; } = new Dictionary<Guid, Stored<ProjectLong>>();

        public List<ProjectParticipant> Participants { get; } = new List<ProjectParticipant>();

        public List<EntityRelation> Relations { get; } = new List<EntityRelation>();

        public Dictionary<Guid, List<AccountBase>> Accounts { get; } = new Dictionary<Guid, List<AccountBase>>();

        /// <summary>Settings by user, then by key; values are XML.</summary>
        public Dictionary<Guid, Dictionary<string, string>> Settings { get; } = new Dictionary<Guid, Dictionary<string, string>>();

        public Dictionary<Guid, DocumentCategory> DocumentCategories { get; } = new Dictionary<Guid, DocumentCategory>();

        public Dictionary<Entity, List<Folder>> Folders { get; } = new Dictionary<Entity, List<Folder>>();

        public Dictionary<Entity, List<DocumentMid>> Documents { get; } = new Dictionary<Entity, List<DocumentMid>>();
        #endregion

        #region IClientImpl
        public ICategoryServer CategoryDB { get; }

        public ICompanyServer CompanyDB { get; }

        public IContactServer ContactDB { get; }

        public IProjectServer ProjectDB { get; }

        public IUserServer UserDB { get; }

        public IAccountServer AccountDB { get; }

        public IEmailAddressServer EmailAddressDB { get; }

        public IEntityRelationServer EntityRelationDB { get; }

        public IFolderServer FolderDB { get; }

        public IDocumentCategoryServer DocumentCategoryDB { get; }

        public IServerSettingServer ServerSettingDB { get; }
        #endregion

        /// <summary>
        /// The user of the session, as the real server knows it.
        /// </summary>
        internal static Guid SessionUserId => PELDEBEX.Client.Global.Global.LoginUserId;

        internal long NextStamp()
        {
            return ++stamp;
        }

        /// <summary>
        /// Whether the user sees the entity: users always; categories, companies, contacts and
        /// projects when the user owns them or they are shared to the user.
        /// </summary>
        internal bool IsVisible(Guid userId, Entity entity)
        {
            switch (entity.EntityType)
            {
                case EntityType.Category:
                    return Categories.TryGetValue(entity.Id, out var category) &&
                           (category.Category.ParentId == category.Category.Id || Sees(userId, category.Category.OwnerId, category.SharedToUsers));
                case EntityType.Company:
                    return Companies.TryGetValue(entity.Id, out var company) && Sees(userId, company.Data.Company.OwnerId, company.Data.SharedToUsers);
                case EntityType.Contact:
                    return Contacts.TryGetValue(entity.Id, out var contact) && Sees(userId, contact.Data.Contact.OwnerId, contact.Data.SharedToUsers);
                case EntityType.Project:
                    return Projects.TryGetValue(entity.Id, out var project) && Sees(userId, project.Data.Project.OwnerId, project.Data.SharedToUsers);
                default:
                    return true;
            }
        }

        private static bool Sees(Guid userId, Guid ownerId, IEnumerable<Guid> sharedToUsers)
        {
            return ownerId == userId || sharedToUsers.Contains(userId);
        }

        internal void AddRelation(EntityRelation relation)
        {
            if (!Relations.Any(r => SameRelation(r, relation)))
            {
                Relations.Add(Copy(relation));
            }
        }

        internal void RemoveRelations(Func<EntityRelation, bool> match)
        {
            Relations.RemoveAll(r => match(r));
        }

        internal static bool SameRelation(EntityRelation a, EntityRelation b)
        {
            return a.LeftType == b.LeftType && a.LeftId == b.LeftId && a.RightType == b.RightType && a.RightId == b.RightId && a.Type == b.Type;
        }

        internal static bool Touches(EntityRelation relation, EntityType type, Guid id)
        {
            return (relation.LeftType == type && relation.LeftId == id) || (relation.RightType == type && relation.RightId == id);
        }

        /// <summary>
        /// Stores a link from the entity to each of the entities it is filed under.
        /// </summary>
        internal void RelateAll(EntityType type, Guid id, IEnumerable<Entity> entities, EntityRelationType relationType)
        {
            foreach (var entity in entities ?? Enumerable.Empty<Entity>())
            {
                AddRelation(new EntityRelation(type, id, entity.EntityType, entity.Id, relationType));
            }
        }

        /// <summary>
        /// A copy that shares nothing with the stored record, as a reply over the wire would be.
        /// </summary>
        internal static T Copy<T>(T value)
        {
            if (value == null)
            {
                return value;
            }
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, value);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
