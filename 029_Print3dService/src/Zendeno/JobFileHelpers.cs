using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Zendeno
{
    /// <summary>
    /// A bit set stored as uint: combine flags with | and test them with &amp;. For example,
    /// ProcessOnly | KeepInQueue = 2 | 8 = 10. Bit 12 has no member.
    /// </summary>
    [Flags]
    [DataContract(Namespace = "http://www.nordeno.com/Print3D/2011/10")]
    public enum JobFlag : uint
    {
        // When a job is dispatched to a particular driver if that driver is the target driver then the job is
        //  by default kept in queue (KeepInQueue) while it is processing.
        //  When the process task completes if the flag is set to ProcessOnly then a copy of the job is made
        //  to the driver.  The dispatcher then determines if the other drivers want to process the job to.
        //  Download the job back to the origin driver.  If the other driver does not have ProcessOnly set
        //  then the job is marked to print.  A copy is made back on the origin driver so it can also print.
        //  The original job remains in queue.  Print output is selected from the origin driver which was the
        //  last remote copy update.  The original job is removed from the queue.

        //  Local Flags

        //  Note:  These flags are for local copies.  Remote copies should not use the flags.
        //  Remote copies of CAD jobs can use the ProcessOnly flag.

        [EnumMember] None = 0,
        /// <summary>
        /// Only members with EnumMember are in the data contract. The XmlIgnore aliases below reuse
        /// these values, so a value set through an alias travels under the primary name.
        /// </summary>
        [EnumMember] ProcessLocally = (1u << 0),
        [EnumMember] ProcessOnly = (1u << 1),
        [EnumMember] VisibleRemotely = (1u << 2),
        [EnumMember] KeepInQueue = (1u << 3),
        [EnumMember] Remote = (1u << 4),
        [EnumMember] ProcessAlways = (1u << 5),
        [EnumMember] InvisibleToUI = (1u << 6),
        [EnumMember] OverwriteOutput = (1u << 7),
        [EnumMember] RemotelyNotVisible = (1u << 8),
        [EnumMember] MassImport = (1u << 9),
        [EnumMember] OverwriteSpawnedJobs = (1u << 10),
        [EnumMember] ProduceTransferable = (1u << 11),
        [EnumMember] Print = (1u << 13),
        [EnumMember] PurgeFilesWhenDone = (1u << 14),

        //  Other names of the flags above.
        [XmlIgnore] RemotelyVisible = VisibleRemotely,
        [XmlIgnore] KeepWhenDone = KeepInQueue,
        /// <summary>
        /// NonBrowsable and Hidden both equal InvisibleToUI (64). Setting either one sets the same
        /// bit.
        /// </summary>
        [XmlIgnore] NonBrowsable = InvisibleToUI,
        [XmlIgnore] Hidden = InvisibleToUI,
        [XmlIgnore] Overwrite = OverwriteOutput,
        [XmlIgnore] OverwriteOutputDirectory = OverwriteOutput,
        /// <summary>
        /// PreprocessFiles, HasOutputDirectory and SaveUra are all ProcessOnly (2). Testing one of
        /// them is testing all of them.
        /// </summary>
        [XmlIgnore] PreprocessFiles = ProcessOnly, // The job's files are processed into its output directory.
        [XmlIgnore] HasOutputDirectory = ProcessOnly,
        [XmlIgnore] SaveUra = ProcessOnly // The processed output is saved into the output directory.
    }

    /// <summary>
    /// Several bits can be set at once, so test a status with masks rather than ==. For example,
    /// (status &amp; ProcessingMask) != 0 is true for Processing | Paused. Bit 31 (Error) is why
    /// the base type is uint.
    /// </summary>
    [Flags]
    [DataContract(Namespace = "http://www.nordeno.com/Print3D/2011/10")]
    public enum JobStatus : uint
    {
        [EnumMember] None = 0x00,
        [EnumMember] Transferring = 0x1,
        [EnumMember] Transferred = 0x2,
        [EnumMember] Processing = 0x4,
        [EnumMember] Processed = 0x8,
        [EnumMember] Uploading = 16,
        [EnumMember] Uploaded = 32,
        [EnumMember] Printing = 64,
        [EnumMember] Printed = 128,
        [EnumMember] Completed = 256,
        [EnumMember] Aborting = 512,
        [EnumMember] Deleting = 1024,
        [EnumMember] Deleted = 2048,
        [EnumMember] Paused = 4096,
        [EnumMember] DeletedAndSynchronized = 1u << 13,
        /// <summary>
        /// Aliases of Aborting (512), as are Aborted, Canceled and CancellingRequested. These
        /// states cannot be told apart by value.
        /// </summary>
        [XmlIgnore] PendingAbortionRemotely = Aborting, // Marked for abortion (aborted or removed while it runs): the scheduler cancels its task.
        [XmlIgnore] Retracted = Paused, // Held (paused, or aborted while it ran): the scheduler leaves it.
        [EnumMember] Resuming = 1u << 16,
        [EnumMember] Heating = 1u << 25,
        [EnumMember] Scanning = 1u << 26,
        [EnumMember] Error = 1u << 31,
        // Other names of the states above.
        [XmlIgnore] Transfered = Transferred,
        [XmlIgnore] UserCanStart = Printing, // Sent to the printer: it prints when the device starts it.
        /// <summary>
        /// The only alias that combines two bits: Processed | Transferred = 8 | 2 = 10.
        /// </summary>
        [XmlIgnore] TransferedBack = (Processed | Transferred), // The output came back after the processing.
        [XmlIgnore] Validating = Transferring, // Its files come from another service.
        [XmlIgnore] Ignored = Completed, // The scheduler leaves it.
        [XmlIgnore] Postprocessing = Processing,
        [XmlIgnore] Preprocessing = Processing,
        [XmlIgnore] Preprocessed = Processed,
        [XmlIgnore] UploadedAsync = Uploaded,
        [XmlIgnore] OnHold = Paused,
        [XmlIgnore] DataUploadReceived = Uploaded,
        [XmlIgnore] WaitingUploadResult = Uploaded,
        [XmlIgnore] Executing = Uploaded, // Loaded on the device.
        [XmlIgnore] PrintingOrProductionStarted = Printed, // The print task needs no scheduling any more.
        [XmlIgnore] WaitingForPrint = Processed,
        [XmlIgnore] Finished = Completed,
        [XmlIgnore] Aborted = Aborting,
        [XmlIgnore] Busy = Processing, // Its files are processed: it is cancelled without the printer.
        [XmlIgnore] Canceled = Aborting,
        [XmlIgnore] CancellingRequested = Aborting,
        [XmlIgnore] Waiting = Processed, // Processed: it waits for the printer.
        [XmlIgnore] PausingRequested = Paused,
        [XmlIgnore] Failed = Error,
        [XmlIgnore] ErrorFlag = Error,
        [XmlIgnore] InProgress = ProcessingMask,
        [XmlIgnore] Draft = Paused, // Kept back (e.g. submitted paused): it is cancelled without the printer.
        /// <summary>
        /// TransitMask adds Aborting to ProcessingMask: 85 | 512 = 597.
        /// </summary>
        [XmlIgnore] ProcessingMask = (Transferring | Processing | Uploading | Printing), // = 85
        [XmlIgnore] ProcessedMask = (Transferred | Processed | Uploaded | Printed | Completed), // = 426
        [XmlIgnore] TransitMask = (ProcessingMask | Aborting) // = 597
    };
}
namespace Zendeno
{
    /// <summary>
    /// Not a flags enum: the values run 0, 1, 2 … in declaration order. Inserting a member
    /// renumbers every member after it, and the aliases follow their targets.
    /// </summary>
    [DataContract(Namespace = "http://www.nordeno.com/Print3D/2011/10")]
    public enum DeviceStatus
    {
        // ReSharper disable MemberHidesStaticFromOuterClass
        [EnumMember] None,
        [EnumMember] Offline,
        [EnumMember] Free,
        [EnumMember] ReadyToPrint,
        [EnumMember] Printing,
        [EnumMember] PrintingPaused,
        [EnumMember] PrintingAborted,
        [EnumMember] Error,
        [EnumMember] Printed,
        [EnumMember] UserIntervention,
        [EnumMember] Busy,
        [EnumMember] Connected,
        [EnumMember] Starting,
        [EnumMember] Preparing,
        [EnumMember] Executing,
        [EnumMember] Aborting,
        [EnumMember] Stopped,
        // Other names of the states above.
        [XmlIgnore] Unknown = None,
        [XmlIgnore] NotAvailable = None,
        [XmlIgnore] Idle = Free,
        [XmlIgnore] Ready = ReadyToPrint,
        [XmlIgnore] JobLoaded = ReadyToPrint,
        [XmlIgnore] Building = Printing,
        [XmlIgnore] Paused = PrintingPaused,
        [XmlIgnore] Aborted = PrintingAborted,
        [XmlIgnore] Canceled = PrintingAborted,
        [XmlIgnore] Failed = Error,
        [XmlIgnore] Completed = Printed,
        [XmlIgnore] Finished = Printed,
        [XmlIgnore] UserInterventionRequired = UserIntervention
        // ReSharper restore MemberHidesStaticFromOuterClass
    }

}
