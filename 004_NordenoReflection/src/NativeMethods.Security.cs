/*
 * Builds a new object's security descriptor: CreatePrivateObjectSecurityEx picks owner and group,
 * derives the entries the parent passes on, and merges them with the creator's DACL. It returns
 * the binary descriptor in HGLOBAL memory, which DestroyPrivateObjectSecurity frees. AddAce writes
 * every common entry, maps generic rights through MapGenericMask and replaces creator SIDs, and
 * splits entries that must stay inheritable unchanged.
 */
namespace Zendeno {
    /// <summary>
    /// Private object security done on managed descriptors (System.Security.AccessControl), with the contract of the
    /// advapi32 functions of the same names, so that it also works where advapi32 does not exist (Mono).
    /// </summary>
    public static partial class NativeMethods {
        /// <summary>
        /// SEF_* flags of CreatePrivateObjectSecurityEx.
        /// </summary>
        [System.Flags]
        public enum AutoInheritFlags : uint {
            /// <summary>No automatic inheritance (a top-level container).</summary>
            Container = 0x00,
            /// <summary>
            /// CreatePrivateObjectSecurityEx reads only DaclAutoInherit,
            /// DefaultDescriptorForObject, DefaultOwnerFromParent and DefaultGroupFromParent from
            /// these flags.
            /// </summary>
            DaclAutoInherit = 0x01,
            SaclAutoInherit = 0x02,
            DefaultDescriptorForObject = 0x04,
            AvoidPrivilegeCheck = 0x08,
            AvoidOwnerCheck = 0x10,
            DefaultOwnerFromParent = 0x20,
            DefaultGroupFromParent = 0x40
        }

