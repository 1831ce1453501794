namespace Nordeno.Runtime.InteropServices {
    /// <summary>
    /// Win32 error helpers beside <see cref="System.Runtime.InteropServices.Marshal"/>.
    /// </summary>
    public static class MarshalEx {
        public static string GetLastWin32ErrorMessage() {
            return new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error()).Message;
        }

        public static void ThrowExceptionForLastWin32Error() {
            ThrowExceptionForWin32Error(System.Runtime.InteropServices.Marshal.GetLastWin32Error());
        }

        public static void ThrowExceptionForWin32Error(int error) {
            throw new System.ComponentModel.Win32Exception(error);
        }

        public static void ThrowExceptionForHR(int hr) {
            System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(hr);
        }

        /// <summary>
        /// Copies the bytes into a new HGLOBAL block that the caller frees with Marshal.FreeHGlobal.
        /// </summary>
        public static System.IntPtr GetHGlobalFromBytes(byte[] bytes) {
            System.IntPtr memory = System.Runtime.InteropServices.Marshal.AllocHGlobal(bytes.Length);
            System.Runtime.InteropServices.Marshal.Copy(bytes, 0, memory, bytes.Length);
            return memory;
        }
    }
}
