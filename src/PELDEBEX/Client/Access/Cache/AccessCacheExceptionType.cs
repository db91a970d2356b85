/*
 * Lists the failure kinds a cache operation can report: duplicates, missing keys, relations or
 * items, and ownership or hierarchy violations.
 */
namespace PELDEBEX.Client.Access.Cache;

public enum AccessCacheExceptionType
{
	/// <summary>
	/// Unknown is first, so it is value zero and the default of an unset field.
	/// </summary>
	Unknown,
	DuplicateKey,
	DuplicateName,
	DuplicateEmailAddress,
	KeyNotFound,
	DuplicateRelation,
	RelationNotFound,
	ParentItemNotFound,
	RootItemNotFound,
	ItemNotFound,
	ItemIsNull,
	NotOwnEntity,
	SystemEntity,
	TargetSameAsSource,
	TargetIsChildOfSource,
	ProjectAuthorIsNotCurrentUser,
	ProjectAuthorIsCurrentUser,
	MemberIsCurrentUser,
	MemberIsOwner
}
