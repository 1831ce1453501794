/*
 * Declares the calls the managed editor answers for the native one: object information, security
 * descriptors passed as native pointers, access rights per object type, generic mapping,
 * inheritance types, resource name and opening an elevated copy.
 */
namespace CommonUI
{
    using System;
    using System.Collections.Generic;
    using System.Security.AccessControl;
    using Zendeno;

    /// <summary>
    /// The managed side of the access control editor's ISecurityInformation, served to aclui by <see cref="SecurityInfoCcw"/>.
    /// </summary>
    internal interface ISecurityInformationManaged
    {
        NativeMethods.SI_OBJECT_INFO GetObjectInformation();
        IntPtr GetSecurity(SecurityInfos requestedInformation, bool wantDefault);
        void SetSecurity(SecurityInfos providedInformation, IntPtr pSecurityDescriptor);
        IEnumerable<NativeMethods.SI_ACCESS> GetAccessRights(Guid objectType, NativeMethods.ObjectInfoFlags flags);
        /// <summary>
        /// By reference so the implementation can rewrite the generic bits of the mask in place.
        /// </summary>
        void MapGeneric(ref GenericAccess generic);
        IEnumerable<NativeMethods.SI_INHERIT_TYPE> GetInheritTypes();
        string GetFullResourceName();
        void OpenElevatedEditor(IntPtr parentWindow, int activePage);
    }
}
