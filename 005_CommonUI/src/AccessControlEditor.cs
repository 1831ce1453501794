/*
 * Drives the Windows access control editor for a securable object that the caller describes. Show
 * wraps this object in a SecurityInfoCcw and opens the native editor, which calls back through
 * ISecurityInformationManaged. Each callback is answered from the AccessRights and InheritedTypes
 * descriptions or by raising an event. Descriptors go out through SecurityDescriptorRequested,
 * whose handler fills RequestedParts, and edited descriptors come back through
 * SecurityDescriptorModified. ModifyObjectSecurity is a static helper that a handler can use to
 * apply those edits to an ObjectSecurity.
 */
namespace CommonUI
{
    using Nordeno;
    using Nordeno.Runtime.InteropServices;
    using Nordeno.Security;
    using Zendeno;
    using Print3dViewModel;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Runtime.ExceptionServices;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.AccessControl;
    using System.Security.Permissions;
    using System.Security.Principal;

    /// <summary>
    /// Set the properties and subscribe SecurityDescriptorRequested before calling Show, because
    /// the editor queries them from inside its callbacks while the dialog is open.
    /// </summary>
    public sealed class AccessControlEditor : ISecurityInformationManaged
    {
        public AccessControlEditor()
        {
        }

        /// <summary>
        /// A handler is required, because it is invoked directly. The descriptor that the handler
        /// stores in RequestedParts is what the editor receives.
        /// </summary>
        public event EventHandler<SecurityDescriptorRequestedEventArgs> SecurityDescriptorRequested;
        /// <summary>
        /// Raised from SetSecurity with the descriptor the user applied. Like the request event, it
        /// is invoked directly and needs a handler.
        /// </summary>
        public event EventHandler<SecurityDescriptorModifiedEventArgs> SecurityDescriptorModified;
        /// <summary>
        /// Raised when the user asks for elevation. Unlike the other two events, it may have no
        /// handler.
        /// </summary>
        public event EventHandler<ElevationRequestedEventArgs> ElevationRequested;

        /// <summary>
        /// Each entry becomes one SI_ACCESS row. The inherit combination of every entry must match
        /// an InheritedTypes entry, or GetInheritTypes throws.
        /// </summary>
        public IEnumerable<AccessRightDescription> AccessRights { get; set; }
        /// <summary>
        /// Must hold exactly one entry with no inherit flags, which stands for the object itself,
        /// plus one entry per inherit combination that ACEs use. The lookups use Single, so
        /// duplicate combinations throw.
        /// </summary>
        public IEnumerable<SecurableObjectTypeDescription> InheritedTypes { get; set; }
        public string ObjectName { get; set; }
        public string PageTitle { get; set; }
        public bool EditOwner { get; set; }
        public bool EditAudit { get; set; }
        public bool IsContainer { get; set; }
        public bool AdvancedEdit { get; set; }

        /// <summary>
        /// Opens the basic editor. If EditSecurity returns false, the last Win32 error is thrown as
        /// an exception.
        /// </summary>
        public void Show(IView ownerView)
        {
            var model = new SecurityInfoCcw(this);
            if (!NativeMethods.EditSecurity(ownerView.WindowHandle, model))
            {
                MarshalEx.ThrowExceptionForLastWin32Error();
            }
        }

        /// <summary>
        /// activePage is cast to SI_PAGE_TYPE. A value of 0 falls back to the basic editor; any
        /// other value opens the advanced editor on that page, and a failed HRESULT is thrown.
        /// </summary>
        public void Show(IView ownerView, int activePage)
        {
            if (activePage == default(int))
            {
                Show(ownerView);
                return;
            }

            var model = new SecurityInfoCcw(this);
            int hr = NativeMethods.EditSecurityAdvanced(ownerView.WindowHandle, model,
                (NativeMethods.SI_PAGE_TYPE)activePage);

            if (Zendeno.NativeMethods.FAILED(hr))
            {
                MarshalEx.ThrowExceptionForHR(hr);
            }
        }

        /// <summary>
        /// Lazily maps each AccessRightDescription to an SI_ACCESS, OR-ing one native flag for each
        /// boolean that is set. For example, IsGeneral plus IsContainerInherit yields General |
        /// ContainerInherit.
        /// </summary>
        IEnumerable<NativeMethods.SI_ACCESS> ISecurityInformationManaged.GetAccessRights(Guid objectType, NativeMethods.ObjectInfoFlags flags)
        {
            foreach (var r in this.AccessRights)
            {
                var access = new NativeMethods.SI_ACCESS
                {
                    Mask = r.Mask,
                    Name = r.Name,
                };

                if (r.IsGeneral)
                {
                    access.Flags |= NativeMethods.AccessFlags.General;
                }

                if (r.IsSpecific)
                {
                    access.Flags |= NativeMethods.AccessFlags.Specific;
                }

                if (r.IsContainerSpecific)
                {
                    access.Flags |= NativeMethods.AccessFlags.Container;
                }

                if (r.IsPropertySpecific)
                {
                    access.Flags |= NativeMethods.AccessFlags.Property;
                }

                if (r.IsContainerInherit)
                {
                    access.Flags |= NativeMethods.AccessFlags.ContainerInherit;
                }

                if (r.IsObjectInherit)
                {
                    access.Flags |= NativeMethods.AccessFlags.ObjectInherit;
                }

                if (r.IsInheritOnly)
                {
                    access.Flags |= NativeMethods.AccessFlags.InheritOnly;
                }

                yield return access;
            }
        }

