/*
 * Prompts the user for Windows credentials and returns them only after they pass a logon check.
 * GetCredential loops through these steps: prime the dialog with the last user name, show it, and
 * unpack the returned buffer into user name, domain and password. It then builds a
 * NetworkCredential and validates it with LogonUser. A failed logon shows the dialog again with
 * that error code, and cancelling throws OperationCanceledException. The password and the native
 * buffer are wiped after each pass.
 */
namespace CommonUI
{
    using Nordeno.Runtime.InteropServices;
    using Nordeno.Security;
    using Zendeno;
    using System;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Text;

    public sealed class CredentialProvider
    {
        /// <summary>
        /// Win32 result codes compared against the results of the prompt and unpack calls.
        /// </summary>
        private const int NoError = 0;
        private const int ErrorCancelled = 1223;
        private const int ErrorNotCapable = 775;
        /// <summary>
        /// Caption and message are cut to these lengths before the prompt. MaxUserNameLength sizes
        /// the user and domain builders.
        /// </summary>
        private const int MaxCaptionLength = 128;
        private const int MaxMessageLength = 32767;
        private const int MaxUserNameLength = 513;
        private const int CredPackProtectedCredentials = 1;

        public NetworkCredential GetCredential()
        {
            // Receives the unpacked password, since it is passed as the password buffer below. Its
            // capacity of 256 characters bounds the password length, and it is zeroed after each
            // pass.
            var targetName = new StringBuilder(256);

            var uiInfo = new Zendeno.NativeMethods.CREDUI_INFO
            {
                cbSize = Marshal.SizeOf<Zendeno.NativeMethods.CREDUI_INFO>(),
                hwndParent = this.ParentWindowHandle,
                pszCaptionText = this.Caption ?? string.Empty,
                pszMessageText = this.MessageText ?? string.Empty,
                hbmBanner = IntPtr.Zero,
            };

            if (uiInfo.pszCaptionText.Length > MaxCaptionLength)
            {
                uiInfo.pszCaptionText = uiInfo.pszCaptionText.Substring(0, MaxCaptionLength);
            }

            if (uiInfo.pszMessageText.Length > MaxMessageLength)
            {
                uiInfo.pszMessageText = uiInfo.pszMessageText.Substring(0, MaxMessageLength);
            }

            // Updated after each attempt, so a retry opens primed with the user name just entered.
            var initialUserName = this.InitialUserPrincipalName;
            // Passed to the prompt as the error to display: 0 on the first pass, then the
            // LogonUser error from the previous pass.
            int ret = NoError;

            while (true)
            {
                var authPackage = default(IntPtr);
                var authBufSize = default(uint);
                try
                {
                    var primerAuthBuf = GetPrimerCredentialsBlob(initialUserName);
                    var primerAuthBufSize = unchecked((uint)(primerAuthBuf?.Length ?? 0));

                    var authPackage2 = 0U;
                    // With a null Save, the choice is treated as false and no checkbox is shown.
                    var save = this.Save ?? false;

                    var flags = Zendeno.NativeMethods.CREDUIWIN.AUTHPACKAGE_ONLY;

                    if (this.Save != default(bool?))
                    {
                        flags |= Zendeno.NativeMethods.CREDUIWIN.CHECKBOX;
                    }

                    ret = Zendeno.NativeMethods.CredUIPromptForWindowsCredentials(
                        ref uiInfo,
                        ret,
                        ref authPackage2,
                        primerAuthBuf,
                        primerAuthBufSize,
                        out authPackage,
                        out authBufSize,
                        ref save,
                        flags);

                    // Cancel becomes OperationCanceledException. Any other non-zero result is
                    // thrown as its Win32 exception.
                    if (ret != NoError)
                    {
                        if (ret == ErrorCancelled)
                        {
                            throw new OperationCanceledException();
                        }

                        MarshalEx.ThrowExceptionForWin32Error(ret);
                    }

                    if (this.Save != default(bool?))
                    {
                        this.Save = save;
                    }

                    var userName = new StringBuilder(MaxUserNameLength);
                    var userNameSize = unchecked((uint)userName.Capacity);
                    var domain = new StringBuilder(MaxUserNameLength);
                    var domainSize = unchecked((uint)domain.Capacity);
                    // Each size starts at its buffer's capacity and is updated in place by the
                    // unpack call.
                    var passwordSize = unchecked((uint)targetName.Capacity);

                    if (!Zendeno.NativeMethods.CredUnPackAuthenticationBuffer(
                        CredPackProtectedCredentials,
                        authPackage,
                        authBufSize,
                        userName,
                        ref userNameSize,
                        domain,
                        ref domainSize,
                        targetName,
                        ref passwordSize))
                    {
                        if (Marshal.GetLastWin32Error() == ErrorNotCapable)
                        {
                            //
                            // The first attempt will fail if not called from SYSTEM,
                            // so let's try again with nonprotected credentials.
                            //

                            userNameSize = unchecked((uint)userName.Capacity);
                            domainSize = unchecked((uint)domain.Capacity);
                            passwordSize = unchecked((uint)targetName.Capacity);

                            // If the unprotected unpack also fails, the method returns null
                            // instead of prompting again.
                            if (!Zendeno.NativeMethods.CredUnPackAuthenticationBuffer(
                                0,
                                authPackage,
                                authBufSize,
                                userName,
                                ref userNameSize,
                                domain,
                                ref domainSize,
                                targetName,
                                ref passwordSize))
                            {
                                return null;
                            }
                        }
                    }

                    // The UPN built from domain and user name names the credential and also primes
                    // the next prompt if validation fails.
                    initialUserName = CredentialHelper.GetUserPrincipalName(domain.ToString(), userName.ToString());
                    var securePassword = CredentialHelper.CreateSecureString(targetName);
                    var credentials = CredentialHelper.GetNetworkCredential(initialUserName, securePassword);

                    // A non-zero result loops back and prompts again with that error shown.
                    ret = ValidateCredentials(credentials);

                    if (ret == NoError)
                    {
                        return credentials;
                    }
                }
                finally
                {
                    // Runs after every pass, including returns and throws. It clears the password
                    // builder, zeroes the native buffer and frees it with CoTaskMemFree, but only
                    // when the prompt produced a buffer.
                    if (default(IntPtr) != authPackage && default(uint) != authBufSize)
                    {
                        CredentialHelper.ZeroStringBuilder(targetName);
                        Zendeno.NativeMethods.ZeroMemory(authPackage, authBufSize);
                        Marshal.FreeCoTaskMem(authPackage);
                    }
                }
            }
        }

