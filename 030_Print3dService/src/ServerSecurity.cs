/*
 * Builds and tracks a Windows security descriptor for the service, using its own ServerRights
 * access mask. ObjectSecurityBase adds a revision number to CommonObjectSecurity. Pending edits
 * must be committed with CommitUpdates, which bumps the revision, before the descriptor can be
 * read back, and UpdateSecurityDescriptor refreshes a caller's older copy. ServerSecurity creates
 * a default descriptor by adding allow rules and passing them through the native private object
 * security call with the owner's token. It then checks access for an identity against a fixed
 * generic mapping.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using Nordeno.IO;
using Nordeno.Runtime.InteropServices;
using Nordeno.Security;
using Zendeno;

// ReSharper disable BitwiseOperatorOnEnumWithoutFlags

namespace Print3dService
{
    /// <summary>
    /// Binds the generic access rule to ServerRights; each overload passes its arguments straight
    /// to the base.
    /// </summary>
    internal sealed class ServerAccessRule : AccessRule<ServerRights>
    {
        public ServerAccessRule(string identity, ServerRights rights, AccessControlType type) : base(identity, rights, type) {}
        public ServerAccessRule(IdentityReference identity, ServerRights rights, AccessControlType type) : base(identity, rights, type) {}
        public ServerAccessRule(string identity, ServerRights rights, InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AccessControlType type) : base(identity, rights, inheritanceFlags, propagationFlags, type) {}
        public ServerAccessRule(IdentityReference identity, ServerRights rights, InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AccessControlType type) : base(identity, rights, inheritanceFlags, propagationFlags, type) {}
    }

    internal abstract class ObjectSecurityBase : CommonObjectSecurity
    {
        /// <summary>
        /// Starts at the loaded revision and rises by one for each commit of pending edits.
        /// </summary>
        private int  _revision;

        protected ObjectSecurityBase(bool isContainer) : base(isContainer) {}

        protected ObjectSecurityBase(bool isContainer, SecurityDescriptor securityDescriptor) : base(isContainer)
        {
            // A descriptor must carry SDDL text and a revision of at least 1. After loading, the
            // modified flags are cleared so the load itself is not seen as a pending edit.
            if (securityDescriptor.SddlForm == null) throw new ArgumentException("Unspecified SDDL form.");
            if (securityDescriptor.Revision < 1) throw new IndexOutOfRangeException("Invalid revision number.");
            SetSecurityDescriptorSddlForm(securityDescriptor.SddlForm);
            SecurityDescriptorModified = false;
            _revision = securityDescriptor.Revision;
        }

        private bool SecurityDescriptorModified
        {
            // Reads true if the owner, group, access rules or audit rules changed since the last
            // reset. The setter sets or clears all four flags together.
            get {ReadLock(); try {return OwnerModified || GroupModified || AccessRulesModified || AuditRulesModified;} finally {ReadUnlock();}}
            set {WriteLock(); try { OwnerModified = value; GroupModified = value; AccessRulesModified = value; AuditRulesModified = value;} finally {WriteUnlock();}}
        }

        public SecurityDescriptor GetSecurityDescriptor()
        {
            ReadLock();
            try
            {
                // Uncommitted edits block reading, so the returned SDDL always matches its
                // revision number.
                if (SecurityDescriptorModified) throw new InvalidOperationException("Security descriptor modified.");
                return new SecurityDescriptor
                {
                    SddlForm = GetSecurityDescriptorSddlForm(AccessControlSections.All),
                    Revision = _revision
                };
            }
            finally {ReadUnlock();}
        }

        public void CommitUpdates()
        {
            WriteLock();
            try
            {
                if (SecurityDescriptorModified)
                {
                    // The revision rises once per commit, however many edits were made; with
                    // nothing pending it is unchanged.
                    ++_revision;
                    SecurityDescriptorModified = false;
                }
            }
            finally {WriteUnlock();}
        }

        public bool UpdateSecurityDescriptor(ref SecurityDescriptor securityDescriptor)
        {
            WriteLock();
            try
            {
                // A pending edit counts as the next revision. For example, at revision 3 with
                // edits pending: a caller at 4 gets false, a caller at 2 receives the current SDDL
                // and 4, and a caller at 5 gets ObsoleteSecurityDescriptorException.
                int revision = SecurityDescriptorModified ? _revision + 1 : _revision;
                if (securityDescriptor.Revision > revision) throw new ObsoleteSecurityDescriptorException();
                if (securityDescriptor.Revision < revision)
                {
                    securityDescriptor.SddlForm = GetSecurityDescriptorSddlForm(AccessControlSections.All);
                    securityDescriptor.Revision = revision;
                    return true;
                }
                return false;
            }
            finally {WriteUnlock();}
        }

        /// <summary>
        /// Auditing is not supported, so both the audit rule type and the audit rule factory throw.
        /// </summary>
        public override Type AuditRuleType {get {throw new NotSupportedException();}}

        public override AuditRule AuditRuleFactory(IdentityReference identityReference, int accessMask, bool isInherited, InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AuditFlags flags)
        {
            throw new NotSupportedException();
        }
    }

    internal sealed class ServerSecurity : ObjectSecurityBase
    {
        /// <summary>
        /// The descriptor is always created as a container, so its rules can carry inheritance
        /// flags.
        /// </summary>
        private const bool _isContainer = true;

        private ServerSecurity() : base(_isContainer) {}

        public ServerSecurity(SecurityDescriptor securityDescriptor) : base(_isContainer, securityDescriptor) {}

        public static ServerSecurity CreateDefault(WindowsIdentity ownerIdentity)
        {
            var securityDescriptor = new ServerSecurity();
            foreach (var sid in new[] {KnownSid.CreatorOwner, KnownSid.BuiltinAdministrators, KnownSid.LocalSystem})
            {
                // First set: inherit-only rules with a raw rights mask for creator owner,
                // administrators and local system. They apply to child objects, not to the server
                // itself.
                securityDescriptor.AddAccessRule(new ServerAccessRule(sid, (ServerRights)0x10000000, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
            }
            foreach (var sid in new[] {AccessControlHelper.GetUserSid(ownerIdentity), KnownSid.BuiltinAdministrators, KnownSid.LocalSystem})
            {
                // Second set: full rights on the server itself for the owner identity's user SID,
                // administrators and local system.
                securityDescriptor.AddAccessRule(new ServerAccessRule(sid, ServerRights.GenericAll, AccessControlType.Allow));
            }
            foreach (var sid in new[] {KnownSid.AuthenticatedUser, KnownSid.BuiltinUsers})
            {
                // Third set: inherit-only rules with a second raw mask for authenticated users and
                // built-in users. The cast is wrapped in unchecked because the literal is above
                // int.MaxValue.
                securityDescriptor.AddAccessRule(new ServerAccessRule(sid, unchecked((ServerRights)0xA0000000), InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow));
            }
            foreach (var sid in new[] {KnownSid.AuthenticatedUser, KnownSid.BuiltinUsers})
            {
                // Last set: read rights on the server itself for the same two groups.
                securityDescriptor.AddAccessRule(new ServerAccessRule(sid, ServerRights.GenericRead, AccessControlType.Allow));
            }
            // CreatePrivateObjectSecurityEx turns the rules into the final descriptor in native
            // memory, using the owner's token and container auto-inheritance. On failure, the last
            // Win32 error is written to debug output and thrown.
            if (!NativeMethods.CreatePrivateObjectSecurityEx(null, securityDescriptor.GetSecurityDescriptorBinaryForm(), out IntPtr resultSecurityDescriptor, null, IsContainer:true, AutoInheritFlags:NativeMethods.AutoInheritFlags.Container, ClientToken:ownerIdentity.Token, GenericMapping:ref _genericMapping))
            {
                Debug.WriteLine(MarshalEx.GetLastWin32ErrorMessage());
                MarshalEx.ThrowExceptionForLastWin32Error();
            }
            try
            {
                // The native result is converted to SDDL and wrapped as revision 1, the lowest
                // value the constructor accepts.
                var sddl = AccessControlHelper.GetSecurityDescriptor(resultSecurityDescriptor).GetSddlForm(AccessControlSections.All);
                return new ServerSecurity(new SecurityDescriptor {SddlForm = sddl, Revision = 1});
            }
            finally
            {
                // The native descriptor is released in every case. If the release itself fails,
                // the process stops through FailFast.
                if (!NativeMethods.DestroyPrivateObjectSecurity(ref resultSecurityDescriptor))
                {
                    string message = MarshalEx.GetLastWin32ErrorMessage();
                    Environment.FailFast("DestroyPrivateObjectSecurity() failed: " + message);
                }
            }
        }

        public bool AccessCheck(WindowsIdentity identity, ServerRights desiredAccess, AccessCheckOptions options)
        {
            // Access checks and maximum-rights queries use the same generic mapping as creation,
            // so generic bits resolve the same way in every case.
            return AccessControlHelper.AccessCheck(identity, (int)desiredAccess, this, _genericMapping, options);
        }

        public ServerRights GetMaximumAllowedRights(WindowsIdentity identity)
        {
            return (ServerRights)AccessControlHelper.GetMaximumAllowedRights(identity, this, _genericMapping);
        }

        #region Misc

        public override Type AccessRightType {get {return typeof(ServerRights);}}
        public override Type AccessRuleType {get {return typeof(ServerAccessRule);}}
        public override AccessRule AccessRuleFactory(IdentityReference identityReference, int accessMask, bool isInherited, InheritanceFlags inheritanceFlags, PropagationFlags propagationFlags, AccessControlType type)
        {
            // Rebuilds rules read back from the descriptor as ServerAccessRule, casting the raw
            // mask to ServerRights.
            return new ServerAccessRule(identityReference, (ServerRights)accessMask, inheritanceFlags, propagationFlags, type);
        }

        #endregion

        /// <summary>
        /// A fixed generic-to-specific rights mapping, shared by descriptor creation and every
        /// access check; the native creation call takes it by ref.
        /// </summary>
        private static  GenericMapping   _genericMapping = new GenericMapping {GenericRead = 0x20001, GenericWrite = 0x20002, GenericExecute = 0x20000, GenericAll = 0xE0003};
    }
}
