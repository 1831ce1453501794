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
