/*
 * Keeps a client-side cache of projects, their participants and their linked business entities in
 * step with the server and with server-pushed sync events, through one shared instance. Public
 * methods send changes to _server and then mirror them into the shared EntityRepository under its
 * writer lock, or only read the cache under its reader lock. On most paths, cache events are
 * raised after the lock is released. SetCache must be called before any cache work. Load, or
 * ProjectFromName, sets the current user that the permission checks compare with. Sync messages
 * reach OnSynchronizeProject, which routes each message type to a private handler that creates,
 * removes or rewires cached projects and relations.
 */
using EntityCache;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PELDEBEX.Client.Access.Cache;
using static PELDEBEX.Client.Access.Cache.Shared;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.Default.EventArgs;
using PELDEBEX.Client.Global;
using PELDEBEX.Client.Language;
using PELDEBEX.Library.FormLibrary;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;
using PELDEBEX.ServerCluster.Server;
using PELDEBEX.Utils.Common;

namespace ProjectManagement
{
  /// <summary>
  /// Single-instance implementation of IProjectDB on top of the shared entity cache. The instance
  /// is created lazily by GetInstance, and its private constructor registers the sync-event
  /// handler.
  /// </summary>
  internal class ProjectService : BaseClass, IProjectDB
  {
    #region private fields
    /// <summary>
    /// One logger for the class. The declaring type of the running member, which is this class,
    /// names its category.
    /// </summary>
    private static readonly ILogger logger = AppLogger.CreateLogger(MethodInfo.GetCurrentMethod()?.DeclaringType);
    /// <summary>
    /// Lazily created single instance handed out by GetInstance.
    /// </summary>
    private static ProjectService _instance;

    /// <summary>
    /// Server client captured once at construction. Every server call in this class goes through
    /// it.
    /// </summary>
    private readonly IClientImpl _server;
    /// <summary>
    /// Shared cache. It is null until SetCache is called, and nearly every method dereferences it.
    /// </summary>
    private EntityRepository _cache;

    /// <summary>
    /// 当前用户
    /// </summary>
    private Entity _curEntity;
    #endregion

    #region Constructors
    /// <summary>
    /// Private, so instances come only from GetInstance. The sync handler is registered here, once
    /// per instance.
    /// </summary>
    private ProjectService()
    {
      _server = ServerProvider.Server;
      InitEvent();
    }

    /// <summary>
    /// 获取该类实例
    /// </summary>
    /// <returns></returns>
    public static ProjectService GetInstance() => _instance ?? (_instance = new ProjectService());
    #endregion

    #region Methods
    #region IProjectDB 成员
    /// <summary>
    /// Fetches the full project straight from the server. The cache is neither read nor updated.
    /// </summary>
    public ProjectLong Read(Guid projectId)
    {
      return _server.ProjectDB.Read(projectId);
    }

    /// <summary>
    /// 根据ProjectId获取Project缓存数据
    /// </summary>
    public ProjectItem ProjectFromProjectId(Guid projectId)
    {
      // Looks the project up in the cache by a Project-typed key and casts the result to
      // ProjectItem. No lock is taken here; ProjectsFromEntity calls this while it holds the
      // reader lock.
      return (ProjectItem) _cache.GetEntity(new Entity(EntityType.Project, projectId));
    }

    /// <summary>
    /// 返回缓存中存储的所有项目
    /// </summary>
    public IList<ProjectItem> LoadAllProjects()
    {
      // Returns the project items held in the cache, without taking the cache lock and without a
      // server call.
      return _cache.GetProjects().GetAllItems();
    }

    /// <summary>
    /// Lists the cached projects linked to an entity. For Default relations the entity's own Id is
    /// used. For RelateProject, a system item is matched by its SystemId and any other item by its
    /// Id. Any other relation type returns every cached project.
    /// </summary>
    public IList<ProjectItem> ProjectsFromEntity(IEntityItem e, EntityRelationType relationType)
    {
      // The reader lock, with a timeout argument of 10000, is taken before the try, so the finally
      // only releases a lock that was actually acquired.
      _cache.GetLock().AcquireReaderLock(10000);
      try
      {
        if (relationType == EntityRelationType.Default || relationType == EntityRelationType.RelateProject)
        {
          Guid[] list;
          if (relationType == EntityRelationType.Default)
            list = _cache.GetRelations().GetRelatedIds(e.EntityType, e.Id, EntityType.Project,
                                                              EntityRelationType.Default);
          else if (e.IfSystem)
            list = _cache.GetRelations().GetRelatedIds(e.EntityType, e.SystemId, EntityType.Project,
                                                              EntityRelationType.RelateProject);
          else
            list = _cache.GetRelations().GetRelatedIds(e.EntityType, e.Id, EntityType.Project,
                                                              EntityRelationType.RelateProject);

          List<ProjectItem> businessEntities = new List<ProjectItem>();
          // Ids whose project is no longer in the cache are skipped. For example, three related
          // ids where one project has left the cache give a two-item result.
          foreach (Guid projectId in list)
          {
            var entity = ProjectFromProjectId(projectId);
            if (entity != null)
              businessEntities.Add(entity);
          }
          return businessEntities.ToArray();
        }
        else
        {
          // Relation types other than Default and RelateProject do not filter at all.
          return _cache.GetProjects().GetAllItems().ToArray();
        }
      }
      finally
      {
        _cache.GetLock().ReleaseReaderLock();
      }
    }

