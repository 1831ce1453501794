/*
 * Tracks which exclusive processors a single allocation holds; exclusive processors are those
 * without the ConcurrentExecution flag. Update replaces the processor set, rebuilds a sorted array
 * of exclusive ids and remaps the current allocation onto it. Allocate and both Release overloads
 * then work with positions in that array. One allocation id at most holds processors at a time,
 * and all state sits behind a reader-writer lock: checks run under an upgradeable read lock,
 * changes under a write lock. Update must run before the other methods, since the array and index
 * list are unset until then.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using Nordeno.CodeMaintenance;
using Zendeno;

namespace Print3dService
{
  internal sealed class ProcessorAllocator
  {
    private const int InvalidAllocationId = 0;

    private readonly ReaderWriterLockSlim _thisLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
    /// <summary>
    /// Sorted so GetExclusiveProcessorIndices can find ids by binary search; the allocated indices
    /// point into this array.
    /// </summary>
    private ImmutableArray<Guid> _exclusiveProcessorIds;

    /// <summary>
    /// Processor array index for each identifer allocated.
    /// </summary>
    private List<int> _allocatedExclusiveProcessorIndices;

    /// <summary>
    /// If zero, then nothing has been allocated; otherwise, holds allocation identifier.
    /// </summary>
    private int _allocationId;

    public void Update(IEnumerable<ProcessorInformationDto> processors)
    {
      _thisLock.EnterWriteLock();
      try
      {
        Processors = processors.ToImmutableList();

        var oldExclusiveProcessorIds = _exclusiveProcessorIds;
        var oldAllocatedExclusiveProcessorIndices = _allocatedExclusiveProcessorIndices;
        // The old array and indices are kept because the allocated indices only mean something
        // against the array they were built for.
        var oldAllocationId = _allocationId;

        // Cache IDs of all exclusively usable processors in a sorted order.
        _exclusiveProcessorIds = processors
          .Where(p => !((ProcessorFlags)p.Flags).HasFlag(ProcessorFlags.ConcurrentExecution))
          .Select(p => p.Id)
          .OrderBy(id => id)
          .ToImmutableArray();

        _allocatedExclusiveProcessorIndices = new List<int>(_exclusiveProcessorIds.Count());

        _allocationId = InvalidAllocationId;

        // Keep the existing allocations if any of them are reachable in a new processor configuraiton.
        if (oldAllocationId != InvalidAllocationId)
        {
          // Indices are turned back into ids through the old array, then looked up in the new one.
          // Example: old array [A, B, C] with indices [1, 2] gives B and C; if the new array is
          // [A, C, D], only C survives, now as index 1.
          var oldAllocatedExclusiveProcessorIds = oldAllocatedExclusiveProcessorIndices.Select(index => oldExclusiveProcessorIds[index]);
          var reallocatableProcessorIndices = GetExclusiveProcessorIndices(oldAllocatedExclusiveProcessorIds);
          // If none of the held processors is still exclusive, the allocation is dropped and its
          // id becomes free.
          if (reallocatableProcessorIndices.Any())
          {
            _allocatedExclusiveProcessorIndices.AddRange(reallocatableProcessorIndices);
            _allocationId = oldAllocationId;
          }
        }
      }
      finally
      {
        _thisLock.ExitWriteLock();
      }
    }

    public IEnumerable<ProcessorInformationDto> Processors { get; private set; }

    /// <summary>
    /// Allocation ids must be positive; zero marks the free state, and negative ids are rejected
    /// too.
    /// </summary>
    private static void ValidateAllocation(int allocationId)
    {
      if (allocationId <= InvalidAllocationId)
      {
        throw new ArgumentException("Invalid allocation identifier: " + allocationId, nameof(allocationId));
      }
    }

    /// <summary>
    /// Unknown or concurrent ids are ignored. NotRequired is checked before Occupied, so a request
    /// naming only concurrent processors succeeds even while an allocation is held; otherwise any
    /// held allocation, even under the same id, gives Occupied.
    /// </summary>
    public ProcessorAllocationResult Allocate(int allocationId, IEnumerable<Guid> processorIds)
    {
      ValidateAllocation(allocationId);
      if (processorIds == null)
      {
        throw new ArgumentNullException(nameof(processorIds));
      }

      if (!processorIds.Any())
      {
        throw new LogicErrorException("No processors specified.");
      }

      _thisLock.EnterUpgradeableReadLock();
      try
      {
        var processorIndices = GetExclusiveProcessorIndices(processorIds);
        if (!processorIndices.Any())
        {
          return ProcessorAllocationResult.NotRequired;
        }

        if (_allocationId != InvalidAllocationId)
        {
          return ProcessorAllocationResult.Occupied;
        }

        _thisLock.EnterWriteLock();
        try
        {
          _allocatedExclusiveProcessorIndices.AddRange(processorIndices);
          _allocationId = allocationId;
          return ProcessorAllocationResult.Allocated;
        }
        finally
        {
          _thisLock.ExitWriteLock();
        }
      }
      finally
      {
        _thisLock.ExitUpgradeableReadLock();
      }
    }

    /// <summary>
    /// Ends the allocation only if allocationId is the current holder; any other id returns false
    /// and changes nothing.
    /// </summary>
    public bool Release(int allocationId)
    {
      ValidateAllocation(allocationId);

      _thisLock.EnterUpgradeableReadLock();
      try
      {
        if (_allocationId != allocationId)
        {
          return false;
        }

        _thisLock.EnterWriteLock();
        try
        {
          _allocatedExclusiveProcessorIndices.Clear();
          _allocationId = InvalidAllocationId;
          return true;
        }
        finally
        {
          _thisLock.ExitWriteLock();
        }
      }
      finally
      {
        _thisLock.ExitUpgradeableReadLock();
      }
    }

    /// <summary>
    /// Releases only the listed processors, and the allocation ends once none remain. Example:
    /// holding indices [0, 2], releasing the id at 0 returns true and keeps the allocation;
    /// releasing the id at 2 then ends it.
    /// </summary>
    public bool Release(int allocationId, IEnumerable<Guid> processorIds)
    {
      ValidateAllocation(allocationId);

      if (processorIds == null)
      {
        throw new ArgumentNullException(nameof(processorIds));
      }

      _thisLock.EnterUpgradeableReadLock();
      try
      {
        if (_allocationId != allocationId)
        {
          return false;
        }

        var processorIndices = GetExclusiveProcessorIndices(processorIds);
        if (!processorIndices.Any())
        {
          return false;
        }

        _thisLock.EnterWriteLock();
        try
        {
          bool result = false;
          foreach (var index in processorIndices)
          {
            if (_allocatedExclusiveProcessorIndices.Remove(index))
            {
              result = true;
            }
          }

          if (!_allocatedExclusiveProcessorIndices.Any())
          {
            _allocationId = InvalidAllocationId;
          }

          return result;
        }
        finally
        {
          _thisLock.ExitWriteLock();
        }
      }
      finally
      {
        _thisLock.ExitUpgradeableReadLock();
      }
    }

    /// <summary>
    /// BinarySearch returns a negative value for ids not in the array, so those are dropped.
    /// Materializing the result runs the searches once, while the caller still holds the lock.
    /// </summary>
    private IEnumerable<int> GetExclusiveProcessorIndices(IEnumerable<Guid> processorIds)
    {
      return processorIds
        .Select(id => _exclusiveProcessorIds.BinarySearch(id))
        .Where(index => index >= 0)
        .ToImmutableArray();
    }
  }
}
