namespace Print3dViewModel
{
	/// <summary>
	/// The status of a job as the monitor's job lists show it.
	/// </summary>
	public enum JobStatus
	{
		Waiting,
		Busy,
		Preprocessing,
		Printing,
		Paused,
		Finished,
		FinishedWithWarnings,
		Stopped,
		Failed,
		Ready,

		// Other names of the states above.
		Queued = Waiting,
		Preparing = Busy,
		Validating = Busy,
		Processing = Preprocessing,
		Completed = Finished,
		Incomplete = Finished,
		Invalid = Paused,
		Error = Failed
	}
}