    /// <summary>
    /// 插入项目，并返回插入后服务器端带有ProjectId的项目对象
    /// </summary>
    public ProjectLong Insert(object obj, ProjectLong project)
    {
      // Collects each relation added to the cache, so that NewLink events can be raised once the
      // lock is gone.
      ArrayList relations = new ArrayList();
      // The writer lock is held, because the project and its relations are added to the cache
      // under it.
      _cache.GetLock().AcquireWriterLock(10000);
      ProjectItem projectItem;
      ProjectLong insertedProject;
      try
      {
        // Duplicate-name check, decided by the first cached project with this name. Example:
        // saving project X named Alpha while cached project Y is also named Alpha throws
        // DuplicateName with Y's cached name. A match on X itself, or no match at all, lets the
        // insert go on.
        var nameList = _cache.FindEntities(EntityType.Project, project.Project.Name, true);
        Guid nameId = nameList.Count == 0 ? Guid.Empty : nameList[0].Id;
        if (nameId != Guid.Empty && nameId != project.Project.Id)
        {
          var name = _cache.GetEntityName(new Entity(EntityType.Project, nameId));
          throw new AccessCacheException(AccessCacheExceptionType.DuplicateName, name);
        }

        // Only Category business entities are examined. Each one is read through CategoryDB by its
        // id while the writer lock is held.
        foreach (Entity c in project.BusinessEntities)
        {
          if (c.EntityType == EntityType.Category)
          {
            //对于节点项目需要增加节点共享用户
            Guid id = c.Id;
            CategoryLong categoryLong = CategoryDB.Read(id);
            // With several Category entities, the users of each one that has shared users are
            // added to SharedToUsers. The login user is dropped from the list and the category
            // owner is added when it is someone else. Example: shared {A, Me} with owner B gives
            // [A, B].
            if (categoryLong.SharedToUsers.Count > 0)
            {
              List<Guid> arrUserId = categoryLong.SharedToUsers.Where(p => p != Global.LoginUserId).ToList();
              if (categoryLong.Category.OwnerId != Global.LoginUserId)
                arrUserId.Add(categoryLong.Category.OwnerId);
              // Union keeps each user once, so a user shared by more than one category is not
              // repeated.
              project.SharedToUsers = project.SharedToUsers.Union(arrUserId).ToArray();
            }
          }
        }

        // The server returns the stored project with its final Id. Everything cached below uses
        // that Id, not the one passed in.
        insertedProject = _server.ProjectDB.Insert(project);
        Entity key = new Entity(EntityType.Project, insertedProject.Project.Id);
        // The cache entry is built from a fresh server read, not from the returned ProjectLong.
        projectItem = (ProjectItem) CommonDB.GetItemFromServer(key);
        _cache.GetProjects().Insert(insertedProject.Project.Id, projectItem);
        // Business entities are linked to the new project with Default relations.
        foreach (Entity entity in project.BusinessEntities)
        {
          EntityRelationItem entityRelationItem = new EntityRelationItem(EntityType.Project, insertedProject.Project.Id,
                                                                         entity.EntityType, entity.Id,
                                                                         EntityRelationType.Default);
          _cache.GetRelations().AddRelationItem(entityRelationItem);
          relations.Add(entityRelationItem);
        }

        // Member entities are linked with RelateProject relations, the type that
        // FindProjectParticipants reads.
        foreach (Entity entity in project.MemberEntities)
        {
          EntityRelationItem entityRelationItem = new EntityRelationItem(EntityType.Project, insertedProject.Project.Id,
                                                                         entity.EntityType, entity.Id,
                                                                         EntityRelationType.RelateProject);
          _cache.GetRelations().AddRelationItem(entityRelationItem);
          relations.Add(entityRelationItem);
        }
      }
      finally
      {
        _cache.GetLock().ReleaseWriterLock();
      }
      // Events fire after the writer lock is released, so handlers that take the cache lock cannot
      // deadlock against it. They get clones, so handlers never touch the cached instances.
      EntityItemEvents.RaiseAddEntityItem(this, projectItem.Clone(), null);
      foreach (EntityRelationItem item in relations)
      {
        EntityRelationEvents.RaiseNewLink(obj, item.Clone());
      }
      // The caller gets the server's copy, not the cached item.
      return insertedProject;
    }

    /// <summary>
    /// 修改项目
    /// </summary>
    public void Update(object obj, ProjectLong project)
    {
      // The server is updated first, so if that call throws, the cache is left untouched. The
      // cached item is then patched field by field rather than replaced.
      _server.ProjectDB.Update(project);
      Guid id = project.Project.Id;
      _cache.GetLock().AcquireWriterLock(10000);
      try
      {
        // GetItem is cast straight to ProjectItem, so the project is expected to be in the cache
        // already.
        ProjectItem projectItem = (ProjectItem)_cache.GetProjects().GetItem(id);
        projectItem.OwnerId = project.Project.OwnerId;
        projectItem.AllowEditStatus = project.Project.AllowEditStatus;
        projectItem.AllowEditPercentComplete = project.Project.AllowEditPercentComplete;
        projectItem.AllowEditAll = project.Project.AllowEditAll;
        projectItem.AllowItemPanels = project.Project.AllowItemPanels;
        projectItem.ProjectName = project.Project.Name;
        projectItem.StartDate = project.Project.StartDate;
        projectItem.DueDate = project.Project.DueDate;
        projectItem.Status = project.Project.Status;
        projectItem.PercentComplete = project.Project.PercentComplete;
        projectItem.Priority = project.Project.Priority;
        projectItem.TypeId = project.Project.TypeId;
        // With an empty TypeId the icon is left as it was. Otherwise the type must exist in
        // ProjectGlobal.ProjectTypes, because First throws InvalidOperationException when nothing
        // matches. Such an exception comes after the fields above have already been changed.
        if (project.Project.TypeId != Guid.Empty)
        {
          var projectType = ProjectGlobal.ProjectTypes.First(e => e.Id == project.Project.TypeId);
          projectItem.IconIndex = projectType.IconIndex;
        }
      }
      finally
      {
        _cache.GetLock().ReleaseWriterLock();
      }
    }

    /// <summary>
    /// 启停用项目
    /// </summary>
    public void EnableDisable(object obj, IList<Guid> projectIdList, bool isDisable)
    {
      // Enabling or disabling goes only to the server. No cached item is changed and no event is
      // raised here.
      _server.ProjectDB.SetDisable(projectIdList, isDisable);
    }

    /// <summary>
    /// 删除项目
    /// </summary>
    public void Delete(object obj, Guid projectId)
    {
      // The server delete runs under the reader lock. This method removes nothing from the cache
      // and raises no event.
      _cache.GetLock().AcquireReaderLock(10000);
      try
      {
        _server.ProjectDB.Delete(projectId);
      }
      finally
      {
        _cache.GetLock().ReleaseReaderLock();
      }
    }

