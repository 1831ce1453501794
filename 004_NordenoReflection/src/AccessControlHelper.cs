namespace Nordeno.Security {
    /// <summary>
    /// Security descriptor helpers and access checks done on managed descriptors (no advapi32 needed).
    /// </summary>
    /// <remarks>
    /// Where the platform gives no token (Mono: WindowsIdentity.User and .Groups are not implemented), a non-anonymous
    /// identity is the process's own and is checked as LocalSystem with the groups of its token (Administrators, Everyone,
    /// Authenticated Users), the identity a Windows service runs under.
    /// </remarks>
    public static class AccessControlHelper {
        private const int ReadControl = 0x00020000;
        private const int WriteDac = 0x00040000;

        /// <summary>
        /// Reads the self-relative security descriptor at the pointer.
        /// </summary>
        public static System.Security.AccessControl.RawSecurityDescriptor GetSecurityDescriptor(System.IntPtr securityDescriptor) {
            return new System.Security.AccessControl.RawSecurityDescriptor(GetSecurityDescriptorBytes(securityDescriptor), 0);
        }

        /// <summary>
        /// Reads the security descriptor of the object security.
        /// </summary>
        public static System.Security.AccessControl.RawSecurityDescriptor GetSecurityDescriptor(System.Security.AccessControl.ObjectSecurity objectSecurity) {
            return new System.Security.AccessControl.RawSecurityDescriptor(objectSecurity.GetSecurityDescriptorBinaryForm(), 0);
        }

        /// <summary>
        /// The identity of the calling thread: its impersonation token, else the process's.
        /// </summary>
        public static System.Security.Principal.WindowsIdentity GetCurrentIdentity() {
            return System.Security.Principal.WindowsIdentity.GetCurrent(true) ?? System.Security.Principal.WindowsIdentity.GetCurrent();
        }

        /// <summary>
        /// Copies the self-relative security descriptor at the pointer; its length follows from its owner, group and ACLs.
        /// </summary>
        public static byte[] GetSecurityDescriptorBytes(System.IntPtr securityDescriptor) {
            int length = 20;
            for (int n = 0; n < 4; ++n) {
                int offset = System.Runtime.InteropServices.Marshal.ReadInt32(securityDescriptor, 4 + 4 * n);
                if (offset != 0) {
                    int size = n < 2
                        ? 8 + 4 * System.Runtime.InteropServices.Marshal.ReadByte(securityDescriptor, offset + 1)
                        : (ushort)System.Runtime.InteropServices.Marshal.ReadInt16(securityDescriptor, offset + 2);
                    length = System.Math.Max(length, offset + size);
                }
            }
            byte[] bytes = new byte[length];
            System.Runtime.InteropServices.Marshal.Copy(securityDescriptor, bytes, 0, length);
            return bytes;
        }

        /// <summary>
        /// Puts the DACL in canonical order: explicit denials, explicit grants, then the inherited entries in their order.
        /// </summary>
        public static void CanonicalizeDacl(ref System.Security.AccessControl.RawSecurityDescriptor securityDescriptor) {
            System.Security.AccessControl.RawAcl dacl = securityDescriptor.DiscretionaryAcl;
            if (dacl == null) {
                return;
            }
            var aces = new System.Collections.Generic.List<System.Security.AccessControl.GenericAce>();
            foreach (System.Security.AccessControl.GenericAce ace in dacl) {
                aces.Add(ace);
            }
            var canonical = new System.Security.AccessControl.RawAcl(dacl.Revision, aces.Count);
            foreach (System.Security.AccessControl.GenericAce ace in System.Linq.Enumerable.OrderBy(aces, a => a.IsInherited ? 2 : a.AceType == System.Security.AccessControl.AceType.AccessDenied || a.AceType == System.Security.AccessControl.AceType.AccessDeniedObject ? 0 : 1)) {
                canonical.InsertAce(canonical.Count, ace);
            }
            securityDescriptor.DiscretionaryAcl = canonical;
        }

        public static byte[] GetBinaryForm(this System.Security.AccessControl.GenericSecurityDescriptor securityDescriptor) {
            byte[] binaryForm = new byte[securityDescriptor.BinaryLength];
            securityDescriptor.GetBinaryForm(binaryForm, 0);
            return binaryForm;
        }

        public static System.Security.AccessControl.AceQualifier GetAceQualifier(this System.Security.AccessControl.AccessControlType type) {
            return type == System.Security.AccessControl.AccessControlType.Allow ? System.Security.AccessControl.AceQualifier.AccessAllowed : System.Security.AccessControl.AceQualifier.AccessDenied;
        }

        /// <summary>
        /// Tells whether the descriptor grants the identity all the desired rights; generic rights are mapped first.
        /// </summary>
        public static bool AccessCheck(System.Security.Principal.WindowsIdentity identity, int desiredAccess, System.Security.AccessControl.ObjectSecurity security, GenericMapping genericMapping, AccessCheckOptions options) {
            Zendeno.NativeMethods.MapGenericMask(ref desiredAccess, ref genericMapping);
            bool granted = (GetMaximumAllowedRights(identity, security, genericMapping) & desiredAccess) == desiredAccess;
            if (!granted && options.HasFlag(AccessCheckOptions.ThrowOnFailure)) {
                throw new System.UnauthorizedAccessException();
            }
            return granted;
        }

        public static int GetMaximumAllowedRights(System.Security.Principal.WindowsIdentity identity, System.Security.AccessControl.ObjectSecurity security, GenericMapping genericMapping) {
            return GetMaximumAllowedRights(identity, new System.Security.AccessControl.RawSecurityDescriptor(security.GetSecurityDescriptorBinaryForm(), 0), genericMapping);
        }

        /// <summary>
        /// The rights the descriptor grants the identity: its effective ACEs in order, each right decided by the first
        /// entry that names it; the owner always has READ_CONTROL and WRITE_DAC; a null DACL grants everything.
        /// </summary>
        public static int GetMaximumAllowedRights(System.Security.Principal.WindowsIdentity identity, System.Security.AccessControl.GenericSecurityDescriptor securityDescriptor, GenericMapping genericMapping) {
            System.Collections.Generic.HashSet<System.Security.Principal.SecurityIdentifier> sids = GetSids(identity);
            var descriptor = new System.Security.AccessControl.RawSecurityDescriptor(GetBinaryForm(securityDescriptor), 0);
            if (descriptor.DiscretionaryAcl == null) {
                return genericMapping.GenericAll;
            }
            int granted = 0, denied = 0;
            foreach (System.Security.AccessControl.GenericAce ace in descriptor.DiscretionaryAcl) {
                var knownAce = ace as System.Security.AccessControl.KnownAce;
                if (knownAce == null || (ace.AceFlags & System.Security.AccessControl.AceFlags.InheritOnly) != 0 || !sids.Contains(knownAce.SecurityIdentifier)) {
                    continue;
                }
                if (ace.AceType == System.Security.AccessControl.AceType.AccessAllowed) {
                    granted |= knownAce.AccessMask & ~denied;
                }
                else if (ace.AceType == System.Security.AccessControl.AceType.AccessDenied) {
                    denied |= knownAce.AccessMask & ~granted;
                }
            }
            if (descriptor.Owner != null && sids.Contains(descriptor.Owner)) {
                granted |= ReadControl | WriteDac;
            }
            return granted;
        }

        /// <summary>
        /// The identity's user SID; LocalSystem for the process's own identity where the platform has no token.
        /// </summary>
        public static System.Security.Principal.SecurityIdentifier GetUserSid(System.Security.Principal.WindowsIdentity identity) {
            if (identity.IsAnonymous) {
                return new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.AnonymousSid, null);
            }
            try {
                return identity.User;
            }
            catch (System.NotImplementedException) {
                return KnownSid.LocalSystem;
            }
        }

        private static System.Collections.Generic.HashSet<System.Security.Principal.SecurityIdentifier> GetSids(System.Security.Principal.WindowsIdentity identity) {
            var sids = new System.Collections.Generic.HashSet<System.Security.Principal.SecurityIdentifier> { GetUserSid(identity) };
            if (identity.IsAnonymous) {
                return sids;
            }
            try {
                foreach (System.Security.Principal.IdentityReference group in identity.Groups) {
                    sids.Add((System.Security.Principal.SecurityIdentifier)group.Translate(typeof(System.Security.Principal.SecurityIdentifier)));
                }
            }
            catch (System.NotImplementedException) {
                sids.Add(KnownSid.BuiltinAdministrators);
                sids.Add(KnownSid.AuthenticatedUser);
                sids.Add(new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.WorldSid, null));
            }
            return sids;
        }
    }
}
