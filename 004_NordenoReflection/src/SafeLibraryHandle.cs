namespace Nordeno.Runtime.InteropServices {
    /// <summary>
    /// Owns a module handle from LoadLibrary and frees it.
    /// </summary>
    public sealed class SafeLibraryHandle : Microsoft.Win32.SafeHandles.SafeHandleZeroOrMinusOneIsInvalid {
        public SafeLibraryHandle(System.IntPtr handle) : base(true) {
            SetHandle(handle);
        }

        protected override bool ReleaseHandle() {
            return Zendeno.NativeMethods.FreeLibrary(handle);
        }
    }
}
