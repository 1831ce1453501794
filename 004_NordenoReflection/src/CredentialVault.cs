namespace Nordeno.Security {
    /// <summary>
    /// Credentials kept by target name for the current user: one file each, encrypted for the user with
    /// <see cref="System.Security.Cryptography.ProtectedData"/> (DPAPI on Windows, Mono's managed keys elsewhere).
    /// </summary>
    public static class CredentialVault {
        private static readonly string _directory = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Nordeno", "Credentials");

        /// <summary>
        /// The stored credential, or null when there is none.
        /// </summary>
        public static System.Net.NetworkCredential GetCredential(string targetName) {
            string path = GetPath(targetName);
            if (!System.IO.File.Exists(path)) {
                return null;
            }
            byte[] data = System.Security.Cryptography.ProtectedData.Unprotect(System.IO.File.ReadAllBytes(path), null, System.Security.Cryptography.DataProtectionScope.CurrentUser);
            string[] parts = System.Text.Encoding.UTF8.GetString(data).Split('\0');
            return new System.Net.NetworkCredential(parts[0], parts[2], parts[1]);
        }

        public static void StoreCredential(string targetName, System.Net.NetworkCredential credential) {
            byte[] data = System.Text.Encoding.UTF8.GetBytes(credential.UserName + "\0" + credential.Domain + "\0" + credential.Password);
            System.IO.Directory.CreateDirectory(_directory);
            System.IO.File.WriteAllBytes(GetPath(targetName), System.Security.Cryptography.ProtectedData.Protect(data, null, System.Security.Cryptography.DataProtectionScope.CurrentUser));
        }

        public static void DeleteCredential(string targetName) {
            System.IO.File.Delete(GetPath(targetName));
        }

        private static string GetPath(string targetName) {
            return System.IO.Path.Combine(_directory, System.Uri.EscapeDataString(targetName));
        }
    }
}