    /// <summary>
    /// Collects the cached items linked to a project by RelateProject relations, keeping only the
    /// requested entity type. An item already collected is not added again, so two relations that
    /// resolve to the same item give one entry.
    /// </summary>
    public IEntityItem[] FindProjectParticipants(Guid projectId, EntityType entityType)
    {
      List<IEntityItem> entityList = new List<IEntityItem>();
      _cache.GetLock().AcquireReaderLock(10000);
      try
      {
        foreach (
          Entity entity in
            _cache.GetRelations().GetRelatedEntities(EntityType.Project, projectId,
                                                       EntityRelationType.RelateProject))
        {
          if (entity.EntityType == entityType)
          {
            var entityItem = _cache.GetEntity(entity);
            if (!entityList.Contains(entityItem))
              entityList.Add(entityItem);
          }
        }
      }
      finally
      {
        _cache.GetLock().ReleaseReaderLock();
      }
      // The array is built after the lock is released. It holds the cached item instances, not
      // clones.
      return entityList.ToArray();
    }

    /// <summary>
    /// 将 projectOption 的联系人移到 toOption
    /// </summary>
    public void MoveProjectParticipant(ProjectItem projectOption, ProjectItem toOption, IEntityItem eItem,
                                        bool sendNotifyEmail)
    {
      // Permission check against the target project: its owner must be the current user, or it
      // must share participants. _curEntity is set by Load or ProjectFromName, so one of them must
      // have run first.
      if (toOption.OwnerId != _curEntity.Id && !toOption.ShareProjectParticipants)
      {
        throw new AccessCacheException(AccessCacheExceptionType.ProjectAuthorIsNotCurrentUser);
      }
      _cache.GetLock().AcquireWriterLock(10000);
      try
      {
        // A system item is sent by its SystemId and any other item by its Id. The participant
        // methods below build their keys the same way.
        Entity participantEntity = new Entity(eItem.EntityType, eItem.IfSystem ? eItem.SystemId : eItem.Id);
        ProjectParticipant participant = new ProjectParticipant(projectOption.ProjectId, participantEntity, Guid.Empty) { SendNotification = sendNotifyEmail };
        Project sourceProject = new Project { Id = projectOption.ProjectId, OwnerId = projectOption.OwnerId, Name = projectOption.Name };
        Project targetProject = new Project { Id = toOption.ProjectId, OwnerId = toOption.OwnerId, Name = toOption.Name };
        // Only the server moves the participant. The cache is not changed here, although the
        // writer lock is held for the call.
        _server.ProjectDB.MoveParticipants(sourceProject, targetProject, new List<ProjectParticipant> { participant });
      }
      finally
      {
        _cache.GetLock().ReleaseWriterLock();
      }
    }

    /// <summary>
    /// Adds several entities to a project in one server call. This is allowed for the project
    /// owner, or when the project allows editing by all. The cache is not changed here.
    /// </summary>
    public void InsertProjectParticipants(ProjectItem projectItem, IList<IEntityItem> entityList, bool sendNotifyEmail)
    {
      if (projectItem.OwnerId != _curEntity.Id && !projectItem.AllowEditAll)
      {
        throw new AccessCacheException(AccessCacheExceptionType.ProjectAuthorIsNotCurrentUser);
      }
      _cache.GetLock().AcquireWriterLock(10000);
      try
      {
        // One participant is built per entity, and all share the same notification flag.
        var list = new List<ProjectParticipant>();
        foreach (var item in entityList)
        {
          var entity = new Entity(item.EntityType, item.IfSystem ? item.SystemId : item.Id);
          var participant = new ProjectParticipant(projectItem.ProjectId, entity, Guid.Empty) { SendNotification = sendNotifyEmail };
          list.Add(participant);
        }
        Project targetProject = new Project { Id = projectItem.ProjectId, OwnerId = projectItem.OwnerId, Name = projectItem.Name };
        _server.ProjectDB.InsertParticipants(targetProject, list);
      }
      finally
      {
        _cache.GetLock().ReleaseWriterLock();
      }
    }

    /// <summary>
    /// Single-entity form of InsertProjectParticipants, with the same permission rule and the same
    /// key choice.
    /// </summary>
    public void InsertProjectParticipant(ProjectItem projectItem, IEntityItem entityItem, bool sendNotifyEmail)
    {
      if (projectItem.OwnerId != _curEntity.Id && !projectItem.AllowEditAll)
      {
        throw new AccessCacheException(AccessCacheExceptionType.ProjectAuthorIsNotCurrentUser);
      }
      _cache.GetLock().AcquireWriterLock(10000);
      try
      {
        var entity = new Entity(entityItem.EntityType, entityItem.IfSystem ? entityItem.SystemId : entityItem.Id);
        var participant = new ProjectParticipant(projectItem.ProjectId, entity, Guid.Empty) { SendNotification = sendNotifyEmail };
        Project targetProject = new Project { Id = projectItem.ProjectId, OwnerId = projectItem.OwnerId, Name = projectItem.Name };
        _server.ProjectDB.InsertParticipants(targetProject, new List<ProjectParticipant> { participant });
      }
      finally
      {
        _cache.GetLock().ReleaseWriterLock();
      }
    }

    /// <summary>
    /// 从项目中移除联系人
    /// </summary>
    public void RemoveProjectParticipant(ProjectItem projectItem, IEntityItem entityItem)
    {
      if (projectItem.OwnerId != _curEntity.Id && !projectItem.AllowEditAll)
      {
        throw new AccessCacheException(AccessCacheExceptionType.ProjectAuthorIsNotCurrentUser);
      }
      // The owner user is fetched from the server before the lock, so that the owner's own contact
      // can be refused. Only a system item is compared, by SystemId against the owner's ContactId.
      // A non-system item always passes this check.
      var owner = _server.UserDB.UserFromUserId(projectItem.OwnerId);
      if (entityItem.IfSystem && entityItem.SystemId == owner.ContactId)
      {
        throw new AccessCacheException(AccessCacheExceptionType.MemberIsOwner);
      }
      _cache.GetLock().AcquireWriterLock(10000);
      try
      {
        var entity = new Entity(entityItem.EntityType, entityItem.IfSystem ? entityItem.SystemId : entityItem.Id);
        var participant = new ProjectParticipant(projectItem.ProjectId, entity, Guid.Empty);
        Project targetProject = new Project { Id = projectItem.ProjectId, OwnerId = projectItem.OwnerId, Name = projectItem.Name };
        _server.ProjectDB.RemoveParticipants(targetProject, new List<ProjectParticipant> { participant });
      }
      finally
      {
        _cache.GetLock().ReleaseWriterLock();
      }
    }

    public bool GetSendNotifyEmail()
    {
      return _server.ProjectDB.GetSendNotifyEmail();
    }

