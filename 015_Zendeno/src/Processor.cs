/*
 * Holds a read-only copy of a processor's description as the service reports it, copied field by
 * field when Queue.Processors first reads them.
 */
using System;
using Print3dService;

namespace Zendeno
{
    /// <summary>
    /// A job processor a queue's driver offers.
    /// </summary>
    public sealed class Processor
    {
        internal Processor(ProcessorInformationDto dto)
        {
            Id = dto.Id;
            CategoryId = dto.CategoryId;
            DisplayName = dto.DisplayName;
            InputFormatId = dto.InputFormatId;
            OutputFormatId = dto.OutputFormatId;
            Description = dto.Description;
            // The service's value is cast to ProcessorFlags as it is, so bits with no named member
            // are kept.
            Flags = (ProcessorFlags)dto.Flags;
        }

        public Guid Id { get; }

        public Guid CategoryId { get; }

        public string DisplayName { get; }

        public Guid InputFormatId { get; }

        public Guid OutputFormatId { get; }

        public string Description { get; }

        public ProcessorFlags Flags { get; }
    }
}
