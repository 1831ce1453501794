/*
 * Bridges native driver calls and managed code. It turns the native last-status code and message
 * into managed exceptions, copies native GUIDs, byte buffers and wide strings into managed values,
 * and reads fields out of native context structures at fixed byte offsets. ThrowLastStatusIf lets
 * a caller pass a failure condition and have the status and message read together through
 * ThrowLastStatus. Progress callbacks recover a managed OperationContext from a GCHandle stored
 * inside the native context and forward the marshalled text to it.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

namespace DriverWrapper
{
    internal static unsafe class NativeInterop
    {
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern Zendeno.Drivers.Status.Value GetLastStatus();

        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern char* GetLastStatusMessage();

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern int CheckedCast(uint value);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern uint StringSize(std.wstring* value);

        [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
        [SuppressUnmanagedCodeSecurity]
        internal static extern char* StringData(std.wstring* value);

        /// <summary>
        /// Every path throws. Four known statuses map to specific exception types, and any other
        /// status becomes a plain Exception. A message pointer that is null or points at an empty
        /// string counts as no message, so the parameterless constructor is used. For an unmatched
        /// status the number goes into the text instead, e.g. status 7 gives "Unknown status 7.".
        /// </summary>
        internal static void ThrowLastStatus()
        {
            Zendeno.Drivers.Status.Value status = GetLastStatus();
            char* message = GetLastStatusMessage();
            bool hasMessage = message != null && *message != '\0';

            switch (status)
            {
                case Zendeno.Drivers.Status.Value.NotSupported:
                    if (hasMessage)
                    {
                        throw new DriverWrapperContracts.NotSupportedOperationException(Marshal(message));
                    }
                    throw new DriverWrapperContracts.NotSupportedOperationException();
                case Zendeno.Drivers.Status.Value.Cancelled:
                    if (hasMessage)
                    {
                        throw new OperationCanceledException(Marshal(message));
                    }
                    throw new OperationCanceledException();
                case Zendeno.Drivers.Status.Value.AlreadyProcessed:
                    if (hasMessage)
                    {
                        throw new DriverWrapperContracts.AlreadyProcessedException(Marshal(message));
                    }
                    throw new DriverWrapperContracts.AlreadyProcessedException();
                case Zendeno.Drivers.Status.Value.Timeout:
                    if (hasMessage)
                    {
                        throw new TimeoutException(Marshal(message));
                    }
                    throw new TimeoutException();
            }

            if (hasMessage)
            {
                throw new Exception(Marshal(message));
            }
            throw new Exception(string.Format(CultureInfo.CurrentCulture, "Unknown status {0}.", (int)status));
        }

        /// <summary>
        /// Does nothing when the condition is false; otherwise it never returns normally.
        /// </summary>
        internal static void ThrowLastStatusIf(bool i_condition)
        {
            if (i_condition)
            {
                ThrowLastStatus();
            }
        }

        /// <summary>
        /// Rebuilds the GUID field by field: a 32-bit value and two 16-bit values read in the
        /// machine's byte order, then eight bytes taken in order, as the Guid(uint, ushort, ushort,
        /// eight bytes) constructor expects.
        /// </summary>
        internal static Guid ToGuid(_GUID* i_guid)
        {
            byte* bytes = (byte*)i_guid;
            return new Guid(
                *(uint*)bytes,
                *(ushort*)(bytes + 4),
                *(ushort*)(bytes + 6),
                bytes[8], bytes[9], bytes[10], bytes[11],
                bytes[12], bytes[13], bytes[14], bytes[15]);
        }

        internal static byte[] MarshalAsByteArray(void* ip_buffer, uint i_size)
        {
            byte[] result = new byte[CheckedCast(i_size)];
            // A zero size returns an empty array without reading the buffer, so only then may
            // ip_buffer be null.
            if (i_size != 0u)
            {
                System.Runtime.InteropServices.Marshal.Copy(new IntPtr(ip_buffer), result, 0, CheckedCast(i_size));
            }
            return result;
        }

        internal static string Marshal(std.wstring* i_string)
        {
            return MarshalAsString(i_string);
        }

        internal static string Marshal(sbyte* ip_string)
        {
            return new string(ip_string);
        }

        /// <summary>
        /// Reads up to the first NUL character, so the buffer must be terminated.
        /// </summary>
        internal static string Marshal(char* ip_string)
        {
            return new string(ip_string);
        }

        /// <summary>
        /// Copies exactly i_length characters, so no terminator is needed and embedded NULs are
        /// kept.
        /// </summary>
        internal static string Marshal(char* ip_string, uint i_length)
        {
            return new string(ip_string, 0, CheckedCast(i_length));
        }

        private static string MarshalAsString(std.wstring* value)
        {
            uint size = StringSize(value);
            char* data = StringData(value);
            // Lengths above int.MaxValue cannot be passed to the string constructor, so they are
            // rejected before copying. The characters are taken by length, not by a terminator.
            if (size > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException("Size of string exceeds INT_MAX.");
            }
            return new string(data, 0, (int)size);
        }

        internal static void NotifyProgressChanged(ManagedOperationContext* context, char* ip_buffer, uint i_size)
        {
            // The handle to the managed context is read 4 bytes into the native context. The
            // i_size characters at ip_buffer become the progress text.
            GetOperationContext((void*)((nint)context + 4)).NotifyProgressChanged(Marshal(ip_buffer, i_size));
        }

        private static DriverWrapperContracts.OperationContext GetOperationContext(void* root)
        {
            // The 32-bit value at root is turned back into a GCHandle, so that handle must still
            // be allocated. Its target must be an OperationContext, or the cast throws
            // InvalidCastException.
            GCHandle handle = GCHandle.FromIntPtr(new IntPtr(*(int*)root));
            return (DriverWrapperContracts.OperationContext)handle.Target;
        }

        /// <summary>
        /// Each of the three accessors returns the data pointer of a std.wstring at a fixed byte
        /// offset (8, 32 or 56) inside the context. Nothing is copied, so the pointer is usable
        /// only while that string lives.
        /// </summary>
        internal static char* GetPrintContextString1(PrintContextOnDemand* context)
        {
            return StringData((std.wstring*)((nint)context + 8));
        }

        internal static char* GetPrintContextString2(PrintContextOnDemand* context)
        {
            return StringData((std.wstring*)((nint)context + 32));
        }

        internal static char* GetPrintContextString3(PrintContextOnDemand* context)
        {
            return StringData((std.wstring*)((nint)context + 56));
        }
    }
}