    /// <summary>
    /// Moves a project from one entity to another on the server, and may hand ownership to the
    /// target. The permission rule is the same as for adding participants.
    /// </summary>
    public void MoveProject(ProjectItem projectItem, IEntityItem fromOption, IEntityItem toOption, bool sendNotifyEmail)
    {
      if (projectItem.OwnerId != _curEntity.Id && !projectItem.AllowEditAll)
      {
        throw new AccessCacheException(AccessCacheExceptionType.ProjectAuthorIsNotCurrentUser);
      }
      var owner = _server.UserDB.UserFromUserId(projectItem.OwnerId);
      // Throws MemberIsOwner when the source's SystemId is the owner's contact and the target is
      // not a system item. So the owner's contact can only move onto another system item. The
      // source's IfSystem is not tested in this check.
      if (!toOption.IfSystem && fromOption.SystemId == owner.ContactId)
      {
        throw new AccessCacheException(AccessCacheExceptionType.MemberIsOwner);
      }
      _cache.GetLock().AcquireWriterLock(10000);
      try
      {
        // Moving the owner's contact to another system contact hands over ownership. OwnerId is
        // changed on the item only after the server call succeeds.
        var ownerId = projectItem.OwnerId;
        // Example: the owner's contact is C. Moving from a system item with SystemId C to a system
        // item with SystemId D looks up the user for D, say U, and the project goes to the server
        // with OwnerId U. Any other move keeps the current OwnerId.
        if (fromOption.IfSystem && fromOption.SystemId == owner.ContactId && toOption.IfSystem)
        {
          var memberUser = _server.UserDB.UserFromContactId(toOption.SystemId);
          ownerId = memberUser.Id;
        }
        Entity sourceEntity = new Entity(fromOption.EntityType, fromOption.IfSystem ? fromOption.SystemId : fromOption.Id);
        ProjectParticipant sourceParticipant = new ProjectParticipant(projectItem.ProjectId, sourceEntity, Guid.Empty) { SendNotification = sendNotifyEmail };
        Project project = new Project { Id = projectItem.ProjectId, OwnerId = ownerId, Name = projectItem.Name };
        Entity targetEntity = new Entity(toOption.EntityType, toOption.IfSystem ? toOption.SystemId : toOption.Id);
        // Unlike the source participant, the target participant carries no notification flag.
        ProjectParticipant targetParticipant = new ProjectParticipant(projectItem.ProjectId, targetEntity, Guid.Empty);
        _server.ProjectDB.MoveProject(project, sourceParticipant, targetParticipant);
        projectItem.OwnerId = ownerId;
      }
      finally
      {
        _cache.GetLock().ReleaseWriterLock();
      }
    }

    /// <summary>
    /// 从Entity移动到Entity
    /// </summary>
    public void MoveParticipantFromEntity(object obj, ProjectItem projectItem, IEntityItem entityItem, IEntityItem relateEntityItem, bool sendNotifyEmail)
    {
      // Moves a participant out of the project onto another entity on the server. It then drops
      // from the cache the Default relation between relateEntityItem and the participant key,
      // which is the SystemId for system items. RemoveLink is raised inside the writer lock, with
      // the same relation object that was passed to RemoveRelationItem.
      if (projectItem.OwnerId != _curEntity.Id && !projectItem.AllowEditAll)
      {
        throw new AccessCacheException(AccessCacheExceptionType.ProjectAuthorIsNotCurrentUser);
      }
      _cache.GetLock().AcquireWriterLock(10000);
      try
      {
        Entity participantEntity = new Entity(entityItem.EntityType, entityItem.IfSystem ? entityItem.SystemId : entityItem.Id);
        ProjectParticipant participant = new ProjectParticipant(projectItem.ProjectId, participantEntity, Guid.Empty) { SendNotification = sendNotifyEmail };
        EntityRelation newRelation = new EntityRelation(relateEntityItem.EntityType, relateEntityItem.Id, participantEntity.EntityType, participantEntity.Id, EntityRelationType.Default);
        _server.ProjectDB.MoveParticipantFromEntity(projectItem.ProjectId, participant, newRelation);
        EntityRelationItem relationItem = new EntityRelationItem(newRelation);
        _cache.GetRelations().RemoveRelationItem(relationItem);
        EntityRelationEvents.RaiseRemoveLink(obj, relationItem);
      }
      finally
      {
        _cache.GetLock().ReleaseWriterLock();
      }
    }

    /// <summary>
    /// 从Project移动到Entity
    /// </summary>
    public void MoveParticipantFromProject(object obj, ProjectItem projectItem, IEntityItem entityItem, IEntityItem relateEntityItem, bool sendNotifyEmail)
    {
      // The server moves the participant from the project onto relateEntityItem, the opposite
      // direction of MoveParticipantFromEntity. The owner's contact and the current user's contact
      // are refused, and both of these checks apply only to system items.
      if (projectItem.OwnerId != _curEntity.Id && !projectItem.AllowEditAll)
      {
        throw new AccessCacheException(AccessCacheExceptionType.ProjectAuthorIsNotCurrentUser);
      }
      var owner = _server.UserDB.UserFromUserId(projectItem.OwnerId);
      if (entityItem.IfSystem && entityItem.SystemId == owner.ContactId)
      {
        throw new AccessCacheException(AccessCacheExceptionType.MemberIsOwner);
      }
      if (entityItem.IfSystem && entityItem.SystemId == _cache.currentContactId)
      {
        throw new AccessCacheException(AccessCacheExceptionType.MemberIsCurrentUser);
      }
      _cache.GetLock().AcquireWriterLock(10000);
      try
      {
        Entity entity = new Entity(entityItem.EntityType, entityItem.IfSystem ? entityItem.SystemId : entityItem.Id);
        ProjectParticipant participant = new ProjectParticipant(projectItem.ProjectId, entity, Guid.Empty);
        Project targetProject = new Project { Id = projectItem.ProjectId, OwnerId = projectItem.OwnerId, Name = projectItem.Name };
        // The new Default relation is keyed by entityItem.Id for every item, system or not.
        EntityRelation newRelation = new EntityRelation(relateEntityItem.EntityType, relateEntityItem.Id, entityItem.EntityType, entityItem.Id, EntityRelationType.Default);
        _server.ProjectDB.MoveProjectParticipantFromProject(targetProject.Id, participant, newRelation);
        EntityRelationItem relationItem = new EntityRelationItem(newRelation);
        // The relation is added to the cache and announced inside the writer lock, without a
        // clone.
        _cache.GetRelations().AddRelationItem(relationItem);
        EntityRelationEvents.RaiseNewLink(obj, relationItem);
      }
      finally
      {
        _cache.GetLock().ReleaseWriterLock();
      }
    }

