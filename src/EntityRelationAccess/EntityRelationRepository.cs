/*
 * Keeps a client-side cache of entity relations in step with a server store and tells listeners
 * about link changes. SetRelationCache must supply the shared EntityRepository before any other
 * member runs, because every query, change and Load goes through m_Data, and a null m_Data fails
 * on first use. Reads take the repository's reader lock. Each change takes the writer lock, writes
 * to the server through m_ClientImpl, updates the cached relations, releases the lock, and only
 * then raises EntityRelationEvents. Relations pushed in by the synchronize event go into the cache
 * without any server write.
 */
using System;
using System.Diagnostics;
using EntityCache;
using Microsoft.Extensions.Logging;
using PELDEBEX.Client.Access.Cache;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Property;
using PELDEBEX.ServerCluster.Relation;
using PELDEBEX.Utils.Common;

namespace EntityRelationAccess
{
    internal class EntityRelationRepository : IEntityRelationDB
    {
        private static readonly ILogger Logger = AppLogger.CreateLogger(typeof(EntityRelationRepository));

        private readonly IClientImpl m_ClientImpl;

        /// <summary>
        /// Shared cache holding entities, relations and the lock that guards them; null until
        /// SetRelationCache is called.
        /// </summary>
        private EntityRepository m_Data;

        #region Singleton
        /// <summary>
        /// Register runs here, so the synchronize handler is attached when GetInstance first builds
        /// the instance.
        /// </summary>
        private EntityRelationRepository()
        {
            m_ClientImpl = ServerProvider.Server;
            Register();
        }

        private static EntityRelationRepository _instance ;

        #region Static Method
        public static EntityRelationRepository GetInstance()
        {
            // Creates the instance on the first call; later calls return the same object.
            return _instance ?? (_instance = new EntityRelationRepository());
        }
        #endregion
        #endregion

        #region IEntityRelationDB Members
        public bool Contains(EntityRelationItem relation)
        {
            // The lock is taken before try so that, if acquiring it fails, finally does not
            // release a lock that was never held; every locking method here keeps that order.
            m_Data.GetLock().AcquireReaderLock(10000);
            try
            {
                return m_Data.GetRelations().ContainsRelation(relation);
            }
            finally
            {
                m_Data.GetLock().ReleaseReaderLock();
            }
        }

        public bool IfOwnEntity(EntityType entityType, Guid entityId)
        {
            m_Data.GetLock().AcquireReaderLock(10000);
            try
            {
                // Only a Shared user type counts as not owned; any other type returns true.
                return m_Data.GetEntity(new Entity(entityType, entityId)).UserType !=
                       UserType.Shared;
            }
            finally
            {
                m_Data.GetLock().ReleaseReaderLock();
            }
        }

        public bool IfSystemEntity(EntityType entityType, Guid entityId)
        {
            // True when the entity has at least one owner link to another entity of its own type,
            // as found by GetLinkEntity.
            return GetLinkEntity(entityType, entityId) != null;
        }

        public Entity GetLinkEntity(EntityType entityType, Guid entityId)
        {
            m_Data.GetLock().AcquireReaderLock(10000);
            try
            {
                // Left and right type are both entityType; the first matching owner link wins and any
                // further ones are ignored.
                Guid[] wLinkEntity = m_Data.GetRelations().GetRelatedIds(entityType, entityId, entityType,
                    EntityRelationType.OwnerLink);
                // Example: ids {A, B} give Entity(entityType, A); an empty array gives null, which
                // IfSystemEntity reads as false.
                return wLinkEntity.Length == 0 ? null : new Entity(entityType, wLinkEntity[0]);
            }
            finally
            {
                m_Data.GetLock().ReleaseReaderLock();
            }
        }

        public Guid[] ListAllIds(EntityType entityType, Guid entityId, EntityType relatedType, EntityRelationType relationType)
        {
            m_Data.GetLock().AcquireReaderLock(10000);
            try
            {
                // Results come straight from the cached relations; nothing here asks the server.
                return m_Data.GetRelations().GetRelatedIds(entityType, entityId, relatedType, relationType);
            }
            finally
            {
                m_Data.GetLock().ReleaseReaderLock();
            }
        }

