using System;
using System.Collections.Generic;

namespace Print3dManager
{
	/// <summary>
	/// Details of a queue in the ExtensionManager.
	/// </summary>
	public sealed class QueueInformation
	{
		#region Properties

		/// <summary>
		/// DriverIndex is a position in the model's Drivers list, not a driver Id.
		/// </summary>
		public int DriverIndex { get; set; }
		public List<QueueExtensionAssignment> ExtensionAssignments { get; set; }
		public Guid Id { get; set; }
		public int Index { get; set; }
		public string Name { get; set; }

		#endregion
	}
}