    /// <summary>
    /// Returns the id of the first cached project whose name equals oldName under ordinal,
    /// case-sensitive string equality. It returns Guid.Empty when nothing matches or an outer error
    /// is logged. It also sets _curEntity to the cache owner, as Load does. No cache lock is taken.
    /// </summary>
    public Guid ProjectFromName(string oldName)
    {
      try
      {
        _curEntity = new Entity(EntityType.User, _cache.ownerId);
        foreach (var projectItem in _cache.GetProjects().GetAllItems())
        {
          try
          {
            // An exception on one item is logged, and the scan continues with the next item.
            if (projectItem.ProjectName == oldName)
              return projectItem.ProjectId;
          }
          catch (Exception ex)
          {
            logger.LogError(ex, "ProjectFromName Failed: {oldName}", oldName);
          }
        }
      }
      catch (Exception ex)
      {
        logger.LogError(ex, "ProjectFromName Failed: {oldName}", oldName);
      }
      return Guid.Empty;
    }

    #endregion

    #region private methods

    #region 缓存事件处理
    /// <summary>
    /// Handler for the project sync event, routing each message type to one private handler; those
    /// handlers raise their own cache events. For every type except RefreshProjectParticipants, a
    /// non-null ExceptionMessage is shown in a warning box instead and the cache is left alone.
    /// Unlisted types do nothing, and the return value is always null.
    /// </summary>
    private EventArgs OnSynchronizeProject(string module, object sender, EventArgs args)
    {
      var e = (SynchronizeProjectArgs)args;
      // Get and Unshare both add the project to the cache.
      if (e.ProjectMessageType == ProjectMessageType.Get || e.ProjectMessageType == ProjectMessageType.Unshare)
      {
        if (e.ExceptionMessage != null)
        {
          PELDEBEXMessageBox.Show(string.Format(LanguageService.GetString(LanguageConstStrings.LOAD_PROJECT_EXCEPTION), e.Project.Name, e.ExceptionMessage),
                             LanguageService.GetString(LanguageConstStrings.MESSAGE_TOOL_PROMPT),
                             MessageBoxButtons.OK,
                             MessageBoxIcon.Exclamation);
        }
        else
        {
          CreateProjectFrom(e.Project.Id, e.AllProjectParticipants, e.BusinessEntities);
        }
      }
      else if (e.ProjectMessageType == ProjectMessageType.Share || e.ProjectMessageType == ProjectMessageType.UnsubscribeShare || e.ProjectMessageType == ProjectMessageType.Publish)
      {
        if (e.ExceptionMessage != null)
        {
          PELDEBEXMessageBox.Show(string.Format(LanguageService.GetString(LanguageConstStrings.SUBSCRIPT_PROJECT_EXCEPTION), e.Project.Name, e.ExceptionMessage),
                             LanguageService.GetString(LanguageConstStrings.MESSAGE_TOOL_PROMPT),
                             MessageBoxButtons.OK,
                             MessageBoxIcon.Exclamation);
        }
        else
        {
          // Share, UnsubscribeShare and Publish all remove the project and its links from the
          // cache.
          DeleteProject(e.Project.Id, e.AllProjectParticipants, e.BusinessEntities);
        }
      }
      else if (e.ProjectMessageType == ProjectMessageType.Subscribe)
      {
        if (e.ExceptionMessage != null)
        {
          PELDEBEXMessageBox.Show(string.Format(LanguageService.GetString(LanguageConstStrings.SUBSCRIPT_PROJECT_EXCEPTION), e.Project.Name, e.ExceptionMessage),
                             LanguageService.GetString(LanguageConstStrings.MESSAGE_TOOL_PROMPT),
                             MessageBoxButtons.OK,
                             MessageBoxIcon.Exclamation);
        }
        else
        {
          // Subscribe fills in the project and its participants.
          OnProjectSubscribeComplete(e.Project.Id, e.AllProjectParticipants);
        }
      }
      else if (e.ProjectMessageType == ProjectMessageType.getall)
      {
        if (e.ExceptionMessage != null)
        {
          PELDEBEXMessageBox.Show(string.Format(LanguageService.GetString(LanguageConstStrings.LOAD_PROJECT_EXCEPTION), e.Project.Name, e.ExceptionMessage),
                             LanguageService.GetString(LanguageConstStrings.MESSAGE_TOOL_PROMPT),
                             MessageBoxButtons.OK,
                             MessageBoxIcon.Exclamation);
        }
        else
        {
          // getall passes only the changed participants, not the full list, and their links are
          // removed.
          OnProjectGetUserComplete(e.Project.Id, e.ChangedProjectParticipants);
        }
      }
      else if (e.ProjectMessageType == ProjectMessageType.RefreshProjectParticipants)
      {
        // RefreshProjectParticipants goes straight to the link rebuild without looking at
        // ExceptionMessage.
        ChangeEntityRelation(e.Project.Id, e.AllProjectParticipants);
      }
      return null;
    }

