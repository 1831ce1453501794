namespace Nordeno.Security {
    public static class CredentialHelper {
        /// <summary>
        /// The user name in the user@domain form (as given when it has no domain or already has that form).
        /// </summary>
        public static string GetUserPrincipalName(System.Net.NetworkCredential credential) {
            return GetUserPrincipalName(credential.Domain, credential.UserName);
        }

        public static string GetUserPrincipalName(string domain, string userName) {
            return string.IsNullOrEmpty(domain) || userName.Contains("@") ? userName : userName + "@" + domain;
        }

        /// <summary>
        /// A read-only secure string with the characters of the builder.
        /// </summary>
        public static System.Security.SecureString CreateSecureString(System.Text.StringBuilder text) {
            var secure = new System.Security.SecureString();
            for (int n = 0; n < text.Length; ++n) {
                secure.AppendChar(text[n]);
            }
            secure.MakeReadOnly();
            return secure;
        }

        /// <summary>
        /// The credential of a user name given as user@domain, domain\user or user.
        /// </summary>
        public static System.Net.NetworkCredential GetNetworkCredential(string userName, System.Security.SecureString password) {
            int at = userName.LastIndexOf('@'), slash = userName.IndexOf('\\');
            if (slash >= 0) {
                return new System.Net.NetworkCredential(userName.Substring(slash + 1), password, userName.Substring(0, slash));
            }
            return at >= 0
                ? new System.Net.NetworkCredential(userName.Substring(0, at), password, userName.Substring(at + 1))
                : new System.Net.NetworkCredential(userName, password);
        }

        /// <summary>
        /// Overwrites the characters of the builder (a password) and empties it.
        /// </summary>
        public static void ZeroStringBuilder(System.Text.StringBuilder text) {
            for (int n = 0; n < text.Length; ++n) {
                text[n] = '\0';
            }
            text.Clear();
        }

        /// <summary>
        /// Encrypts a credential for this machine, so that the service can decrypt what a client sends it.
        /// </summary>
        public static byte[] EncryptCredential(System.Net.NetworkCredential credential) {
            byte[] data = System.Text.Encoding.UTF8.GetBytes(credential.UserName + "\0" + credential.Domain + "\0" + credential.Password);
            return System.Security.Cryptography.ProtectedData.Protect(data, null, System.Security.Cryptography.DataProtectionScope.LocalMachine);
        }

        public static System.Net.NetworkCredential DecryptCredential(byte[] encryptedCredential) {
            byte[] data = System.Security.Cryptography.ProtectedData.Unprotect(encryptedCredential, null, System.Security.Cryptography.DataProtectionScope.LocalMachine);
            string[] parts = System.Text.Encoding.UTF8.GetString(data).Split('\0');
            return new System.Net.NetworkCredential(parts[0], parts[2], parts[1]);
        }
    }
}