        /// <summary>
        /// Checks the credentials with an interactive LogonUser and returns 0 on success or the
        /// Win32 error otherwise. The password is copied to unmanaged memory only for the call and
        /// zero-freed afterwards. Any token obtained is closed, and if closing fails the process
        /// ends through FailFast.
        /// </summary>
        private static int ValidateCredentials(NetworkCredential credentials)
        {
            var passwordPtr = Marshal.SecureStringToGlobalAllocUnicode(credentials.SecurePassword);
            var token = IntPtr.Zero;

            try
            {
                if (Zendeno.NativeMethods.LogonUser(credentials.UserName, credentials.Domain, passwordPtr,
                    Zendeno.NativeMethods.LogonType.Interactive, Zendeno.NativeMethods.LogonProvider.Default, out token))
                {
                    return NoError;
                }

                return Marshal.GetLastWin32Error();
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(passwordPtr);

                if (token != default(IntPtr) && !Zendeno.NativeMethods.CloseHandle(token))
                {
                    var message = MarshalEx.GetLastWin32ErrorMessage();
                    Environment.FailFast("CloseHandle() failed: " + message);
                }
            }
        }

        /// <summary>
        /// Packs the user name with an empty password into a buffer that pre-fills the prompt. The
        /// first call, with a null buffer, reports the needed size in primeSize; a buffer of that
        /// size is then filled. Returns null for a null or empty name, or if the size query
        /// succeeds.
        /// </summary>
        private static byte[] GetPrimerCredentialsBlob(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                return null;
            }

            var primeSize = 0U;

            if (Zendeno.NativeMethods.CredPackAuthenticationBuffer(0, userName,
                            string.Empty, null, ref primeSize))
            {
                return null;
            }

            var blob = new byte[primeSize];

            if (!Zendeno.NativeMethods.CredPackAuthenticationBuffer(0, userName,
                            string.Empty, blob, ref primeSize))
            {
                MarshalEx.ThrowExceptionForLastWin32Error();
            }

            return blob;
        }

        /// <summary>
        /// Owner window for the prompt, placed in CREDUI_INFO.hwndParent.
        /// </summary>
        public IntPtr ParentWindowHandle { get; set; }
        public string InitialUserPrincipalName { get; set; }
        public string Caption { get; set; }
        public string MessageText { get; set; }
        /// <summary>
        /// Tri-state setting. Null hides the save checkbox; true or false shows it with that
        /// initial state and is overwritten with the user's choice.
        /// </summary>
        public bool? Save { get; set; }
    }
}
