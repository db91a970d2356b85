/*
 * The client's company service. Reads return CompanyItems or the stored CompanyLong. Insert,
 * Update, EnableDisable and Delete take a caller object with their data, and UpdateCache and
 * DeleteCache take the same arguments. IsDuplicate checks a name against a company id, and
 * GetLastModifiedCompanies takes a count.
 */
using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Client.Framework.Business
{
	/// <summary>
	/// The companies in the login user's address book.
	/// </summary>
	public interface ICompanyDB
	{
		CompanyLong Read(Guid companyId);

		CompanyItem CompanyFromCompanyId(Guid companyId);

		IList<CompanyItem> LoadAllCompanies();

		IList<CompanyItem> LoadAllCompaniesByOwnerId(Guid ownerId);

		CompanyItem[] CompaniesFromEntity(IEntityItem e, EntityRelationType relation);

		Guid Insert(object caller, CompanyLong company);

		void Update(object caller, CompanyLong company);

		void UpdateCache(object caller, CompanyLong company);

		void EnableDisable(object caller, IList<Guid> ids, bool isDisable);

		void Delete(object caller, Guid companyId);

		void DeleteCache(object caller, Guid companyId);

		bool IsDuplicate(Guid companyId, string companyName);

		void Load();

		IList<Guid> GetCompaniesFromName(string companyName);

		IList<CompanyItem> GetLastModifiedCompanies(int qty);
	}
}
