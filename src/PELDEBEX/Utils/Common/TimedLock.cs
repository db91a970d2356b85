using System;
using System.Threading;

namespace PELDEBEX.Utils.Common
{
	/// <summary>
	/// A monitor lock that gives up after a timeout; released on Dispose.
	/// </summary>
	public sealed class TimedLock : IDisposable
	{
		private readonly object target;

		private TimedLock(object target)
		{
			this.target = target;
		}

		public static TimedLock Lock(object target)
		{
			return Lock(target, TimeSpan.FromSeconds(10));
		}

		public static TimedLock Lock(object target, TimeSpan timeout)
		{
			if (!Monitor.TryEnter(target, timeout))
			{
				throw new ApplicationException("Timeout waiting for lock");
			}
			return new TimedLock(target);
		}

		public void Dispose()
		{
			Monitor.Exit(target);
		}
	}
}
