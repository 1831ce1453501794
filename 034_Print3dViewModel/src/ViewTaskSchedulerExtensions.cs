/*
 * Adds Run overloads to IViewTaskScheduler that fill in defaults. Every overload ends in the
 * scheduler's Run, which takes a two-parameter action, user data, a token and options. Missing
 * options become ViewTaskRunOptions.None and a missing token becomes CancellationToken.None. A
 * one-parameter action is wrapped in a lambda that drops the user data, which is passed as null.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Print3dViewModel
{
	using System;
	using System.Threading;
	using System.Threading.Tasks;

	public static class ViewTaskSchedulerExtensions
	{
		public static Task Run( this IViewTaskScheduler taskScheduler, Action<CancellationToken> action )
		{
			return taskScheduler.Run( action, ViewTaskRunOptions.None );
		}

		public static Task Run( this IViewTaskScheduler taskScheduler, Action<CancellationToken, object> action,
		                        object userData )
		{
			return taskScheduler.Run( action, userData, ViewTaskRunOptions.None );
		}

		public static Task Run( this IViewTaskScheduler taskScheduler, Action<CancellationToken> action,
		                        ViewTaskRunOptions options )
		{
			// The wrapper passes only the scheduler's token to action and ignores the null user
			// data.
			return taskScheduler.Run( ( ct, ud ) => action( ct ), null, CancellationToken.None, options );
		}

		public static Task Run( this IViewTaskScheduler taskScheduler, Action<CancellationToken> action,
		                        CancellationToken cancellationToken, ViewTaskRunOptions options )
		{
			return taskScheduler.Run( ( ct, ud ) => action( ct ), null, cancellationToken, options );
		}

		public static Task Run( this IViewTaskScheduler taskScheduler, Action<CancellationToken, object> action,
		                        object userData, ViewTaskRunOptions options )
		{
			return taskScheduler.Run( action, userData, CancellationToken.None, options );
		}
	}
}
