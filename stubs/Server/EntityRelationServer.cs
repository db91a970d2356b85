// Part of the stand-in for the PELDEBEX server (see InMemoryServer.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;

namespace Stubs.Server
{
    internal class EntityRelationServer : IEntityRelationServer
    {
        private readonly InMemoryServer server;

        public EntityRelationServer(InMemoryServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// The links whose both sides the user sees.
        /// </summary>
        public IList<EntityRelation> ReadAllBusinessRelations(Guid userId)
        {
            return server.Relations
                .Where(r => server.IsVisible(userId, new Entity(r.LeftType, r.LeftId)) && server.IsVisible(userId, new Entity(r.RightType, r.RightId)))
                .Select(InMemoryServer.Copy).ToList();
        }

        public Guid[] ListAllIds(EntityType type, Guid id, EntityType otherType, EntityRelationType relationType)
        {
            return ListAllEntities(type, id, relationType).Where(e => e.EntityType == otherType).Select(e => e.Id).ToArray();
        }

        /// <summary>
        /// The partners of the entity by that kind of link, whichever side it is on.
        /// </summary>
        public IList<Entity> ListAllEntities(EntityType type, Guid id, EntityRelationType relationType)
        {
            return server.Relations.Where(r => r.Type == relationType && InMemoryServer.Touches(r, type, id))
                .Select(r => r.LeftType == type && r.LeftId == id ? new Entity(r.RightType, r.RightId) : new Entity(r.LeftType, r.LeftId))
                .ToList();
        }

        public void Insert(EntityRelation relation)
        {
            server.AddRelation(relation);
        }

        public void Delete(EntityType leftType, Guid leftId, EntityType rightType, Guid rightId, EntityRelationType relationType)
        {
            var relation = new EntityRelation(leftType, leftId, rightType, rightId, relationType);
            server.RemoveRelations(r => InMemoryServer.SameRelation(r, relation));
        }

        public void MoveLink(EntityRelation oldRelation, EntityRelation newRelation)
        {
            server.RemoveRelations(r => InMemoryServer.SameRelation(r, oldRelation));
            server.AddRelation(newRelation);
        }
    }
}
