/*
 * A cached company filled from a bare Company, from a CompanyLong or from a CompanyOwner. Each
 * form sets UserType by comparing OwnerId with Global.LoginUserId, and the owner form adds the
 * system flag, system id, default e-mail and post address.
 */
using System;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Property;

namespace PELDEBEX.Client.Framework.Business
{
	[Serializable]
	public class CompanyItem : EntityItem
	{
		public CompanyItem(Guid companyId) : base(companyId)
		{
		}

		public CompanyItem(Company company) : base(company.Id)
		{
			OwnerId = company.OwnerId;
			UserType = OwnerId == Global.Global.LoginUserId ? UserType.Owner : UserType.Shared;
			CompanyName = company.CompanyName;
			Website = company.Homepage;
			IsPurchased = company.IsPurchased;
		}

		/// <summary>
		/// Only the embedded Company is read, so e-mail and post address stay unset in this form.
		/// </summary>
		public CompanyItem(CompanyLong company) : this(company.Company)
		{
		}

		public CompanyItem(CompanyOwner company) : this(company.Company)
		{
			IfSystem = company.UserEntityType == UserEntityType.System;
			SystemId = company.SystemId;
			EmailAddress = company.EmailAddress;
			PostAddress = company.PostAddress;
		}

		public Guid CompanyId => Id;

		public Guid CompanySystemId => SystemId;

		public string CompanyName { get; set; }

		public override string Name => CompanyName;

		public override EntityType EntityType => EntityType.Company;

		public string Website { get; set; }

		public PostAddress PostAddress { get; set; }

		/// <summary>
		/// No constructor here sets Skype, Facebook, LinkedIn or Twitter.
		/// </summary>
		public string Skype { get; set; }

		public string Facebook { get; set; }

		public string LinkedIn { get; set; }

		public string Twitter { get; set; }

		public bool IsPurchased { get; set; }
	}
}