        /// <summary>
        /// Maps an ACE's flags to the inherit flags used to find an InheritedTypes entry. An
        /// inherited ACE maps to no flags whatever else is set, so it uses the object's own type.
        /// For example, ContainerInherit|ObjectInherit gives Container|Object, but the same flags
        /// plus Inherited give 0.
        /// </summary>
        private static NativeMethods.InheritFlags ToInheritFlags(AceFlags f)
        {
            if (f.HasFlag(AceFlags.Inherited))
            {
                return unchecked((NativeMethods.InheritFlags)0);
            }

            var flags = unchecked((NativeMethods.InheritFlags)0);

            if (f.HasFlag(AceFlags.ContainerInherit))
            {
                flags |= NativeMethods.InheritFlags.Container;
            }

            if (f.HasFlag(AceFlags.InheritOnly))
            {
                flags |= NativeMethods.InheritFlags.InheritOnly;
            }

            if (f.HasFlag(AceFlags.ObjectInherit))
            {
                flags |= NativeMethods.InheritFlags.Object;
            }

            return flags;
        }

        /// <summary>
        /// Builds the same three bits from a type description, so types and ACEs can be compared
        /// with ==.
        /// </summary>
        private static NativeMethods.InheritFlags ToInheritFlags(SecurableObjectTypeDescription t)
        {
            var flags = unchecked((NativeMethods.InheritFlags)0);

            if (t.IsContainer)
            {
                flags |= NativeMethods.InheritFlags.Container;
            }

            if (t.IsInheritableOnly)
            {
                flags |= NativeMethods.InheritFlags.InheritOnly;
            }

            if (t.IsObject)
            {
                flags |= NativeMethods.InheritFlags.Object;
            }

            return flags;
        }

        /// <summary>
        /// Builds the same three bits from an access right's inherit booleans.
        /// </summary>
        private static NativeMethods.InheritFlags ToInheritFlags(AccessRightDescription r)
        {
            var flags = unchecked((NativeMethods.InheritFlags)0);

            if (r.IsContainerInherit)
            {
                flags |= NativeMethods.InheritFlags.Container;
            }

            if (r.IsInheritOnly)
            {
                flags |= NativeMethods.InheritFlags.InheritOnly;
            }

            if (r.IsObjectInherit)
            {
                flags |= NativeMethods.InheritFlags.Object;
            }

            return flags;
        }

        /// <summary>
        /// First checks that the inherit combination of each access right matches some type, then
        /// yields one SI_INHERIT_TYPE per type in order. Because this is an iterator, both steps
        /// run, and may throw, only when the caller enumerates it.
        /// </summary>
        IEnumerable<NativeMethods.SI_INHERIT_TYPE> ISecurityInformationManaged.GetInheritTypes()
        {
            foreach (var right in this.AccessRights)
            {
                if (!this.InheritedTypes.Any(t => ToInheritFlags(t) == ToInheritFlags(right)))
                {
                    throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.CurrentCulture, "Cannot find an inherited type for this combination: {0}", ToInheritFlags(right)));
                }
            }

