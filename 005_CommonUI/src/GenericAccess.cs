/*
 * Carries an ACE's object type, flags and mask into and out of MapGeneric.
 */
namespace CommonUI
{
    using System;
    using System.Security.AccessControl;

    internal struct GenericAccess
    {
        public Guid ObjectType { get; set; }
        public AceFlags AceFlags { get; set; }
        public int Mask { get; set; }
    }
}
