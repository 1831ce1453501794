/*
 * Wraps two kinds of native handle in SafeHandle subclasses so the runtime releases them: a
 * zero-initialized LocalAlloc block and a property sheet page. Each constructor throws when the
 * native call returns a null handle, so a constructed instance holds the handle it created.
 * Release runs through ReleaseHandle when the SafeHandle is disposed or finalized.
 */
namespace CommonUI
{
    using Nordeno.Runtime.InteropServices;
    using Zendeno;
    using System;
    using System.Security;
    using Microsoft.Win32.SafeHandles;

    internal sealed class SafeLocalAllocation : SafeHandleZeroOrMinusOneIsInvalid
    {
        [System.Security.SecurityCritical]
        public SafeLocalAllocation(int size)
            : base(true)
        {
            var h = Zendeno.NativeMethods.LocalAlloc(Zendeno.NativeMethods.LocalAllocFlags.LMEM_ZEROINIT, size);

            if (h == IntPtr.Zero)
            {
                MarshalEx.ThrowExceptionForLastWin32Error();
            }

            this.SetHandle(h);
        }

        /// <summary>
        /// LocalFree returns null on success. Any other result ends the process through FailFast
        /// instead of returning false.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            if (Zendeno.NativeMethods.LocalFree(this.handle) != IntPtr.Zero)
            {
                var message = MarshalEx.GetLastWin32ErrorMessage();
                Environment.FailFast("LocalFree() failed: " + message);
            }

            return true;
        }
    }

    internal sealed class SafePropertyPage : SafeHandleZeroOrMinusOneIsInvalid
    {
        [System.Security.SecurityCritical]
        public SafePropertyPage(NativeMethods.PROPSHEETPAGE psp, bool ownsHandle)
            : base(ownsHandle)
        {
            var h = NativeMethods.CreatePropertySheetPage(ref psp);

            if (h == IntPtr.Zero)
            {
                throw new InvalidOperationException("CreatePropertySheetPage() failed.");
            }

            this.SetHandle(h);
        }

        protected override bool ReleaseHandle()
        {
            return NativeMethods.DestroyPropertySheetPage(this.handle);
        }
    }
}
