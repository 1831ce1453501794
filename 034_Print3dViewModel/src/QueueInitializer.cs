/*
 * Initializes a Zendeno Queue by finding its non-public instance Initialize method through
 * reflection and invoking it with this object. The queue can then report progress through the
 * explicit IQueueInitializer.ReportProgress, which checks that the value lies in the 0 to 1 range
 * before passing it to any ProgressReported subscribers.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Zendeno;

namespace Print3dViewModel
{
	[SuppressMessage("Microsoft.Design", "CA1001: Types that own disposable fields should be disposable",
		Justification = "")]
	public sealed class QueueInitializer : MarshalByRefObject, IQueueInitializer
	{
		public override object InitializeLifetimeService()
		{
			// Returning null gives this MarshalByRefObject an infinite remoting lease, so its
			// proxy is not disconnected when a lease runs out.
			return null;
		}

		public void Initialize(Queue queue)
		{
			if (queue == null)
				throw new ArgumentNullException("queue");

			var initializeMethod = typeof(Queue).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Instance);
			if (initializeMethod == null)
				throw new InvalidOperationException("Cannot initialize the queue.");

			initializeMethod.Invoke(queue, new object[] { this });
		}

		public event Action<double, string> ProgressReported;

		void IQueueInitializer.ReportProgress(double progressValue, string message)
		{
			if (progressValue < 0 || progressValue > 1)
				throw new ArgumentOutOfRangeException("progressValue");

			if (ProgressReported != null)
				ProgressReported(progressValue, message);
		}

		public event CancelEventHandler Cancelled;
	}
}
