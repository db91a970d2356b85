/*
 * An AccountBase subtype adding no members; only its type tells it apart.
 */
using System;

namespace PELDEBEX.ServerCluster.Module
{
	[Serializable]
	public class GoogleAccount : AccountBase
	{
	}
}
