/*
 * Describes one processor by id, category, display name, input and output format ids, description
 * and flags. Two notions of equality are offered: Equals compares all seven fields, while
 * EqualityComparerById compares and hashes only Id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace Print3dService
{
	[DebuggerDisplay( "{GetDebuggerDisplay(),nq}" )]
	[DataContract(Namespace = ServiceComponentNames.Namespace)]
	public sealed class ProcessorInformationDto : IEquatable<ProcessorInformationDto>
	{
		/// <summary>
		/// Matches by identity alone. Two instances with the same Id but different display names
		/// are equal under this comparer but not under Equals.
		/// </summary>
		public static IEqualityComparer<ProcessorInformationDto> EqualityComparerById { get; } = new Zendeno.LambdaEqualityComparer<ProcessorInformationDto>(
			( a, b ) => a.Id == b.Id,
			a => a.Id.GetHashCode() );

		[DataMember]
		public System.Guid Id { get; set; }
		[DataMember]
		public System.Guid CategoryId { get; set; }
		[DataMember]
		public string DisplayName { get; set; }
		[DataMember]
		public System.Guid InputFormatId { get; set; }
		[DataMember]
		public System.Guid OutputFormatId { get; set; }
		[DataMember]
		public string Description { get; set; }
		[DataMember]
		public uint Flags { get; set; }

		/// <summary>
		/// Returns false for null. Strings compare by value, so two separately built instances with
		/// identical fields are equal.
		/// </summary>
		public bool Equals( ProcessorInformationDto other )
		{
			return other != null &&
				this.Id == other.Id &&
				this.CategoryId == other.CategoryId &&
				this.DisplayName == other.DisplayName &&
				this.InputFormatId == other.InputFormatId &&
				this.OutputFormatId == other.OutputFormatId &&
				this.Description == other.Description &&
				this.Flags == other.Flags;
		}

		/// <summary>
		/// Shown in the debugger as the Id followed by the display name; nq drops the surrounding
		/// quotes.
		/// </summary>
		private string GetDebuggerDisplay()
		{
			return string.Format( "{0} {1}", this.Id, this.DisplayName );
		}
	}
}