    /// <summary>
    /// Adds a project pushed by the server: the item itself, its participant links, any participant
    /// contacts or companies not yet cached, and its business links. Events for these are raised
    /// after the writer lock is released, using clones.
    /// </summary>
    private void CreateProjectFrom(Guid id, IEnumerable<ProjectParticipant> pars, IEnumerable<Entity> businessEntities)
    {
      IEntityItem project = null;
      var businessEntityRelationToCache = new List<EntityRelationItem>();
      _cache.GetLock().AcquireWriterLock(10000);
      try
      {
        var projectEntity = new Entity(EntityType.Project, id);

        //判断共享项目下载记录是否已经存在，如果已经存在则不用继续
        project = _cache.GetEntity(projectEntity);
        // Returning from inside the try still releases the lock through finally. It also skips
        // every event below.
        if (project != null)
          return;

        project = CommonDB.GetItemFromServer(projectEntity);
        _cache.AddEntity(project);
        //加载参与者
        var contactIds = new List<Guid>();
        var companyIds = new List<Guid>();
        foreach (var par in pars)
        {
          if (_cache.GetEntity(par.ParticipantEntity) == null)
          {
            if (par.ParticipantEntity.EntityType == EntityType.Contact)
            {
              if (!contactIds.Contains(par.ParticipantEntity.Id))
                contactIds.Add(par.ParticipantEntity.Id);
            }
            else if (par.ParticipantEntity.EntityType == EntityType.Company)
            {
              if (!companyIds.Contains(par.ParticipantEntity.Id))
                companyIds.Add(par.ParticipantEntity.Id);
            }
          }
          // Here the participant link always uses ParticipantEntity, whatever the participant
          // type. It is added only if the cache does not hold it yet.
          var relation = new EntityRelationItem(EntityType.Project, par.ProjectId, par.ParticipantEntity.EntityType, par.ParticipantEntity.Id, EntityRelationType.RelateProject);
          if (_cache.GetRelations().ContainsRelation(relation) == false)
          {
            _cache.GetRelations().AddRelationItem(relation);
            businessEntityRelationToCache.Add(relation);
          }
        }
        //加载联系人和企业
        if (contactIds.Count > 0)
        {
          var contacts = _server.ContactDB.ContactFromIds(contactIds);
          foreach (var contact in contacts)
          {
            _cache.AddEntity(new ContactItem(contact));
          }
        }
        if (companyIds.Count > 0)
        {
          var companies = _server.CompanyDB.CompanyFromIds(companyIds);
          foreach (var company in companies)
          {
            _cache.AddEntity(new CompanyItem(company));
          }
        }
        //加载业务数据关系
        foreach (var entity in businessEntities)
        {
          // Business links are added without a containment check, unlike the participant links
          // above.
          EntityRelationItem businessRelation = new EntityRelationItem(EntityType.Project, id, entity.EntityType, entity.Id, EntityRelationType.Default);
          _cache.GetRelations().AddRelationItem(businessRelation);
          businessEntityRelationToCache.Add(businessRelation);
        }
      }
      finally
      {
        _cache.GetLock().ReleaseWriterLock();
      }
      if (project != null)
        EntityItemEvents.RaiseAddEntityItem(this, project.Clone(), null);
      foreach (EntityRelationItem entityRelationItem in businessEntityRelationToCache)
      {
        EntityRelationEvents.RaiseNewLink(this, entityRelationItem.Clone());
      }
    }

    /// <summary>
    /// Removes a project the user no longer receives: its participant links, its business links and
    /// the project item, all under one writer lock. It then raises RemoveLink for each link and
    /// RemoveEntityItem for the project.
    /// </summary>
    private void DeleteProject(Guid id, IEnumerable<ProjectParticipant> projectParticipants, IEnumerable<Entity> businessEntities)
    {
      ProjectItem project;
      var relationshipToRemove = new List<EntityRelationItem>();
      _cache.GetLock().AcquireWriterLock(10000);
      try
      {
        foreach (var par in projectParticipants)
        {
          EntityRelationItem relation;
          // A User participant is linked by its ParticipantEntity and any other type by its
          // LinkEntity. OnProjectSubscribeComplete, OnProjectGetUserComplete and
          // ChangeEntityRelation use the same rule.
          if (par.ParticipantType == UserEntityType.User)
            relation = new EntityRelationItem(EntityType.Project, id, par.ParticipantEntity.EntityType, par.ParticipantEntity.Id, EntityRelationType.RelateProject);
          else
            relation = new EntityRelationItem(EntityType.Project, id, par.LinkEntity.EntityType, par.LinkEntity.Id, EntityRelationType.RelateProject);
          _cache.GetRelations().RemoveRelationItem(relation);
          // Every relation built here is reported as removed, whether or not the cache held it.
          relationshipToRemove.Add(relation);
        }
        foreach (var entity in businessEntities)
        {
          var businessRelation = new EntityRelationItem(EntityType.Project, id, entity.EntityType, entity.Id, EntityRelationType.Default);
          _cache.GetRelations().RemoveRelationItem(businessRelation);
          relationshipToRemove.Add(businessRelation);
        }
        // The item is read before removal so that it can be passed to the event.
        project = (ProjectItem)_cache.GetProjects().GetItem(id);
        _cache.GetProjects().Remove(id);
      }
      finally
      {
        _cache.GetLock().ReleaseWriterLock();
      }
      // These events pass the locally built relation objects, not clones.
      foreach (var entityRelationItem in relationshipToRemove)
      {
        EntityRelationEvents.RaiseRemoveLink(this, entityRelationItem);
      }
      // The item event is raised only when the earlier lookup returned an item.
      if (project != null)
        EntityItemEvents.RaiseRemoveEntityItem(this, project, project);
    }

    /// <summary>
    /// Completes a subscription. It caches the project if it is missing, links each participant
    /// with RelateProject, and fetches participant contacts and companies not yet cached. Only
    /// NewLink events are raised; a project fetched here gets no add event.
    /// </summary>
    private void OnProjectSubscribeComplete(Guid id, IEnumerable<ProjectParticipant> pars)
    {
      var relations = new List<EntityRelationItem>();
      _cache.GetLock().AcquireWriterLock(10000);
      try
      {
        var projectEntity = new Entity(EntityType.Project, id);
        if (_cache.GetEntity(projectEntity) == null)
        {
          IEntityItem project = CommonDB.GetItemFromServer(projectEntity);
          _cache.AddEntity(project);
        }
        var contactIds = new List<Guid>();
        var companyIds = new List<Guid>();
        foreach (var par in pars)
        {
          // A participant is fetched only if it is User-type, its OwnerId differs from the cache
          // owner entity's Id, and it is not cached yet.
          if (par.ParticipantType == UserEntityType.User && par.OwnerId != _cache.GetOwnerEntity().Id && _cache.GetEntity(par.ParticipantEntity) == null)
          {
            if (par.ParticipantEntity.EntityType == EntityType.Contact)
            {
              if (!contactIds.Contains(par.ParticipantEntity.Id))
                contactIds.Add(par.ParticipantEntity.Id);
            }
            else if (par.ParticipantEntity.EntityType == EntityType.Company)
            {
              if (!companyIds.Contains(par.ParticipantEntity.Id))
                companyIds.Add(par.ParticipantEntity.Id);
            }
          }
          EntityRelationItem relation;
          if (par.ParticipantType == UserEntityType.User)
            relation = new EntityRelationItem(EntityType.Project, par.ProjectId, par.ParticipantEntity.EntityType, par.ParticipantEntity.Id, EntityRelationType.RelateProject);
          else
            relation = new EntityRelationItem(EntityType.Project, par.ProjectId, par.LinkEntity.EntityType, par.LinkEntity.Id, EntityRelationType.RelateProject);
          // Existing links are left as they are and raise no event, so only new links are
          // announced.
          if (_cache.GetRelations().ContainsRelation(relation) == false)
          {
            _cache.GetRelations().AddRelationItem(relation);
            relations.Add(relation);
          }
        }
        if (contactIds.Count > 0)
        {
          var contacts = _server.ContactDB.ContactFromIds(contactIds);
          foreach (var contact in contacts)
          {
            _cache.AddEntity(new ContactItem(contact));
          }
        }
        if (companyIds.Count > 0)
        {
          var companies = _server.CompanyDB.CompanyFromIds(companyIds);
          foreach (var company in companies)
          {
            _cache.AddEntity(new CompanyItem(company));
          }
        }
      }
      finally
      {
        _cache.GetLock().ReleaseWriterLock();
      }
      foreach (EntityRelationItem relation in relations)
      {
        EntityRelationEvents.RaiseNewLink(this, relation.Clone());
      }
    }

