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
    }
}
