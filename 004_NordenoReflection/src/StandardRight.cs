namespace Nordeno.Security {
    /// <summary>
    /// The standard access rights that every securable object has besides its specific rights.
    /// </summary>
    [System.Flags]
    public enum StandardRight : uint {
        ReadControl = 0x00020000,
        WriteDac = 0x00040000,
        WriteOwner = 0x00080000
    }
}