        public Entity[] ListAllEntities(EntityType entityType,
                                        Guid entityId,
                                        EntityRelationType relationType)
        {
            m_Data.GetLock().AcquireReaderLock(10000);
            try
            {
                return m_Data.GetRelations().GetRelatedEntities(entityType, entityId, relationType);
            }
            finally
            {
                m_Data.GetLock().ReleaseReaderLock();
            }
        }

        public void Insert(object sender, EntityRelationItem relation)
        {
	       m_Data.GetLock().AcquireWriterLock(10000);
            try
            {
                // The server write comes first: if it throws, the cache is left unchanged, the
                // lock is still released, and no event is raised.
                m_ClientImpl.EntityRelationDB.Insert(relation.EntityRelation);
                m_Data.GetRelations().AddRelationItem(relation);
            }
            finally
            {
                m_Data.GetLock().ReleaseWriterLock();
            }

            // Compares the sender's runtime type name, so a Template-to-Document link inserted by
            // the document operation handler proxy is stored and cached but raises no NewLink
            // event; any other sender or type pair does raise it.
            if (sender.GetType().ToString() ==
                "PELDEBEX.Client.Operation.Handler.DocumentOperationHandlerProxy" &&
                relation.RightType == EntityType.Document && relation.LeftType == EntityType.Template)
            {
                return;
            }
            // Raised after the lock is released, so handlers can read this repository without
            // waiting on the writer lock.
            EntityRelationEvents.RaiseNewLink(sender, relation);
        }

        public void DeleteRemove(object sender,
                                 EntityType leftType,
                                 Guid leftId,
                                 EntityType rightType,
                                 Guid rightId,
                                 EntityRelationType relationType)
        {
            m_Data.GetLock().AcquireWriterLock(10000);

	       // Builds one relation object from the separate keys so that the cache removal and the
	       // RemoveLink event use the same item.
	       var wEntityRelationItem = new EntityRelationItem(leftType, leftId, rightType, rightId, relationType);
            try
            {
                // The server delete precedes the cache removal; a failing delete keeps the cached
                // relation and skips the event.
                m_ClientImpl.EntityRelationDB.Delete(wEntityRelationItem.LeftType, wEntityRelationItem.LeftId,
                    wEntityRelationItem.RightType, wEntityRelationItem.RightId, wEntityRelationItem.Type);
                m_Data.GetRelations().RemoveRelationItem(wEntityRelationItem);
            }
            finally
            {
                m_Data.GetLock().ReleaseWriterLock();
            }
            EntityRelationEvents.RaiseRemoveLink(sender, wEntityRelationItem);
        }

        public void DeleteRemove(object sender, EntityRelationItem relation)
        {
            m_Data.GetLock().AcquireWriterLock(10000);
            // A copy of relation is removed from the cache and passed to handlers, so they never receive
            // the caller's instance.
            var wEntityRelationItem = new EntityRelationItem(relation.LeftType,
                                                             relation.LeftId,
                                                             relation.RightType,
                                                             relation.RightId,
                                                             relation.Type);
            try
            {
                m_ClientImpl.EntityRelationDB.Delete(relation.LeftType, relation.LeftId, relation.RightType,
                    relation.RightId, relation.Type);
                m_Data.GetRelations().RemoveRelationItem(wEntityRelationItem);
            }
            finally
            {
                m_Data.GetLock().ReleaseWriterLock();
            }
            EntityRelationEvents.RaiseRemoveLink(sender, wEntityRelationItem);
        }