    /// <summary>
    /// Handles a participant-change message by removing the changed participants' links that the
    /// cache holds. If any changed participant is the cache owner, every remaining RelateProject
    /// link of the project is removed too. RemoveLink events follow the release of the lock.
    /// </summary>
    private void OnProjectGetUserComplete(Guid id, IEnumerable<ProjectParticipant> pars)
    {
      var relations = new List<EntityRelationItem>();
      _cache.GetLock().AcquireWriterLock(10000);
      try
      {
        bool isOwner = false;
        EntityRelationItem relation;
        foreach (var par in pars)
        {
          // isOwner is set on the first participant that the cache reports as its owner, and stays
          // set.
          if (!isOwner && _cache.IsOwner(par.ParticipantEntity))
          {
            isOwner = true;
          }
          if (par.ParticipantType == UserEntityType.User)
            relation = new EntityRelationItem(EntityType.Project, par.ProjectId, par.ParticipantEntity.EntityType, par.ParticipantEntity.Id, EntityRelationType.RelateProject);
          else
            relation = new EntityRelationItem(EntityType.Project, par.ProjectId, par.LinkEntity.EntityType, par.LinkEntity.Id, EntityRelationType.RelateProject);
          // Links the cache does not hold are skipped and raise no event.
          if (_cache.GetRelations().ContainsRelation(relation))
          {
            _cache.GetRelations().RemoveRelationItem(relation);
            relations.Add(relation);
          }
        }
        if (isOwner)
        {
          foreach (var entity in _cache.GetRelations().GetRelatedEntities(EntityType.Project, id, EntityRelationType.RelateProject))
          {
            // The key is rebuilt from the resolved item: a system item by its SystemId, any other
            // item by its Id.
            var entityItem = CommonDB.GetEntityItem(entity);
            if (entityItem.IfSystem)
            {
              relation = new EntityRelationItem(EntityType.Project, id, entityItem.EntityType, entityItem.SystemId, EntityRelationType.RelateProject);
            }
            else
            {
              relation = new EntityRelationItem(EntityType.Project, id, entityItem.EntityType, entityItem.Id, EntityRelationType.RelateProject);
            }
            _cache.GetRelations().RemoveRelationItem(relation);
            relations.Add(relation);
          }
        }
      }
      finally
      {
        _cache.GetLock().ReleaseWriterLock();
      }
      foreach (EntityRelationItem relation in relations)
      {
        EntityRelationEvents.RaiseRemoveLink(this, relation);
      }
    }

    /// <summary>
    /// Rebuilds a cached project's participant links from the full participant list. When the
    /// project is not cached, nothing happens and no event is raised. Otherwise the item is
    /// refreshed from the server, and its current RelateProject links are compared with the list.
    /// </summary>
    private void ChangeEntityRelation(Guid projectId, IEnumerable<ProjectParticipant> pars)
    {
      var relationshipToAdd = new List<EntityRelationItem>();
      var relationshipToRemove = new List<EntityRelationItem>();
      ProjectItem project;
      _cache.GetLock().AcquireWriterLock(10000);
      try
      {
        var projectEntity = new Entity(EntityType.Project, projectId);
        if (_cache.GetEntity(projectEntity) == null)
        {
          return;
        }
        project = (ProjectItem)CommonDB.GetItemFromServer(projectEntity);
        _cache.UpdateEntity(project);

        // oldList starts as every current link. Keys found in pars are struck from it, so whatever
        // remains at the end is removed.
        var oldList = new List<Entity>(_cache.GetRelations().GetRelatedEntities(EntityType.Project, projectId, EntityRelationType.RelateProject));
        foreach (var par in pars)
        {
          Entity key;
          if (par.ParticipantType == UserEntityType.User)
          {
            key = new Entity(par.ParticipantEntity.EntityType, par.ParticipantEntity.Id);
          }
          else
          {
            key = new Entity(par.LinkEntity.EntityType, par.LinkEntity.Id);
          }
          // The permission test uses the freshly fetched project. When it fails, no key is kept
          // and every old link is removed. Example: old links {A, B} and incoming {B, C}. With
          // permission, A is removed and C is added. Without it, A and B are removed and nothing
          // is added.
          if (project.ShareProjectParticipants || project.AllowEditAll || project.OwnerId == Global.LoginUserId)
          {
            if (oldList.Contains(key))
            {
              oldList.Remove(key);
            }
            else
            {
              var relation = new EntityRelationItem(EntityType.Project, projectId, key.EntityType, key.Id, EntityRelationType.RelateProject);
              relationshipToAdd.Add(relation);
            }
          }
        }
        foreach (var key in oldList)
        {
          var relation = new EntityRelationItem(EntityType.Project, projectId, key.EntityType, key.Id, EntityRelationType.RelateProject);
          relationshipToRemove.Add(relation);
        }

        // Removals are applied to the cache before additions.
        foreach (var entityRelationItem in relationshipToRemove)
        {
          _cache.GetRelations().RemoveRelationItem(entityRelationItem);
        }
        foreach (var entityRelationItem in relationshipToAdd)
        {
          _cache.GetRelations().AddRelationItem(entityRelationItem);
        }
      }
      finally
      {
        _cache.GetLock().ReleaseWriterLock();
      }
      // Events use clones and come after the lock: first the item update, then the removals, then
      // the additions.
      EntityItemEvents.RaiseUpdateEntityItem(this, project.Clone());
      foreach (var entityRelationItem in relationshipToRemove)
      {
        EntityRelationEvents.RaiseRemoveLink(this, entityRelationItem.Clone());
      }
      foreach (var entityRelationItem in relationshipToAdd)
      {
        EntityRelationEvents.RaiseNewLink(this, entityRelationItem.Clone());
      }
    }
    #endregion

