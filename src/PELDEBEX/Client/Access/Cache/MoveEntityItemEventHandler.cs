/*
 * Move notifications use this signature, passing the sender, the moved entity item and a parent
 * item.
 */
using PELDEBEX.Client.Framework.Business;

namespace PELDEBEX.Client.Access.Cache;

public delegate void MoveEntityItemEventHandler(object sender, IEntityItem entityItem, IEntityItem parentItem);
