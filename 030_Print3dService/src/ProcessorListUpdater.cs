/*
 * Merges a processor list with additions and removals, matching by Id, and reports both the merged
 * list and how each processor was treated. Run needs all three inputs set and fills the four
 * results as immutable lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Print3dService
{
    internal sealed class ProcessorListUpdater
    {
        public IEnumerable<ProcessorInformationDto> InputProcessors { get; set; }
        public IEnumerable<ProcessorInformationDto> AddedProcessors { get; set; }
        public IEnumerable<Guid> RemovedProcessorIds { get; set; }

        public IEnumerable<ProcessorInformationDto> NewProcessors { get; private set; }
        public IEnumerable<ProcessorInformationDto> UnalteredProcessors { get; private set; }
        public IEnumerable<ProcessorInformationDto> SubstitutedProcessors { get; private set; }
        public IEnumerable<ProcessorInformationDto> OutputProcessors { get; private set; }

        public void Run()
        {
            // Input A, B, C, added B2 (B's Id) and D, and removed C give new D, unaltered A,
            // substituted B2 and output A, B2, D. Except and Intersect also drop duplicate Ids.
            NewProcessors = AddedProcessors.Except(InputProcessors, ProcessorInformationDto.EqualityComparerById).ToImmutableList();

            UnalteredProcessors = InputProcessors
                .Except(AddedProcessors, ProcessorInformationDto.EqualityComparerById)
                .Where(p => !RemovedProcessorIds.Contains(p.Id)).ToImmutableList();

            SubstitutedProcessors = AddedProcessors
                .Intersect(InputProcessors, ProcessorInformationDto.EqualityComparerById).ToImmutableList();

            // Output keeps input order with substitutes in place and then appends new processors.
            // Removed Ids filter only the input, so an added processor stays even if its Id is
            // listed as removed.
            OutputProcessors = InputProcessors
                .Where(p => !RemovedProcessorIds.Contains(p.Id))
                .Select(p => SubstitutedProcessors.FirstOrDefault(p2 => p.Id == p2.Id) ?? p)
                .Concat(NewProcessors).ToImmutableList();
        }

        /// <summary>
        /// Concatenates without matching by Id, so duplicates are kept.
        /// </summary>
        public static IEnumerable<ProcessorInformationDto> Join(IEnumerable<ProcessorInformationDto> existingProcessors, IEnumerable<ProcessorInformationDto> additionalProcessors)
        {
            return existingProcessors.Concat(additionalProcessors).ToImmutableList();
        }
    }
}
