/*
 * Add notifications use this signature, passing the sender, the entity item and its parent item.
 */
using PELDEBEX.Client.Framework.Business;

namespace PELDEBEX.Client.Access.Cache;

public delegate void AddEntityItemEventHandler(object sender, IEntityItem entityItem, IEntityItem parentItem);