        /// <summary>
        /// Builds the security descriptor of a new object from its parent's and its creator's: owner and group from the
        /// creator, else from the parent when asked, else from the client token (the current identity for a zero token);
        /// the DACL from the creator's explicit entries and the parent's inheritable ones, generic rights mapped and
        /// CREATOR OWNER/GROUP replaced in the effective entries. The result is freed by <see cref="DestroyPrivateObjectSecurity"/>.
        /// </summary>
        public static bool CreatePrivateObjectSecurityEx(byte[] ParentDescriptor, byte[] CreatorDescriptor, out System.IntPtr NewDescriptor, System.Guid[] ObjectType, bool IsContainer, AutoInheritFlags AutoInheritFlags, System.IntPtr ClientToken, ref Nordeno.Security.GenericMapping GenericMapping) {
            // InheritOnly is left out because whether a creator entry applies to the object
            // travels as AddAce's effective argument, and AddAce sets InheritOnly again where it
            // is needed.
            const System.Security.AccessControl.AceFlags InheritanceFlags = System.Security.AccessControl.AceFlags.ContainerInherit | System.Security.AccessControl.AceFlags.ObjectInherit | System.Security.AccessControl.AceFlags.NoPropagateInherit;
            var parent = ParentDescriptor != null ? new System.Security.AccessControl.RawSecurityDescriptor(ParentDescriptor, 0) : null;
            var creator = CreatorDescriptor != null ? new System.Security.AccessControl.RawSecurityDescriptor(CreatorDescriptor, 0) : null;
            // A zero token stands for the caller's current identity, and its user SID is the last
            // fallback for both owner and group.
            System.Security.Principal.SecurityIdentifier client = Nordeno.Security.AccessControlHelper.GetUserSid(ClientToken == System.IntPtr.Zero ? System.Security.Principal.WindowsIdentity.GetCurrent() : new System.Security.Principal.WindowsIdentity(ClientToken));
            // Example: with no creator owner, DefaultOwnerFromParent set and a parent owner
            // present, the parent's owner is used; with the flag clear, the parent is never
            // consulted.
            System.Security.Principal.SecurityIdentifier owner = creator?.Owner ?? ((AutoInheritFlags & AutoInheritFlags.DefaultOwnerFromParent) != 0 ? parent?.Owner : null) ?? client;
            System.Security.Principal.SecurityIdentifier group = creator?.Group ?? ((AutoInheritFlags & AutoInheritFlags.DefaultGroupFromParent) != 0 ? parent?.Group : null) ?? client;
            // A protected creator DACL keeps out every parent entry and carries the protected bit
            // into the result.
            bool isProtected = creator != null && (creator.ControlFlags & System.Security.AccessControl.ControlFlags.DiscretionaryAclProtected) != 0;
            bool autoInherit = (AutoInheritFlags & AutoInheritFlags.DaclAutoInherit) != 0;

            var inherited = new System.Security.AccessControl.RawAcl(System.Security.AccessControl.GenericAcl.AclRevision, 0);
            if (parent?.DiscretionaryAcl != null && !isProtected) {
                foreach (System.Security.AccessControl.GenericAce ace in parent.DiscretionaryAcl) {
                    // Only common entries are inherited; object entries and other entry kinds of
                    // the parent are skipped.
                    var commonAce = ace as System.Security.AccessControl.CommonAce;
                    System.Security.AccessControl.AceFlags flags = ace.AceFlags;
                    bool noPropagate = (flags & System.Security.AccessControl.AceFlags.NoPropagateInherit) != 0;
                    if (commonAce == null) {
                        continue;
                    }
                    if (IsContainer && (flags & System.Security.AccessControl.AceFlags.ContainerInherit) != 0) {
                        // A child container takes a container-inherit entry as effective and,
                        // without NoPropagateInherit, passes it on with its CI/OI flags; with
                        // NoPropagateInherit, only the effective entry is written.
                        AddAce(inherited, commonAce, noPropagate ? System.Security.AccessControl.AceFlags.None : flags & (System.Security.AccessControl.AceFlags.ContainerInherit | System.Security.AccessControl.AceFlags.ObjectInherit), true, true, owner, group, ref GenericMapping);
                    }
                    else if (IsContainer && (flags & System.Security.AccessControl.AceFlags.ObjectInherit) != 0 && !noPropagate) {
                        // An entry meant for objects only doesn't apply to a container, so the
                        // container gets just an inherit-only copy, and NoPropagateInherit stops
                        // the entry here.
                        AddAce(inherited, commonAce, System.Security.AccessControl.AceFlags.ObjectInherit, false, true, owner, group, ref GenericMapping);
                    }
                    else if (!IsContainer && (flags & System.Security.AccessControl.AceFlags.ObjectInherit) != 0) {
                        // A non-container takes object-inherit entries as effective only, and
                        // entries that are only container-inherit don't reach it at all.
                        AddAce(inherited, commonAce, System.Security.AccessControl.AceFlags.None, true, true, owner, group, ref GenericMapping);
                    }
                }
            }

            var dacl = new System.Security.AccessControl.RawAcl(System.Security.AccessControl.GenericAcl.AclRevision, 0);
            // With DefaultDescriptorForObject, the creator's DACL gives way as soon as the parent
            // passes on one entry.
            bool useCreator = creator?.DiscretionaryAcl != null && !((AutoInheritFlags & AutoInheritFlags.DefaultDescriptorForObject) != 0 && inherited.Count > 0);
            if (useCreator) {
                foreach (System.Security.AccessControl.GenericAce ace in creator.DiscretionaryAcl) {
                    var commonAce = ace as System.Security.AccessControl.CommonAce;
                    // With auto-inheritance, the creator's inherited entries are dropped because
                    // the parent's current ones are appended below.
                    if (ace.IsInherited && autoInherit) {
                        continue;
                    }
                    if (commonAce == null) {
                        dacl.InsertAce(dacl.Count, ace.Copy());
                        continue;
                    }
                    // On a non-container the inheritance flags are cleared, so the next check
                    // drops an inherit-only creator entry.
                    System.Security.AccessControl.AceFlags inheritance = IsContainer ? ace.AceFlags & InheritanceFlags : System.Security.AccessControl.AceFlags.None;
                    bool effective = (ace.AceFlags & System.Security.AccessControl.AceFlags.InheritOnly) == 0;
                    if (effective || inheritance != System.Security.AccessControl.AceFlags.None) {
                        AddAce(dacl, commonAce, inheritance, effective, ace.IsInherited, owner, group, ref GenericMapping);
                    }
                }
            }
            // Under auto-inheritance the parent's entries follow the creator's, and they stand
            // alone when no creator DACL is used; otherwise a creator DACL that is used replaces
            // them.
            if (!useCreator || autoInherit) {
                foreach (System.Security.AccessControl.GenericAce ace in inherited) {
                    dacl.InsertAce(dacl.Count, ace);
                }
            }
            // The DACL is still empty here, so these two entries become its only ones.
            if (creator?.DiscretionaryAcl == null && inherited.Count == 0) {
                // The default DACL of a token: full access for the owner and for the system.
                dacl.InsertAce(0, new System.Security.AccessControl.CommonAce(System.Security.AccessControl.AceFlags.None, System.Security.AccessControl.AceQualifier.AccessAllowed, GenericMapping.GenericAll, owner, false, null));
                dacl.InsertAce(1, new System.Security.AccessControl.CommonAce(System.Security.AccessControl.AceFlags.None, System.Security.AccessControl.AceQualifier.AccessAllowed, GenericMapping.GenericAll, Nordeno.Security.KnownSid.LocalSystem, false, null));
            }

            // The creator's SACL is copied as it is, with nothing from the parent and no generic
            // mapping.
            System.Security.AccessControl.RawAcl sacl = creator?.SystemAcl;
            System.Security.AccessControl.ControlFlags control = System.Security.AccessControl.ControlFlags.DiscretionaryAclPresent
                | (autoInherit ? System.Security.AccessControl.ControlFlags.DiscretionaryAclAutoInherited : 0)
                | (isProtected ? System.Security.AccessControl.ControlFlags.DiscretionaryAclProtected : 0)
                | (sacl != null ? System.Security.AccessControl.ControlFlags.SystemAclPresent : 0);
            var descriptor = new System.Security.AccessControl.RawSecurityDescriptor(control, owner, group, sacl, dacl);
            // The caller owns this block; every path that returns gives true, and parse or
            // identity errors come as exceptions instead.
            NewDescriptor = Nordeno.Runtime.InteropServices.MarshalEx.GetHGlobalFromBytes(Nordeno.Security.AccessControlHelper.GetBinaryForm(descriptor));
            return true;
        }

