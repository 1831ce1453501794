/*
 * Describes one access right for the permission editor: its mask and display name, plus flags that
 * AccessControlEditor turns into SI_ACCESS flags and inherit flags.
 */
namespace CommonUI
{
    public struct  AccessRightDescription
    {
        public uint Mask { get; set; }
        public string Name { get; set; }
        public bool IsGeneral { get; set; }
        public bool IsSpecific { get; set; }
        public bool IsContainerSpecific { get; set; }
        public bool IsPropertySpecific { get; set; }
        public bool IsContainerInherit { get; set; }
        public bool IsInheritOnly { get; set; }
        public bool IsObjectInherit { get; set; }
    }
}
