using System;
using System.Runtime.InteropServices;

namespace Print3dManager
{
	/// <summary>
	/// Provides information about a printing device to be installed.
	/// </summary>
	[Serializable]
	public struct NewPrinterInformation
	{
		#region Properties
		/// <summary>
		/// These are packed into the install data, which is [Serializable]. DriverIds goes
		/// unchanged to RegisterQueue.
		/// </summary>
		public Guid ModelId { get; set; }
		public string Model { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string Location { get; set; }
		public Guid[] DriverIds { get; set; }
		#endregion
	}
}