        /// <summary>
        /// Frees a descriptor made by <see cref="CreatePrivateObjectSecurityEx"/>.
        /// </summary>
        public static bool DestroyPrivateObjectSecurity(ref System.IntPtr ObjectDescriptor) {
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ObjectDescriptor);
            // Zeroing the caller's pointer makes a second call harmless, since FreeHGlobal does
            // nothing for a zero pointer.
            ObjectDescriptor = System.IntPtr.Zero;
            return true;
        }

        /// <summary>
        /// Replaces the generic rights in the mask by the specific rights they stand for.
        /// </summary>
        public static void MapGenericMask(ref int AccessMask, ref Nordeno.Security.GenericMapping GenericMapping) {
            // The low 28 bits are kept, and each generic bit that is set (31 read, 30 write, 29
            // execute, 28 all) is cleared and replaced by its mapped rights. Example: 0x80000001
            // with a GenericRead of 0x12 gives 0x13.
            int mask = AccessMask & 0x0FFFFFFF;
            if ((AccessMask & unchecked((int)0x80000000)) != 0) mask |= GenericMapping.GenericRead;
            if ((AccessMask & 0x40000000) != 0) mask |= GenericMapping.GenericWrite;
            if ((AccessMask & 0x20000000) != 0) mask |= GenericMapping.GenericExecute;
            if ((AccessMask & 0x10000000) != 0) mask |= GenericMapping.GenericAll;
            AccessMask = mask;
        }

        /// <summary>
        /// Adds an entry as the object gets it: effective with generic rights mapped and creator SIDs replaced, and/or
        /// inheritable with the given flags; a mapped entry that is also inheritable is split in two, as Windows does.
        /// </summary>
        private static void AddAce(System.Security.AccessControl.RawAcl acl, System.Security.AccessControl.CommonAce ace, System.Security.AccessControl.AceFlags inheritance, bool effective, bool inherited, System.Security.Principal.SecurityIdentifier owner, System.Security.Principal.SecurityIdentifier group, ref Nordeno.Security.GenericMapping mapping) {
            // The Inherited flag is set for every parent entry and for creator entries that were
            // already inherited.
            System.Security.AccessControl.AceFlags flags = inherited ? System.Security.AccessControl.AceFlags.Inherited : System.Security.AccessControl.AceFlags.None;
            int mask = ace.AccessMask;
            MapGenericMask(ref mask, ref mapping);
            // CREATOR OWNER and CREATOR GROUP are replaced in the effective entry only; an
            // inheritable copy keeps the placeholder for the next object down.
            System.Security.Principal.SecurityIdentifier sid = ace.SecurityIdentifier.IsWellKnown(System.Security.Principal.WellKnownSidType.CreatorOwnerSid) ? owner
                : ace.SecurityIdentifier.IsWellKnown(System.Security.Principal.WellKnownSidType.CreatorGroupSid) ? group : ace.SecurityIdentifier;
            // One entry is enough when it is only effective, or when mapping and replacement
            // changed nothing. Example: GENERIC_READ for Users with CI on a container becomes an
            // effective entry with the mapped rights, plus an inherit-only CI entry that keeps
            // GENERIC_READ.
            if (effective && (inheritance == System.Security.AccessControl.AceFlags.None || (mask == ace.AccessMask && sid == ace.SecurityIdentifier))) {
                acl.InsertAce(acl.Count, new System.Security.AccessControl.CommonAce(flags | inheritance, ace.AceQualifier, mask, sid, false, null));
                return;
            }
            if (effective) {
                acl.InsertAce(acl.Count, new System.Security.AccessControl.CommonAce(flags, ace.AceQualifier, mask, sid, false, null));
            }
            // This inheritable copy keeps the original mask and SID, and it is the only entry
            // written when effective is false.
            acl.InsertAce(acl.Count, new System.Security.AccessControl.CommonAce(flags | inheritance | System.Security.AccessControl.AceFlags.InheritOnly, ace.AceQualifier, ace.AccessMask, ace.SecurityIdentifier, false, null));
        }
    }
}
