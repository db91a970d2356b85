// Part of the stand-in for the PELDEBEX server (see InMemoryServer.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Property;

namespace Stubs.Server
{
    internal class CompanyServer : AddressBookServer<CompanyLong, CompanyOwner>, ICompanyServer
    {
        public CompanyServer(InMemoryServer server) : base(server)
        {
        }

        protected override EntityType Type => EntityType.Company;

        protected override Dictionary<Guid, Stored<CompanyLong>> Table => server.Companies;

        protected override Guid IdOf(CompanyLong record) => record.Company.Id;

        protected override void Identify(CompanyLong record, Guid id)
        {
            record.Company.Id = id;
            if (record.Company.OwnerId == Guid.Empty)
            {
                record.Company.OwnerId = InMemoryServer.SessionUserId;
            }
        }

        protected override IList<Entity> BusinessEntitiesOf(CompanyLong record) => record.BusinessEntities;

        protected override void SetBusinessEntities(CompanyLong record, IList<Entity> entities) => record.BusinessEntities = entities;

        protected override IList<EmailAddress> EmailAddressesOf(CompanyLong record) => record.EmailAddresses;

        protected override CompanyOwner ToOwner(Stored<CompanyLong> stored)
        {
            return new CompanyOwner
            {
                Company = InMemoryServer.Copy(stored.Data.Company),
                UserEntityType = stored.UserEntityType,
                SystemId = stored.SystemId,
                EmailAddress = stored.Data.EmailAddresses.FirstOrDefault(e => e.IsDefault)?.Email,
                PostAddress = InMemoryServer.Copy(stored.Data.PostAddresses.FirstOrDefault(p => p.IsDefault))
            };
        }

        public CompanyOwner CompanyFromCompanyId(Guid companyId) => FromId(companyId);

        public IList<CompanyOwner> CompanyFromIds(IList<Guid> companyIds) => FromIds(companyIds);

        public IList<CompanyOwner> LoadAllCompaniesByUserId(Guid userId) => LoadAllByUserId(userId);

        public void SetDisable(Guid[] companyIds, bool isDisable) => base.SetDisable(companyIds, isDisable);
    }
}
