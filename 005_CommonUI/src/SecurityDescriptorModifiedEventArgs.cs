/*
 * Reports an applied edit to the SecurityDescriptorModified handler: which sections changed and
 * the new descriptor.
 */
namespace CommonUI
{
    using System;
    using System.Security.AccessControl;

    public sealed class SecurityDescriptorModifiedEventArgs : EventArgs
    {
        public SecurityDescriptorModifiedEventArgs(SecurityInfos modifiedInfos, RawSecurityDescriptor modifiedParts, bool resetSubTree)
        {
            this.ModifiedInfos = modifiedInfos;
            this.ModifiedParts = modifiedParts;
            this.ResetSubTree = resetSubTree;
        }

        public SecurityInfos ModifiedInfos { get; private set; }
        public RawSecurityDescriptor ModifiedParts { get; private set; }
        /// <summary>
        /// True when the editor's mask asked to reset the DACL tree or to apply the owner
        /// recursively.
        /// </summary>
        public bool ResetSubTree { get; private set; }
    }
}
