/*
 * Flag and plain enums, plus integer constants, used across the service: driver state and task
 * options, file batch access, job locality and task status, and rights masks for jobs, queues and
 * servers. The [Flags] types combine by bitwise OR, so a zero member is the empty set and a
 * HasFlag test against it always passes. JobStateSnapshot groups a job's flags, status, locality,
 * priority and task list into one value type.
 */
using System;
using System.Collections.Immutable;

namespace Print3dService
{
   [Flags]
   internal enum DriverStateDetails
   {
      None         = 0,
      DeviceState  = 4,
      Properties   = 8,
      Capabilities = 16,
   }

   [Flags]
   internal enum DriverTaskOptions
   {
      None             = 0,
      Exclusive        = 0x0002,
      /// <summary>
      /// Concurrent is zero, the same as None, so it only means that Exclusive is not set;
      /// HasFlag(Concurrent) is true for every value.
      /// </summary>
      Concurrent       = 0x0000,
      NonCancelable    = 0x0004,
      CancelConcurrent = 0x0008,
   }

   [Flags]
   internal enum FileBatchAccess
   {
      None   = 0,
      Read   = 1,
      Write  = 2,
      Delete = 4,
   }

   [Flags]
   internal enum FileBatchOptions
   {
      NoFlush = 0,
      Flush   = 0x0001,
   }

   internal enum JobLocality
   {
      LocalJobInLocalQueue,
      LocalJobInRemoteQueue,
      RemoteJobInLocalQueue,
      /// <summary>
      /// All shares the value 0 with LocalJobInLocalQueue, so the two names cannot be told apart
      /// once stored or compared.
      /// </summary>
      All = LocalJobInLocalQueue,
   }

   [Flags]
   internal enum JobRights
   {
      None              = 0x0000,
      View              = 0x0001,
      Manage            = 0x0002,
      ReadPermissions   = 0x00020000,
      ChangePermissions = 0x00040000,
      TakeOwnership     = 0x00080000,
      /// <summary>
      /// Each generic right is a union of the specific bits above: GenericRead is ReadPermissions |
      /// View, GenericWrite is ReadPermissions | Manage, GenericExecute is ReadPermissions alone,
      /// and GenericAll 0x000E0003 adds ChangePermissions and TakeOwnership to View and Manage.
      /// </summary>
      GenericRead       = 0x00020001,
      GenericWrite      = 0x00020002,
      GenericExecute    = 0x00020000,
      GenericAll        = 0x000E0003,
   }

   internal struct JobStateSnapshot
   {
      public Zendeno.JobFlag             Flags;
      public Zendeno.JobStatus           Status;
      public JobLocality                 Locality;
      public int                         Priority;
      /// <summary>
      /// A default snapshot holds a default ImmutableArray, whose IsDefault is true and whose
      /// Length or enumeration throws, so Tasks must be assigned before use.
      /// </summary>
      public ImmutableArray<Zendeno.JobTaskType> Tasks;
   }

   internal enum JobTaskStatus
   {
      None,
      Pending,
      Running,
      Succeeded,
      Failed,
      Aborted,
   }

   internal enum MonitorStatus
   {
      Normal,
      Failed,
   }

   internal static class ObjectRights
   {
      public const int AllSpecific         = 0xFFFF;

      public const int Delete              = 0x00010000;
      public const int ReadPermissions     = 0x00020000;
      public const int ChangePermissions   = 0x00040000;
      public const int TakeOwnership       = 0x00080000;

      public const int StandardRead        = ReadPermissions;
      public const int StandardWrite       = ReadPermissions;
      public const int StandardExecute     = ReadPermissions;
      /// <summary>
      /// 0x000F0000 is Delete, ReadPermissions, ChangePermissions and TakeOwnership together.
      /// </summary>
      public const int StandardRequired    = 0x000F0000;

      /// <summary>
      /// 0x80000000 exceeds int.MaxValue, so unchecked wraps it to int.MinValue, the sign bit.
      /// </summary>
      public const int GenericRead         = unchecked((int)0x80000000);
      public const int GenericWrite        = 0x40000000;
      public const int GenericExecute      = 0x20000000;
      public const int GenericAll          = 0x10000000;
   }

   internal enum ProcessorAllocationResult
   {
      Occupied,
      Allocated,
      NotRequired,
   }

   [Flags]
   internal enum QueueRights
   {
      None              = 0x0000,
      View              = 0x0001,
      Manage            = 0x0002,
      Process           = 0x0004,
      Print             = 0x0008,
      ReadPermissions   = 0x00020000,
      ChangePermissions = 0x00040000,
      TakeOwnership     = 0x00080000,
      GenericRead       = 0x00020001,
      GenericWrite      = 0x00020002,
      /// <summary>
      /// GenericExecute is ReadPermissions | Process | Print, and GenericAll 0x000E000F sets all
      /// four low rights plus the three permission bits.
      /// </summary>
      GenericExecute    = 0x0002000C,
      GenericAll        = 0x000E000F,
   }

   [Flags]
   internal enum ServerRights
   {
      None              = 0x0000,
      View              = 0x0001,
      Manage            = 0x0002,
      ReadPermissions   = 0x00020000,
      ChangePermissions = 0x00040000,
      TakeOwnership     = 0x00080000,
      GenericRead       = 0x00020001,
      GenericWrite      = 0x00020002,
      GenericExecute    = 0x00020000,
      GenericAll        = 0x000E0003,
   }

   internal enum TransferDirection
   {
      None,
      ToServer,
      ToClient,
   }

   [Flags]
   internal enum UpdateObjectSecurityOptions
   {
      None               = 0x0000,
      Recursively        = 0x0001,
      ResetSubTreeDacl   = 0x0002,
      ResetSubTreeOwner  = 0x0004,
   }
}
