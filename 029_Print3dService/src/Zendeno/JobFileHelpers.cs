using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Zendeno
{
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
        [EnumMember] ProcessLocally = (1u << 0),
        [EnumMember] ProcessOnly = (1u << 1),
        [EnumMember] VisibleRemotely = (1u << 2),
        [EnumMember] KeepInQueue = (1u << 3),
        [EnumMember] Remote = (1u << 4),
        [EnumMember] ProcessAlways = (1u << 5),
        [EnumMember] InvisibleToUI = (1u << 6),
        [EnumMember] OverwriteOutput = (1u << 7)
    }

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
        [EnumMember] Error = 1u << 31,
        [XmlIgnore] ProcessingMask = (Transferring | Processing | Uploading | Printing), // = 85
        [XmlIgnore] ProcessedMask = (Transferred | Processed | Uploaded | Printed | Completed), // = 426
        [XmlIgnore] TransitMask = (ProcessingMask | Aborting) // = 597
    };
}
namespace Zendeno
{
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
        [EnumMember] Busy
        // ReSharper restore MemberHidesStaticFromOuterClass
    }

}