        public void MoveLink(
            object sender,
            EntityRelationItem oldRelation,
            EntityRelationItem newRelation)
        {
            m_Data.GetLock().AcquireWriterLock(10000);
            try
            {
                // The server move goes first, then the cache swaps old for new under one writer
                // lock, so readers never see both relations or neither.
                m_ClientImpl.EntityRelationDB.MoveLink(oldRelation.EntityRelation, newRelation.EntityRelation);
                m_Data.GetRelations().RemoveRelationItem(oldRelation);
                m_Data.GetRelations().AddRelationItem(newRelation);
            }
            finally
            {
                m_Data.GetLock().ReleaseWriterLock();
            }
            // Handlers see the move as a removal followed by an addition, in that order.
            EntityRelationEvents.RaiseRemoveLink(sender, oldRelation);
            EntityRelationEvents.RaiseNewLink(sender, newRelation);
        }

        /// <summary>
        /// Only stores the reference and takes no lock; it must be called before Load or any query.
        /// </summary>
        public void SetRelationCache(EntityRepository repository)
        {
            m_Data = repository;
        }
        #endregion

        /// <summary>
        /// Fills the cache with all business relations read for the repository's ownerId.
        /// </summary>
        public void Load()
        {
            try
            {
                var wStopwatch = Stopwatch.StartNew();
                Logger.LogDebug("Cach EntityRelation start");
                // A failure here, including a null m_Data, is logged and swallowed by the outer
                // catch, leaving the cache as it was.
                var wList =
                    m_ClientImpl.EntityRelationDB.
                        ReadAllBusinessRelations(m_Data.ownerId);

                wStopwatch.Stop();
                Logger.LogInformation("Cach EntityRelation in {ElapsedMilliseconds} ms, count={Count}", wStopwatch.ElapsedMilliseconds, wList.Count);
                Logger.LogDebug("Cach EntityRelation fill start");

                wStopwatch.Restart();
                foreach (EntityRelation relation in wList)
                {
                    // Per-relation catch: a relation that fails to convert or add is logged and
                    // skipped, and the rest still load.
                    try
                    {
                        m_Data.GetRelations().AddRelationItem(
                            new EntityRelationItem(
                                relation));
                    }
                    catch (Exception wE)
                    {
                        Logger.LogError(wE, "Cach Entity Relation Error");
                    }
                }

                wStopwatch.Stop();
                Logger.LogInformation("EntityRelation count {ElapsedMilliseconds}", wStopwatch.ElapsedMilliseconds);
            }
            catch (Exception wE)
            {
                Logger.LogError(wE, "Cach Entity Relation Error");
            }
        }

        private void Register()
        {
            // The subscription is by event name string, so this name must match exactly the one
            // the event is raised under.
            ModuleInfoCollection.DefaultModule.AddSupportedEvent("PELDEBEX.Client.SynchronizeEntityRelation", new EventModuleHandler(OnSynchronizeEntityRelation), false);
        }

        private EventArgs OnSynchronizeEntityRelation(string eventName,
                                                            object sender,
                                                            EventArgs args)
        {
	       // Direct cast: args of any other type throw InvalidCastException here.
	       var wSynchronizeEntityRelationArgs = (SynchronizeEntityRelationArgs)args;

            // Only Synchronize messages change the cache; other message types are ignored.
            if (wSynchronizeEntityRelationArgs.MessageType ==
                EntityRelationMessageType.Synchronize)
            {
                InternalSynchronize(sender, wSynchronizeEntityRelationArgs);
            }

            // Always returns null; no result goes back to the event source.
            return null;
        }

        /// <summary>
        /// Adds the relation to the cache only; unlike Insert it makes no server call and does no
        /// duplicate check of its own.
        /// </summary>
        private void InternalSynchronize(object sender,
                                        SynchronizeEntityRelationArgs args)
        {
            // Separate item from the one stored, used only for the event. Built before the lock
            // is taken, so a bad relation that throws leaves no lock behind.
            var wEntityRelationItem = new EntityRelationItem(args.Relation);
            m_Data.GetLock().AcquireWriterLock(10000);

            try
            {
                m_Data.GetRelations().AddRelationItem(new EntityRelationItem(args.Relation));
            }
            finally
            {
                m_Data.GetLock().ReleaseWriterLock();
            }
            // Raised after the lock is released, like the events of the other change methods.
            EntityRelationEvents.RaiseNewLink(sender, wEntityRelationItem);
        }
    }
}
