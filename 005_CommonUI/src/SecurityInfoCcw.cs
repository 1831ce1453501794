/*
 * Adapts the managed model to the native ISecurityInformation and ISecurityInformation3 COM
 * interfaces that the security editor calls. Each method forwards to ISecurityInformationManaged
 * and converts the results. Lazy sequences become arrays with their counts, page types become
 * ints, and ref parameters are copied into and out of a GenericAccess. The struct's only state is
 * the model reference set at construction.
 */
namespace CommonUI
{
    using Zendeno;
    using System;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.AccessControl;

    [Guid("8aa377ab-464b-44c8-9b02-5a7c09bbf18a")]
    [ComVisible(true)]
    internal struct SecurityInfoCcw : NativeMethods.ISecurityInformation, NativeMethods.ISecurityInformation3
    {
        /// <summary>
        /// The model that receives every forwarded call.
        /// </summary>
        private readonly ISecurityInformationManaged _model;

        public SecurityInfoCcw(ISecurityInformationManaged model)
        {
            _model = model;
        }

        void NativeMethods.ISecurityInformation.GetObjectInformation(out NativeMethods.SI_OBJECT_INFO pObjectInfo)
        {
            pObjectInfo = _model.GetObjectInformation();
        }

        void NativeMethods.ISecurityInformation.GetSecurity(SecurityInfos requestedInformation, out IntPtr ppSecurityDescriptor, bool fDefault)
        {
            ppSecurityDescriptor = _model.GetSecurity(requestedInformation, fDefault);
        }

        void NativeMethods.ISecurityInformation.SetSecurity(SecurityInfos securityInformation, IntPtr pSecurityDescriptorFromUI)
        {
            // A null descriptor pointer is rejected before the model sees it.
            if (pSecurityDescriptorFromUI == IntPtr.Zero)
            {
                throw new ArgumentNullException("pSecurityDescriptorFromUI");
            }

            _model.SetSecurity(securityInformation, pSecurityDescriptorFromUI);
        }

        void NativeMethods.ISecurityInformation.GetAccessRights(ref Guid pguidObjectType, NativeMethods.ObjectInfoFlags dwFlags,
            out NativeMethods.SI_ACCESS[] ppAccess, out int pcAccesses, out int piDefaultAccess)
        {
            var objectType = Guid.Empty;
            ppAccess = this._model.GetAccessRights(objectType, dwFlags).ToArray();
            pcAccesses = ppAccess.Length;
            // Index 0 makes the first access right in the array the default.
            piDefaultAccess = 0;
        }

        void NativeMethods.ISecurityInformation.MapGeneric(ref Guid pguidObjectType, ref AceFlags pAceFlags, ref int pMask)
        {
            // A zero mask has no generic bits, so it is returned unchanged without consulting the
            // model.
            if (pMask == 0)
            {
                return;
            }

            // ObjectType stays Guid.Empty, so the model chooses a mapping from the ACE flags
            // alone.
            var au = new GenericAccess
            {
                AceFlags = pAceFlags,
                Mask = pMask,
            };

            _model.MapGeneric(ref au);

            pAceFlags = au.AceFlags;
            pMask = au.Mask;
        }

        void NativeMethods.ISecurityInformation.GetInheritTypes(out NativeMethods.SI_INHERIT_TYPE[] ppInheritTypes, out int count)
        {
            // ToArray enumerates the model's iterator, so its validation exception is raised here.
            ppInheritTypes = this._model.GetInheritTypes().ToArray();
            count = ppInheritTypes.Length;
        }

        void NativeMethods.ISecurityInformation.PropertySheetPageCallback(IntPtr hwnd, int uMsg, NativeMethods.SI_PAGE_TYPE uPage)
        {
            // Intentional no-op
        }

        void NativeMethods.ISecurityInformation3.GetFullResourceName(out string ppszResourceName)
        {
            ppszResourceName = this._model.GetFullResourceName();
        }

        void NativeMethods.ISecurityInformation3.OpenElevatedEditor(IntPtr hWnd, NativeMethods.SI_PAGE_TYPE uPage)
        {
            // The page type is passed on as an int and ends up as
            // ElevationRequestedEventArgs.Data.
            this._model.OpenElevatedEditor(hWnd, (int)uPage);
        }
    }
}
