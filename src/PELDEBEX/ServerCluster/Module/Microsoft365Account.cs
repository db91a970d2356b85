/*
 * An AccountBase subtype with no members of its own, told apart only by its type.
 */
using System;

namespace PELDEBEX.ServerCluster.Module
{
	[Serializable]
	public class Microsoft365Account : AccountBase
	{
	}
}
