/*
 * Carries a request for security descriptor parts. The handler reads RequestedInfos and Default
 * and sets RequestedParts, which AccessControlEditor returns to the editor.
 */
namespace CommonUI
{
    using System;
    using System.Security.AccessControl;

    public sealed class SecurityDescriptorRequestedEventArgs : EventArgs
    {
        public SecurityDescriptorRequestedEventArgs(SecurityInfos requestedInfos, bool isDefault)
        {
            this.RequestedInfos = requestedInfos;
            this.Default = isDefault;
        }

        public SecurityInfos RequestedInfos { get; private set; }
        /// <summary>
        /// Settable by the handler. It stays null unless the handler assigns it.
        /// </summary>
        public RawSecurityDescriptor RequestedParts { get; set; }
        public bool Default { get; private set; }
    }
}
