using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Client.Access.Proxy
{
	/// <summary>
	/// The server's companies.
	/// </summary>
	public interface ICompanyServer
	{
		CompanyLong Read(Guid companyId);

		CompanyOwner CompanyFromCompanyId(Guid companyId);

		IList<CompanyOwner> CompanyFromIds(IList<Guid> companyIds);

		/// <summary>
		/// The companies the user owns or that are shared to the user.
		/// </summary>
		IList<CompanyOwner> LoadAllCompaniesByUserId(Guid userId);

		IList<Guid> GetLastModifiedIds(int qty, Entity owner);

		CompanyLong Insert(CompanyLong company);

		void Update(CompanyLong company);

		void SetDisable(Guid[] companyIds, bool isDisable);

		void Delete(Guid companyId);
	}
}
