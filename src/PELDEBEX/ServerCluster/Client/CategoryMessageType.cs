namespace PELDEBEX.ServerCluster.Client;

/// <summary>
/// Kinds of category sync message.
/// </summary>
public enum CategoryMessageType
{
	New,
	ShareWithAll,
	Update,
	Delete,
	Moved_Old_Parent,
	NewRelation_Entity_Folder_Receive,
	NewRelation_Entity_Folder_Notify,
	NewRelation_Folder_Entity_Notify,
	RemoveFor_NewRelation_Folder_Entity_Notify,
	UpdateRelation_Folder_Entity
}
