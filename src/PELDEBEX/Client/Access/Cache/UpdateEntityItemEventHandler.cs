/*
 * Update notifications use this signature, which, unlike the add, move and remove signatures,
 * passes no parent item.
 */
using PELDEBEX.Client.Framework.Business;

namespace PELDEBEX.Client.Access.Cache;

public delegate void UpdateEntityItemEventHandler(object sender, IEntityItem entityItem);
