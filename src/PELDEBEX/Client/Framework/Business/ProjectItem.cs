/*
 * Copies a server Project into a client EntityItem keyed by the project id. The project's name,
 * type id, icon, edit permissions, dates, status, percent complete and priority become settable
 * properties, and UserType records whether the login user owns it.
 */
using System;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;

namespace PELDEBEX.Client.Framework.Business
{
	[Serializable]
	public class ProjectItem : EntityItem
	{
		public ProjectItem(Project project) : base(project.Id)
		{
			OwnerId = project.OwnerId;
			// Decided once, at construction: an OwnerId equal to Global.LoginUserId gives Owner
			// and any other gives Shared, never Participant; while LoginUserId is unset it is
			// Guid.Empty, so only a project with an empty OwnerId counts as Owner.
			UserType = OwnerId == Global.Global.LoginUserId ? UserType.Owner : UserType.Shared;
			ProjectName = project.Name;
			TypeId = project.TypeId;
			IconIndex = project.IconIndex;
			AllowEditStatus = project.AllowEditStatus;
			AllowEditPercentComplete = project.AllowEditPercentComplete;
			AllowEditAll = project.AllowEditAll;
			AllowItemPanels = project.AllowItemPanels;
			ShareProjectParticipants = project.ShareProjectParticipants;
			StartDate = project.StartDate;
			DueDate = project.DueDate;
			Status = project.Status;
			PercentComplete = project.PercentComplete;
			Priority = project.Priority;
		}

		/// <summary>
		/// Same value as Id, which the base constructor took from project.Id.
		/// </summary>
		public Guid ProjectId => Id;

		public string ProjectName { get; set; }

		/// <summary>
		/// Reads ProjectName, so setting ProjectName changes Name too.
		/// </summary>
		public override string Name => ProjectName;

		public override EntityType EntityType => EntityType.Project;

		public Guid TypeId { get; set; }

		public int IconIndex { get; set; }

		public bool AllowEditStatus { get; set; }

		public bool AllowEditPercentComplete { get; set; }

		public bool AllowEditAll { get; set; }

		public bool AllowItemPanels { get; set; }

		public bool ShareProjectParticipants { get; set; }

		public DateTime StartDate { get; set; }

		public DateTime DueDate { get; set; }

		public int Status { get; set; }

		public int PercentComplete { get; set; }

		public int Priority { get; set; }
	}
}
