/*
 * Describes a printer model: its id, name and manufacturer, an icon file, its driver capabilities
 * and optional properties.
 */
using System;
using System.Runtime.Serialization;

namespace Print3dService
{
	[DataContract(Namespace = ServiceComponentNames.Namespace)]
	public sealed class PrinterDto
	{
		[DataMember]
		public System.Guid ModelId { get; set; }
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public string Manufacturer { get; set; }
		[LocalUseOnly]
		[DataMember]
		public string IconFile { get; set; }
		[DataMember]
		public DriverCapabilitiesDto DriverCapabilities { get; set; }
		/// <summary>
		/// Omitted when null.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public PropertyDto[] Properties { get; set; }
	}
}