    #region 事件处理
    /// <summary>
    /// Registers OnSynchronizeProject for the project sync event on the default module. It is
    /// called from the constructor.
    /// </summary>
    private void InitEvent()
    {
      ModuleInfoCollection.DefaultModule.AddSupportedEvent(EventConstString.EVENT_SYNCHRONIZEPROJECT, OnSynchronizeProject, false);
    }
    #endregion

    #endregion

    /// <summary>
    /// Must be called before any method that touches the cache; GetInstance does not set it.
    /// </summary>
    public void SetCache(EntityRepository cache)
    {
      _cache = cache;
    }

    /// <summary>
    /// Fills the cache for the cache owner. It reads the user's notify setting, loads the user's
    /// projects and all their participants from the server, inserts the projects and links the
    /// participants. It then fetches uncached contacts and companies in two batches. A failure
    /// outside the per-item handlers is logged and not rethrown, so the cache can be left partly
    /// filled.
    /// </summary>
    public void Load()
    {
      try
      {
        // The current user is taken from the cache owner, which is why SetCache must come first.
        _curEntity = new Entity(EntityType.User, _cache.ownerId);
        //当前用户的设置
        bool sendNotify = true;
        // The setting key joins two constants with a dot. When the setting or its value is null,
        // notifications default to true. Otherwise the value is parsed as an XML-serialized bool.
        var setting = _server.ServerSettingDB.Get(PELDEBEXConstStrings._QUERY_MODE_IN_COMMON + "." + PELDEBEXConstStrings.USER_SEND_PROJECT_NOFITY);

        if (setting != null && setting.Value != null)
        {
          sendNotify = XmlDataClass.FromXml<bool>(setting.Value);
        }
        // The stopwatch times the project fetch and then the participant fetch. It is then
        // restarted to cover item conversion and the contact and company fetches.
        var stopwatch = Stopwatch.StartNew();

        logger.LogInformation("Fetching all projects..");
        var projects = _server.ProjectDB.LoadAllProjectsByUserId(_cache.ownerId, sendNotify);

        stopwatch.Stop();
        logger.LogInformation("Fetching all projects, {cost}ms, {count}", stopwatch.ElapsedMilliseconds, projects.Count);
        stopwatch.Restart();
        var projectPars = _server.ProjectDB.FindAllProjectParticipants(_cache.ownerId);
        stopwatch.Stop();
        logger.LogInformation("Fetching all project participants, {cost}ms, {count}", stopwatch.ElapsedMilliseconds, projectPars.Count);

        logger.LogDebug("转换为WinForm对象Project...");

        stopwatch.Restart();
        foreach (var item in projects)
        {
          try
          {
            // Projects owned by the login user are marked Owner, and all others are marked
            // Shared.
            var project = new ProjectItem(item) { UserType = item.OwnerId == Global.LoginUserId ? UserType.Owner : UserType.Shared };
            _cache.GetProjects().Insert(project.ProjectId, project);
          }
          catch (Exception ex)
          {
            logger.LogError(ex, "item: {item}", item);
          }
          finally
          {
            // Each server item's TypeName and Name are cleared after conversion, even when
            // conversion failed. So the ProjectItem must take what it needs from them in its
            // constructor.
            item.TypeName = null; item.Name = null;
          }
        }
        //加载参与人
        var contactIds = new List<Guid>();
        var companyIds = new List<Guid>();
        foreach (var par in projectPars)
        {
          try
          {
            // Participants missing from the cache are collected by id for batched fetches, and
            // duplicate ids are skipped.
            if (_cache.GetEntity(par.ParticipantEntity) == null)
            {
              if (par.ParticipantEntity.EntityType == EntityType.Contact)
              {
                if (!contactIds.Contains(par.ParticipantEntity.Id))
                  contactIds.Add(par.ParticipantEntity.Id);
              }
              else if (par.ParticipantEntity.EntityType == EntityType.Company)
              {
                if (!companyIds.Contains(par.ParticipantEntity.Id))
                  companyIds.Add(par.ParticipantEntity.Id);
              }
            }
            // Contact-type participants are linked by LinkEntity and all other types by
            // ParticipantEntity. This test differs from the User test used by the sync handlers.
            if (par.ParticipantType == UserEntityType.Contact)
              _cache.GetRelations().AddRelation(EntityType.Project, par.ProjectId, par.LinkEntity.EntityType, par.LinkEntity.Id, EntityRelationType.RelateProject);
            else
              _cache.GetRelations().AddRelation(EntityType.Project, par.ProjectId, par.ParticipantEntity.EntityType, par.ParticipantEntity.Id, EntityRelationType.RelateProject);
          }
          catch (Exception ex)
          {
            // A failing participant is logged and skipped, and the rest are still linked.
            logger.LogError(ex, "");
          }
        }
        if (contactIds.Count > 0)
        {
          var contacts = _server.ContactDB.ContactFromIds(contactIds);
          foreach (var contact in contacts)
          {
            // Contacts and companies fetched here are marked as Participant.
            _cache.AddEntity(new ContactItem(contact) { UserType = UserType.Participant });
          }
        }
        if (companyIds.Count > 0)
        {
          var companies = _server.CompanyDB.CompanyFromIds(companyIds);
          foreach (var company in companies)
          {
            _cache.AddEntity(new CompanyItem(company) { UserType = UserType.Participant });
          }
        }

        stopwatch.Stop();
        logger.LogInformation("Load all projects, {elapsed}ms", stopwatch.ElapsedMilliseconds);
      }
      catch (Exception ex)
      {
        logger.LogError(ex, "");
      }
    }
    #endregion
  }
}
