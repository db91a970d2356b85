using System;

namespace PELDEBEX.Client.Framework.Business;

/// <summary>
/// An item (mail, task, document) that a user owns, as permission checks see it; an empty owner
/// counts as the login user.
/// </summary>
public interface IOwnerItem
{
	Guid OwnerId { get; }
}
