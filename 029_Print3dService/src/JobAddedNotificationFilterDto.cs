/*
 * Subscription filter for job-added notifications. It narrows by queue, carries two inclusion
 * flags and can name a submitting machine to exclude.
 */
using System;
using System.Runtime.Serialization;

namespace Print3dService
{
	[DataContract(Namespace = ServiceComponentNames.Namespace)]
	public sealed class JobAddedNotificationFilterDto : NotificationFilterBaseDto
	{
		[DataMember]
		public Guid QueueId { get; set; }
		[DataMember( EmitDefaultValue = false )]
		public bool IncludeDto { get; set; }
		[DataMember( EmitDefaultValue = false )]
		public bool IncludeNonBrowsable { get; set; }
		/// <summary>
		/// Omitted when Guid.Empty, so an unset exclusion is not sent at all.
		/// </summary>
		[DataMember( EmitDefaultValue = false )]
		public Guid ExcludedSubmitMachineId { get; set; }

		/// <summary>
		/// An empty QueueId matches jobs in every queue.
		/// </summary>
		public bool AnyQueue { get { return this.QueueId == Guid.Empty; } }
		public bool MatchesQueue( Guid queueId ) { return this.AnyQueue || this.QueueId == queueId; }
	}
}
