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
    /// <summary>
    /// Cache of links between business objects; reads take the reader lock of the repository's data
    /// lock, writes the writer lock, and every write reaches the server before the local cache
    /// changes.
    /// </summary>
    internal class EntityRelationRepository : IEntityRelationDB
    {
        private static readonly ILogger Logger = AppLogger.CreateLogger(typeof(EntityRelationRepository));

        private readonly IClientImpl m_ClientImpl;

        private EntityRepository m_Data;

        #region Singleton
        private EntityRelationRepository()
        {
            m_ClientImpl = ServerProvider.Server;
            Register();
        }

        private static EntityRelationRepository _instance ;

        #region Static Method
        public static EntityRelationRepository GetInstance()
        {
            // Lazy creation with no lock, so two threads arriving together can each build an
            // instance and register the sync handler twice.
            return _instance ?? (_instance = new EntityRelationRepository());
        }
        #endregion
        #endregion

        #region IEntityRelationDB Members
        public bool Contains(EntityRelationItem e)
        {
            // AcquireReaderLock throws ApplicationException after 10000 ms; it sits outside the
            // try so a timeout never reaches the release in finally.
            m_Data.GetLock().AcquireReaderLock(10000);
            try
            {
                return m_Data.GetRelations().ContainsRelation(e);
            }
            finally
            {
                m_Data.GetLock().ReleaseReaderLock();
            }
        }

        public bool IfOwnEntity(EntityType e, Guid o)
        {
            m_Data.GetLock().AcquireReaderLock(10000);
            try
            {
                // Only a Shared user type counts as not owned; any other type returns true.
                return m_Data.GetEntity(new Entity(e, o)).UserType !=
                       UserType.Shared;
            }
            finally
            {
                m_Data.GetLock().ReleaseReaderLock();
            }
        }

        public bool IfSystemEntity(EntityType e, Guid o)
        {
            return GetLinkEntity(e, o) != null;
        }

        public Entity GetLinkEntity(EntityType e, Guid o)
        {
            m_Data.GetLock().AcquireReaderLock(10000);
            try
            {
                // Left and right type are both e; the first matching owner link wins and any
                // further ones are ignored.
                Guid[] wLinkEntity = m_Data.GetRelations().GetRelatedIds(e, o, e,
                    EntityRelationType.OwnerLink);
                return wLinkEntity.Length == 0 ? null : new Entity(e, wLinkEntity[0]);
            }
            finally
            {
                m_Data.GetLock().ReleaseReaderLock();
            }
        }

        public Guid[] ListAllIds(EntityType e, Guid o, EntityType t, EntityRelationType s)
        {
            m_Data.GetLock().AcquireReaderLock(10000);
            try
            {
                return m_Data.GetRelations().GetRelatedIds(e, o, t, s);
            }
            finally
            {
                m_Data.GetLock().ReleaseReaderLock();
            }
        }

        public Entity[] ListAllEntities(EntityType e,
                                        Guid o,
                                        EntityRelationType t)
        {
            m_Data.GetLock().AcquireReaderLock(10000);
            try
            {
                return m_Data.GetRelations().GetRelatedEntities(e, o, t);
            }
            finally
            {
                m_Data.GetLock().ReleaseReaderLock();
            }
        }

        public void Insert(object sender, EntityRelationItem r)
        {
	       // Server insert runs first under the writer lock; if it throws, the cache is left
	       // unchanged and no event is raised.
	       m_Data.GetLock().AcquireWriterLock(10000);
            try
            {
                m_ClientImpl.EntityRelationDB.Insert(r.EntityRelation);
                m_Data.GetRelations().AddRelationItem(r);
            }
            finally
            {
                m_Data.GetLock().ReleaseWriterLock();
            }

            // Template-to-document links inserted through DocumentOperationHandlerProxy raise no
            // new-link event. The check compares the full type name text, so renaming or moving
            // that class silently turns the event back on.
            if (sender.GetType().ToString() ==
                "PELDEBEX.Client.Operation.Handler.DocumentOperationHandlerProxy" &&
                r.RightType == EntityType.Document && r.LeftType == EntityType.Template)
            {
                return;
            }
            // Events are raised after the lock is released so handlers can read the cache without
            // deadlocking.
            EntityRelationEvents.RaiseNewLink(sender, r);
        }

        public void DeleteRemove(object sender,
                                 EntityType l,
                                 Guid li,
                                 EntityType ri,
                                 Guid ro,
                                 EntityRelationType s)
        {
            m_Data.GetLock().AcquireWriterLock(10000);

	       // Built before the try but after the lock is taken; if the constructor throws, the
	       // writer lock is never released.
	       var wEntityRelationItem = new EntityRelationItem(l, li, ri, ro, s);
            try
            {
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

        public void DeleteRemove(object sender, EntityRelationItem r)
        {
            m_Data.GetLock().AcquireWriterLock(10000);
            // A copy of r is removed from the cache and passed to handlers, so they never receive
            // the caller's instance.
            var wEntityRelationItem = new EntityRelationItem(r.LeftType,
                                                             r.LeftId,
                                                             r.RightType,
                                                             r.RightId,
                                                             r.Type);
            try
            {
                m_ClientImpl.EntityRelationDB.Delete(r.LeftType, r.LeftId, r.RightType,
                    r.RightId, r.Type);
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
            EntityRelationItem o,
            EntityRelationItem r)
        {
            m_Data.GetLock().AcquireWriterLock(10000);
            try
            {
                m_ClientImpl.EntityRelationDB.MoveLink(o.EntityRelation, r.EntityRelation);
                // Remove then add, so a move onto an identical link still leaves it in the cache.
                m_Data.GetRelations().RemoveRelationItem(o);
                m_Data.GetRelations().AddRelationItem(r);
            }
            finally
            {
                m_Data.GetLock().ReleaseWriterLock();
            }
            // Handlers see the removal before the addition, matching the cache order.
            EntityRelationEvents.RaiseRemoveLink(sender, o);
            EntityRelationEvents.RaiseNewLink(sender, r);
        }

        /// <summary>
        /// Must be called before any lookup or Load; every member dereferences m_Data.
        /// </summary>
        public void SetRelationCache(EntityRepository d)
        {
            m_Data = d;
        }
        #endregion

        /// <summary>
        /// Fills the cache without taking the data lock, so it must finish before concurrent
        /// readers start. A bad row is logged and skipped; a failed server read leaves the cache
        /// empty.
        /// </summary>
        public void Load()
        {
            try
            {
                var wStopwatch = Stopwatch.StartNew();
                Logger.LogDebug("Cach EntityRelation start");
                var wList =
                    m_ClientImpl.EntityRelationDB.
                        ReadAllBusinessRelations(m_Data.ownerId);

                wStopwatch.Stop();
                Logger.LogInformation("Cach EntityRelation in {ElapsedMilliseconds} ms, count={Count}", wStopwatch.ElapsedMilliseconds, wList.Count);
                Logger.LogDebug("Cach EntityRelation fill start");

                wStopwatch.Restart();
                foreach (EntityRelation r in wList)
                {
                    try
                    {
                        m_Data.GetRelations().AddRelationItem(
                            new EntityRelationItem(
                                r));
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
            // Runs from the constructor, so the handler is registered once per instance.
            ModuleInfoCollection.DefaultModule.AddSupportedEvent("PELDEBEX.Client.SynchronizeEntityRelation", new EventModuleHandler(OnSynchronizeEntityRelation), false);
        }

        private EventArgs OnSynchronizeEntityRelation(string eventName,
                                                            object sender,
                                                            EventArgs args)
        {
	       // Direct cast; other argument types throw InvalidCastException here.
	       var wSynchronizeEntityRelationArgs = (SynchronizeEntityRelationArgs)args;

            if (wSynchronizeEntityRelationArgs.MessageType ==
                EntityRelationMessageType.Synchronize)
            {
                InternalSynchronize(sender, wSynchronizeEntityRelationArgs);
            }

            // This handler always returns null; it produces no reply arguments.
            return null;
        }

        private void InternalSynchronize(object sender,
                                        SynchronizeEntityRelationArgs p)
        {
            // Separate item from the one stored, used only for the event. Built before the lock
            // is taken, so a bad relation that throws leaves no lock behind.
            var wEntityRelationItem = new EntityRelationItem(p.Relation);
            m_Data.GetLock().AcquireWriterLock(10000);

            try
            {
                m_Data.GetRelations().AddRelationItem(new EntityRelationItem(p.Relation));
            }
            finally
            {
                m_Data.GetLock().ReleaseWriterLock();
            }
            EntityRelationEvents.RaiseNewLink(sender, wEntityRelationItem);
        }
    }
}
