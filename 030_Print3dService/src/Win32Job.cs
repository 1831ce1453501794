/*
 * Creates a Windows job object and starts programs suspended inside it under a chosen user token
 * and session, so the job's limits apply before the program runs any code. GetPrimaryToken
 * supplies the token, either by logging the credential on or by duplicating this process's token.
 * CreateChildProcess moves that token to the session, creates the process, assigns it to the job
 * and resumes it. Disposing closes the job handle, which under KillOnJobClose ends the processes
 * still in the job.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using Nordeno.Runtime.InteropServices;

namespace Zendeno
{
    /// <summary>
    /// A Win32 job object whose processes are started under a given session and user (the driver hosts outside the
    /// service process; not reached under Mono, where driver hosts run in application domains).
    /// </summary>
    public sealed class Win32Job : IDisposable
    {
        [Flags]
        public enum JobLimits : uint
        {
            /// <summary>
            /// Ends every process in the job once the last handle to the job is closed.
            /// </summary>
            KillOnJobClose = 0x2000,
        }

        private IntPtr _handle;

        public Win32Job(JobLimits limits)
        {
            _handle = NativeMethods.CreateJobObject(IntPtr.Zero, null);
            if (_handle == IntPtr.Zero)
                MarshalEx.ThrowExceptionForLastWin32Error();

            var info = new NativeMethods.JOBOBJECT_EXTENDED_LIMIT_INFORMATION { LimitFlags = (uint)limits };
            if (!NativeMethods.SetInformationJobObject(_handle, NativeMethods.JobObjectExtendedLimitInformation, ref info, Marshal.SizeOf(info)))
                MarshalEx.ThrowExceptionForLastWin32Error();
        }

        /// <summary>
        /// Starts the program inside the job, in the session, under the credential (null: the current user).
        /// </summary>
        public Process CreateChildProcess(string path, string arguments, uint sessionId, NetworkCredential credential)
        {
            // The token is closed in the outer finally, after the process has been created with
            // it.
            IntPtr token = GetPrimaryToken(credential);
            try
            {
                // The token's session is changed only when the target is not the current session.
                if (sessionId != Process.CurrentSessionId && !NativeMethods.SetTokenInformation(token, NativeMethods.TokenSessionId, ref sessionId, sizeof(uint)))
                    MarshalEx.ThrowExceptionForLastWin32Error();

                var startupInfo = new NativeMethods.STARTUPINFO { cb = Marshal.SizeOf(typeof(NativeMethods.STARTUPINFO)), lpDesktop = @"winsta0\default" };
                // The quoted path leads the command line so that a path with spaces stays one
                // argument. The process starts suspended, with the program's own folder as its
                // working directory.
                if (!NativeMethods.CreateProcessAsUser(token, path, new StringBuilder("\"" + path + "\" " + arguments), IntPtr.Zero, IntPtr.Zero, false,
                    NativeMethods.CREATE_SUSPENDED | NativeMethods.CREATE_UNICODE_ENVIRONMENT | NativeMethods.CREATE_NO_WINDOW, IntPtr.Zero,
                    Path.GetDirectoryName(path), ref startupInfo, out NativeMethods.PROCESS_INFORMATION processInfo))
                    MarshalEx.ThrowExceptionForLastWin32Error();

                var process = new Process(processInfo.hProcess);
                try
                {
                    if (!NativeMethods.AssignProcessToJobObject(_handle, processInfo.hProcess))
                    {
                        // The error is read before TerminateProcess can overwrite it, so the
                        // thrown exception names the assignment failure.
                        int error = Marshal.GetLastWin32Error();
                        NativeMethods.TerminateProcess(processInfo.hProcess, 1);
                        process.Dispose();
                        MarshalEx.ThrowExceptionForWin32Error(error);
                    }
                    // Runs only after the assignment, so the program never executes outside the
                    // job.
                    NativeMethods.ResumeThread(processInfo.hThread);
                }
                finally
                {
                    // The thread handle is closed on success and failure alike; the process handle
                    // goes to the returned object.
                    NativeMethods.CloseHandle(processInfo.hThread);
                }
                return process;
            }
            finally
            {
                NativeMethods.CloseHandle(token);
            }
        }

        private static IntPtr GetPrimaryToken(NetworkCredential credential)
        {
            IntPtr token;
            if (credential != null)
            {
                // The password is copied into unmanaged memory only for LogonUser, then zeroed and
                // freed even when the logon throws.
                IntPtr password = Marshal.SecureStringToGlobalAllocUnicode(credential.SecurePassword);
                try
                {
                    if (!NativeMethods.LogonUser(credential.UserName, credential.Domain, password, NativeMethods.LogonType.Interactive, NativeMethods.LogonProvider.Default, out token))
                        MarshalEx.ThrowExceptionForLastWin32Error();
                }
                finally
                {
                    Marshal.ZeroFreeGlobalAllocUnicode(password);
                }
                return token;
            }

            if (!NativeMethods.OpenProcessToken(NativeMethods.GetCurrentProcess(), NativeMethods.MAXIMUM_ALLOWED, out IntPtr processToken))
                MarshalEx.ThrowExceptionForLastWin32Error();
            try
            {
                // SecurityImpersonation (2), TokenPrimary (1)
                if (!NativeMethods.DuplicateTokenEx(processToken, NativeMethods.MAXIMUM_ALLOWED, IntPtr.Zero, 2, 1, out token))
                    MarshalEx.ThrowExceptionForLastWin32Error();
            }
            finally
            {
                NativeMethods.CloseHandle(processToken);
            }
            return token;
        }

        public void Dispose()
        {
            // Zeroing the handle makes a second Dispose do nothing.
            if (_handle != IntPtr.Zero)
            {
                NativeMethods.CloseHandle(_handle);
                _handle = IntPtr.Zero;
            }
        }
    }
}
