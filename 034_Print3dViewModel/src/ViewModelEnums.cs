namespace Print3dViewModel
{
	/// <summary>
	/// The status of a queue as the views show it.
	/// </summary>
	public enum QueueStatus
	{
		Normal,
		Offline,
		Error
	}

	/// <summary>
	/// The kind of a job task as the views show it.
	/// </summary>
	public enum JobTaskType
	{
		Transfer,
		Preprocess,
		Upload,
		Build,

		// Other name of the task above.
		Print = Build
	}

	/// <summary>
	/// The status of a job task as the views show it.
	/// </summary>
	public enum JobTaskStatus
	{
		Waiting,
		Running,
		Pausing,
		Paused,
		Cancelling,
		Finished,
		Error
	}
}
