/*
 * Holds fixed GUID identifiers as static read-only fields, grouped by name into print attachment,
 * print information, and device state and location sets. They are created from literals when the
 * class is first used. Editing a literal gives that field a different identity.
 */
using System;

namespace Print3dService
{
  internal static class KnownFileBatch
  {
    /// <summary>
    /// These four values belong to the print attachment group.
    /// </summary>
    public static readonly Guid PrintAttachments            = new Guid("F7DF6941-E945-42C3-9EE0-B7E507883EEA");
    public static readonly Guid IncompletePrintAttachments  = new Guid("A57ABD11-73B6-40B8-9B95-CFC60F4D597D");
    public static readonly Guid PrintAttachmentsAvailable   = new Guid("0F585337-1E41-49CC-A9DF-5BE1E1131CD9");
    public static readonly Guid PrintAttachmentsComplete    = new Guid("B21F2BFC-F620-4E00-8C6F-B09D9AF141FF");

    /// <summary>
    /// These three values belong to the print information group.
    /// </summary>
    public static readonly Guid PrintInformation            = new Guid("B4913B26-D6DB-4E35-A548-82C9541491EB");
    public static readonly Guid PrintInformationAvailable   = new Guid("026C2323-A42A-4C23-A044-0D3B11034A19");
    public static readonly Guid PrintInformationComplete    = new Guid("D50D0E78-A479-4176-9B16-402C002ABC9E");

    public static readonly Guid DeviceStates                = new Guid("BC17ED04-AA26-4AB2-A175-1E3A341F17B9");
    public static readonly Guid UnmanagedLocation           = new Guid("054D9DA5-4A12-4DFE-BC1B-77D271ADE39A");
  }
}
