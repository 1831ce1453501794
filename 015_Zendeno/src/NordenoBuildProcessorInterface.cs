using System;
using System.Diagnostics;

namespace Zendeno
{
    // base class that is derived inside BuildProcessor.dll (and all other processors)
    // to forward log messages to Magics log
    public abstract class LogBase
    {
        // implement this method in your processor (derived class)
        public abstract void AddRecord(LogLevel level, string message);

        /// <summary>
        /// Derived classes must implement both overloads. The helpers below pass the args array
        /// through unchanged.
        /// </summary>
        public abstract void AddRecord(LogLevel level, string format,
            params object[] args);

        public void FatalError(string message)
        {
            AddRecord(LogLevel.FatalError, message);
        }

        public void FatalError(string format, params object[] args)
        {
            AddRecord(LogLevel.FatalError, format, args);
        }

        public void Error(string message)
        {
            AddRecord(LogLevel.Error, message);
        }

        public void Error(string format, params object[] args)
        {
            AddRecord(LogLevel.Error, format, args);
        }

        public void Warning(string message)
        {
            AddRecord(LogLevel.Warning, message);
        }

        public void Warning(string format, params object[] args)
        {
            AddRecord(LogLevel.Warning, format, args);
        }

        public void Info(string message)
        {
            AddRecord(LogLevel.Info, message);
        }

        public void Info(string format, params object[] args)
        {
            AddRecord(LogLevel.Info, format, args);
        }

        public void Trace(string message)
        {
            AddRecord(LogLevel.Trace, message);
        }

        public void Trace(string format, params object[] args)
        {
            AddRecord(LogLevel.Trace, format, args);
        }

        /// <summary>
        /// Calls to Debug are removed at compile time from any caller built without the DEBUG
        /// symbol, and so is the evaluation of their arguments. The caller's build settings decide
        /// this, not those of this assembly.
        /// </summary>
        [Conditional("DEBUG")]
        public void Debug(string message)
        {
            AddRecord(LogLevel.Debug, message);
        }

        /// <summary>
        /// Like the single-message Debug, this call and its args array vanish from callers compiled
        /// without DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        public void Debug(string format, params object[] args)
        {
            AddRecord(LogLevel.Debug, format, args);
        }
    }

    /// <summary>
    /// These are plain public fields with no validation, so any Guid or a null name can be stored.
    /// </summary>
    public sealed class ProcessorInformation
    {
        public Guid Id;
        public Guid CategoryId;
        public Guid InputFormatId;
        public Guid OutputFormatId;
        public string DisplayName;
        public string Description;
        public ProcessorFlags Flags;
    }

    /// <summary>
    /// Any use of these members outside an obsolete context produces a compiler warning. Code that
    /// must build warning-free should take the identifiers from elsewhere.
    /// </summary>
    [Obsolete("take these identifiers from the development documentation")]
    public static class ProcessorCategory
    {
        // Automatic part nesting and placement on the platform
        public static readonly Guid AutomaticPlacement =
            new Guid("0538CEA5-55DE-4669-9550-9B6C991D21B4");

        // preprocessing the platform for print (e.g. add supports)
        public static readonly Guid PrintPreprocessing =
            new Guid("4F28D61A-48D4-4831-AD55-26E773905C7D");

        public static readonly Guid PrintConsumptionEstimations =
            new Guid("6F10334D-6BF0-4AD8-8002-C4A523862964");

        // automatic part configuration
        // (add supports, automatic surface stacking, ...)
        public static readonly Guid ConfigurePart =
            new Guid("9F1BAD27-BA22-432D-8C9C-ADF3F1DCA78F");

        // automatic platform configuration
        // (based on the platform contents, add supports, automatic surface stacking, ...)
        public static readonly Guid ConfigurePlatform =
            new Guid("B9B18393-75A3-4F31-92BA-2C14762AB50E");

        // create an empty AMX platform based on device configuration and a list of AMX parts
        public static readonly Guid CreateEmptyPlatform =
            new Guid("184362B6-AA6B-4B54-9C3F-CE7405043EC1");

        public static readonly Guid GetDeviceConfiguration =
            new Guid("54F2B662-8CA1-4E38-BD3D-B1587AE86694");

        public static readonly Guid GetPlatformInformation =
            new Guid("9E5F365C-77D5-4EEA-9820-D44A3F9B0E95");
    }

    [Obsolete("take these identifiers from the development documentation")]
    public static class ProcessorInputFormat
    {
        public static readonly Guid None = Guid.Empty;

        // AMX input formats
        public static readonly Guid Amx = new Guid("63101ECC-8173-482B-9F7A-EA417AA5CBAD");
        public static readonly Guid AmxMetadataOnly = new Guid("FE9517AB-C620-4E3F-9B60-8124D72D09C2");
        public static readonly Guid AmxParts = new Guid("772DC3DA-B057-41F1-B750-70F37EA9A534");
        public static readonly Guid AmxPartsMetadataOnly = new Guid("177D1154-2932-4BD3-A32C-6186112C2331");
        public static readonly Guid AmxPlatform = new Guid("C32103AE-5ED6-40EF-A87D-199A9C4428F0");

