namespace Print3dViewModel
{
	/// <summary>
	/// The status of a view task, or <see cref="Idle"/> when no reported task runs any more.
	/// </summary>
	public enum ViewTaskStatus
	{
		Idle,
		Running,
		RanToCompletion,
		Canceled,
		Faulted,

		// Other name of the status above.
		Active = Running
	}
}