            foreach (var type in this.InheritedTypes)
            {
                yield return new NativeMethods.SI_INHERIT_TYPE
                {
                    Name = type.Name,
                    Flags = ToInheritFlags(type),
                };
            }
        }

        /// <summary>
        /// Builds the editor's page flags from the caller's settings and from the current
        /// identity's effective rights on the object.
        /// </summary>
        NativeMethods.SI_OBJECT_INFO ISecurityInformationManaged.GetObjectInformation()
        {
            // Standard access-right bits, tested against the maximum allowed mask.
            const int ReadControl = 0x00020000;
            const int WriteDac = 0x00040000;
            const int WriteOwner = 0x00080000;

            var isElevated = Zendeno.Process.IsElevated;
            var identity = AccessControlHelper.GetCurrentIdentity();
            // Fetches owner, group and DACL through the request event so the current user's access
            // can be evaluated.
            var rsd = this.RequestSecurityDescriptor(SecurityInfos.Owner | SecurityInfos.Group | SecurityInfos.DiscretionaryAcl, false);

            // The type with no inherit flags stands for the object itself. Single throws if there
            // is no such type or more than one.
            var mapping = this.InheritedTypes.Single(t => ToInheritFlags(t) == default(NativeMethods.InheritFlags)).GenericMapping;
            var maxAllowed = AccessControlHelper.GetMaximumAllowedRights(identity, rsd, mapping);

            bool haveReadRights = 0 != (maxAllowed & ReadControl);
            bool haveWriteRights = 0 != (maxAllowed & WriteDac);
            bool haveOwnerRights = 0 != (maxAllowed & WriteOwner);

            var flags = NativeMethods.ObjectInfoFlags.EditPerms;

            flags |= NativeMethods.ObjectInfoFlags.EditPerms;
            flags |= NativeMethods.ObjectInfoFlags.Reset;
            flags |= NativeMethods.ObjectInfoFlags.ResetDacl;

            // Write without read: the editor may write even though it cannot read the current
            // settings.
            if ((!haveReadRights) && haveWriteRights)
            {
                flags |= NativeMethods.ObjectInfoFlags.MayWrite;
            }

            // Example: an unelevated user with ReadControl but not WriteDac gets a read-only view
            // with an elevation prompt. An elevated user in the same case gets neither flag.
            if ((!isElevated) && haveReadRights && (!haveWriteRights))
            {
                flags |= NativeMethods.ObjectInfoFlags.ViewOnly;
                flags |= NativeMethods.ObjectInfoFlags.PermsElevationRequired;
            }

            if (this.IsContainer)
            {
                flags |= NativeMethods.ObjectInfoFlags.ResetDaclTree;
            }

            if (this.EditOwner)
            {
                flags |= NativeMethods.ObjectInfoFlags.EditOwner;
                flags |= NativeMethods.ObjectInfoFlags.ResetOwner;

                // Elevated without WriteOwner makes the owner read-only. Unelevated without
                // WriteOwner asks for elevation. With WriteOwner, the owner stays editable.
                if (isElevated && (!haveOwnerRights))
                {
                    flags |= NativeMethods.ObjectInfoFlags.OwnerReadOnly;
                }

                if ((!isElevated) && (!haveOwnerRights))
                {
                    flags |= NativeMethods.ObjectInfoFlags.OwnerElevationRequired;
                }

                if (this.IsContainer)
                {
                    flags |= NativeMethods.ObjectInfoFlags.OwnerRecurse;
                }
            }

            if (this.EditAudit)
            {
                flags |= NativeMethods.ObjectInfoFlags.EditAudit;

                // Editing the audit settings asks for elevation whenever the process is not
                // elevated, whatever rights were computed above.
                if (!isElevated)
                {
                    flags |= NativeMethods.ObjectInfoFlags.AuditElevationRequired;
                }
            }

            if (this.IsContainer)
            {
                flags |= NativeMethods.ObjectInfoFlags.Container;
            }

            if (this.AdvancedEdit)
            {
                flags |= NativeMethods.ObjectInfoFlags.Advanced;
            }

            // Any non-null title, including an empty one, sets the PageTitle flag.
            if (this.PageTitle != default(string))
            {
                flags |= NativeMethods.ObjectInfoFlags.PageTitle;
            }
            
            return new NativeMethods.SI_OBJECT_INFO
            {
                Flags = flags,
                ObjectName = this.ObjectName,
                PageTitle = this.PageTitle,
            };
        }

        /// <summary>
        /// Answers the editor's descriptor requests by raising the request event and returning an
        /// unmanaged copy of the descriptor's binary form.
        /// </summary>
        IntPtr ISecurityInformationManaged.GetSecurity(SecurityInfos requestedInformation, bool wantDefault)
        {
            var rsd = this.RequestSecurityDescriptor(requestedInformation, wantDefault);
            var bytes = AccessControlHelper.GetBinaryForm(rsd);
            return MarshalEx.GetHGlobalFromBytes(bytes);
        }

        /// <summary>
        /// Raises SecurityDescriptorRequested synchronously and returns whatever the handler stored
        /// in RequestedParts. This is null if the handler left it unset.
        /// </summary>
        private RawSecurityDescriptor RequestSecurityDescriptor(SecurityInfos requestedInformation, bool wantDefault)
        {
            var request = new SecurityDescriptorRequestedEventArgs(requestedInformation, wantDefault);
            this.SecurityDescriptorRequested(this, request);
            return request.RequestedParts;
        }

        /// <summary>
        /// Converts the generic rights in an ACE mask into specific rights, using the
        /// GenericMapping of the type that matches the ACE's inherit flags.
        /// </summary>
        void ISecurityInformationManaged.MapGeneric(ref GenericAccess generic)
        {
            if (generic.ObjectType != Guid.Empty)
            {
                throw new NotImplementedException();
            }

            // For example, a non-inherited ACE with only ObjectInherit selects the type with
            // IsObject set and the other two flags clear. Single throws if no type, or more than
            // one, matches.
            var inheritFlags = ToInheritFlags(generic.AceFlags);
            var ioType = this.InheritedTypes.Single(t => ToInheritFlags(t) == inheritFlags);
            var mapping = ioType.GenericMapping;

            var generic2 = generic.Mask;
            Zendeno.NativeMethods.MapGenericMask(ref generic2, ref mapping);
            generic.Mask = generic2;
        }

        /// <summary>
        /// Receives the descriptor the user applied and passes it to SecurityDescriptorModified.
        /// </summary>
        void ISecurityInformationManaged.SetSecurity(SecurityInfos providedInformation, IntPtr pSecurityDescriptor)
        {
            // Extra bits the editor can set in the information mask to ask for recursive
            // application.
            const SecurityInfos OwnerRecurse = unchecked((SecurityInfos)0x00000100);
            const SecurityInfos ResetDaclTree = unchecked((SecurityInfos)0x00004000);

            // Either bit marks the change as applying to the subtree. The mask, extra bits
            // included, is passed on unchanged.
            bool resetDacl = (providedInformation & ResetDaclTree) != default(SecurityInfos);
            bool resetOwner = (providedInformation & OwnerRecurse) != default(SecurityInfos);

            // Asking for both recursive operations at once is rejected before any event is raised.
            if (resetDacl && resetOwner)
            {
                throw new NotSupportedException("Cannot reset object DACL and owner at the same time recursively.");
            }

            var sd = AccessControlHelper.GetSecurityDescriptor(pSecurityDescriptor);
            var eventArgs = new SecurityDescriptorModifiedEventArgs(providedInformation, sd, resetDacl || resetOwner);
            this.SecurityDescriptorModified(this, eventArgs);
        }

        /// <summary>
        /// The editor's full resource name is the same ObjectName that is used in the object info.
        /// </summary>
        string ISecurityInformationManaged.GetFullResourceName()
        {
            return this.ObjectName;
        }

        /// <summary>
        /// The page number is passed as Data. With no handler, the request is ignored.
        /// </summary>
        void ISecurityInformationManaged.OpenElevatedEditor(IntPtr parentWindow, int activePage)
        {
            var eventArgs = new ElevationRequestedEventArgs(parentWindow, activePage);
            this.ElevationRequested?.Invoke(this, eventArgs);
        }

        /// <summary>
        /// Applies edited parts to an ObjectSecurity, one section at a time, according to the bits
        /// in modifiedInfos.
        /// </summary>
        public static void ModifyObjectSecurity(ObjectSecurity objectSecurity, SecurityInfos modifiedInfos, RawSecurityDescriptor modifiedParts)
        {
            if (modifiedInfos.HasFlag(SecurityInfos.DiscretionaryAcl))
            {
                // Rebuilds the DACL: explicit entries are replaced, while inherited entries are
                // kept.
                var rsd = AccessControlHelper.GetSecurityDescriptor(objectSecurity);

                // Removes every explicit ACE. n advances only past inherited ones, because
                // RemoveAce shifts later entries down. For example, [E1, I1, E2, I2] becomes [I1,
                // I2].
                for (int n = 0; n < rsd.DiscretionaryAcl.Count; )
                {
                    if (rsd.DiscretionaryAcl[n].IsInherited)
                    {
                        ++n;
                    }
                    else
                    {
                        rsd.DiscretionaryAcl.RemoveAce(n);
                    }
                }

                // Inserts the edited ACEs at the front in their given order. With edits [N1, N2],
                // the list becomes [N1, N2, I1, I2] before canonical order is restored.
                for (int n = 0; n < modifiedParts.DiscretionaryAcl.Count; ++n)
                {
                    var ace = modifiedParts.DiscretionaryAcl[n];
                    rsd.DiscretionaryAcl.InsertAce(n, ace);
                }

                AccessControlHelper.CanonicalizeDacl(ref rsd);

                // Only the Access section is written back, so this step leaves the object's owner
                // and group untouched.
                var newSddl = AccessControlHelper.GetBinaryForm(rsd);
                objectSecurity.SetSecurityDescriptorBinaryForm(newSddl, AccessControlSections.Access);
            }

            // Group and owner are set after the DACL and are taken directly from the edited
            // descriptor.
            if (modifiedInfos.HasFlag(SecurityInfos.Group))
            {
                objectSecurity.SetGroup(modifiedParts.Group);
            }

            if (modifiedInfos.HasFlag(SecurityInfos.Owner))
            {
                objectSecurity.SetOwner(modifiedParts.Owner);
            }

            if (modifiedInfos.HasFlag(SecurityInfos.SystemAcl))
            {
                throw new NotImplementedException();
            }
        }
    }
}