        // Input format used for configuring AMX platforms
        public static readonly Guid ExternalProperties = new Guid("F32CF2B9-C58C-464C-BFD1-77F3402140FE");
        public static readonly Guid ExternalPartProperties = new Guid("C6BFB316-0DF3-421B-A6E1-2A7A711CF555");
        public static readonly Guid ExternalPlatformProperties = new Guid("D69B1D74-A6BE-487E-855B-1CDC98CA0E75");

        // generate substrate from parameters
        public static readonly Guid PlatformCreationParameters = new Guid("845F9D1F-5868-4CC4-B789-E40DFC016669");
    }

    [Obsolete("take these identifiers from the development documentation")]
    public static class ProcessorOutputFormat
    {
        /// <summary>
        /// Each output id is the same Guid value as its input counterpart, so an output format can
        /// be compared directly with the next processor's input format.
        /// </summary>
        public static readonly Guid None = ProcessorInputFormat.None;

        // formats from input
        public static readonly Guid Amx = ProcessorInputFormat.Amx;
        public static readonly Guid AmxMetadataOnly = ProcessorInputFormat.AmxMetadataOnly;
        public static readonly Guid AmxParts = ProcessorInputFormat.AmxParts;
        public static readonly Guid AmxPartsMetadataOnly = ProcessorInputFormat.AmxPartsMetadataOnly;
        public static readonly Guid AmxPlatform = ProcessorInputFormat.AmxPlatform;
        public static readonly Guid ExternalProperties = ProcessorInputFormat.ExternalProperties;
        public static readonly Guid ExternalPartProperties = ProcessorInputFormat.ExternalPartProperties;
        public static readonly Guid ExternalPlatformProperties = ProcessorInputFormat.ExternalPlatformProperties;

        // mimmic workflow output format
        public static readonly Guid PlatformInformation = new Guid("DADDF132-956A-4EEC-A27F-F31C9AA542CD");
    }

    // enumeration of known sensors on a printer
    // (all sensors might not be available on your device)
    [Obsolete("take these identifiers from the development documentation")]
    public static class KnownSensors
    {
        // information about the current build
        public const string CurrentLayerIndex = "BP.Build.CurrentLayer.Index";
        /// <summary>
        /// These are compile-time constants copied into calling assemblies, so changing a key
        /// string takes effect there only after those assemblies are rebuilt.
        /// </summary>
        public const string TotalLayers = "BP.Build.NumberOfLayers";
        public const string UploadId = "BP.Build.UploadId";
        public const string PrintStartTime = "BP.Build.StartTime"; // time at which printing actually started
        public const string PrintEndTime = "BP.Build.EndTime"; // time at which printing actually ended
        public const string EstimatedPrintEndTime = "BP.Build.EstimatedEndTime"; // estimated time at which printing will end
        public const string EstimatedPrintDuration = "BP.Build.EstimatedDuration"; // estimated duration of the printing process
        public const string PrintProgress = "BP.Build.Progress"; // progress percentage of the current printing process
        public const string LayerThickness = "BP.Layer.Thickness";

        // information about the printing device
        public const string DeviceStartTime = "BP.Device.StartTime";
        public const string DeviceStatus = "BP.Device.Status";

        public const string PrintAttachmentName = "BP.Build.Attachment.Name";
    }

    // log levels represented by bit flags. Some APIs allow providing multiple log levels
    // to report messages
    [Flags]
    public enum LogLevel : uint
    {
        /// <summary>
        /// With value 0, HasFlag(None) is always true, so test specific bits instead. Levels
        /// combine by OR: Error | Warning is 2 | 4 = 6.
        /// </summary>
        None = 0,
        FatalError = 1,
        Error = 1 << 1,
        Warning = 1 << 2,
        Info = 1 << 3,
        Trace = 1 << 4,
        Debug = 1 << 5
    }

    /// <summary>
    /// This enum is exposed to COM, so COM clients see these numeric values and renumbering them
    /// changes what those clients receive.
    /// </summary>
    [Flags]
    [System.Runtime.InteropServices.ComVisible(true)]
    public enum ProcessorFlags : uint
    {
        None = 0,

        /// <summary>
        /// processor is not supposed to be displayed to the user
        /// </summary>
        NonBrowsable = 1,

        /// <summary>
        /// processor should be only used in pipelines, does not make any sense for standalone usage
        /// </summary>
        AuxiliaryRole = 1 << 1,
        /// <summary>
        /// This alias shares bit 2 with AuxiliaryRole, so setting or testing either name sets or
        /// tests the same bit, and ToString may print either name.
        /// </summary>
        IsPrinterDriverRequired = AuxiliaryRole,

        // processor may run in concurrent context with other processors
        ConcurrentExecution = 1 << 2,

        CanUpload = 1 << 3
    }
}
