using System;

namespace PELDEBEX.ServerCluster.Document
{
	/// <summary>
	/// What a depot view shows of a folder.
	/// </summary>
	public class FolderShort
	{
		public FolderShort(Folder folder)
		{
			Id = folder.Id;
			ParentId = folder.ParentId;
			Name = folder.Name;
		}

		public Guid Id { get; }

		public Guid ParentId { get; }

		public string Name { get; }
	}
}
