using System;

namespace Print3dViewModel
{
	public sealed class ViewTaskStatusChangedEventArgs : EventArgs
	{
		public ViewTaskStatusChangedEventArgs(ViewTaskStatus taskStatus, object userData, ViewTaskRunOptions options)
		{
			TaskStatus = taskStatus;
			UserData = userData;
			Options = options;
		}

		public ViewTaskStatus TaskStatus { get; }

		/// <summary>
		/// The user data the task was run with (<c>null</c> for <see cref="ViewTaskStatus.Idle"/>).
		/// </summary>
		public object UserData { get; }

		public ViewTaskRunOptions Options { get; }
	}
}
