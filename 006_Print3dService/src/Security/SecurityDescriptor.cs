namespace Print3dService
{
    /// <summary>
    /// A security descriptor in its SDDL form, with the revision counted up by each change applied to it.
    /// </summary>
    public struct SecurityDescriptor
    {
        public string SddlForm { get; set; }

        public int Revision { get; set; }
    }
}
