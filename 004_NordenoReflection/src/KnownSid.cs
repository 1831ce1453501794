/*
 * Holds shared read-only identifiers of a few built-in Windows accounts and groups, built from
 * their well-known types with no domain.
 */
namespace Nordeno.Security {
    /// <summary>
    /// Well-known security identifiers.
    /// </summary>
    public static class KnownSid {
        /// <summary>
        /// Each field is built once when the class is first used; the null domain SID is enough
        /// because these identifiers belong to no domain.
        /// </summary>
        public static readonly System.Security.Principal.SecurityIdentifier AuthenticatedUser = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.AuthenticatedUserSid, null);
        public static readonly System.Security.Principal.SecurityIdentifier BuiltinAdministrators = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.BuiltinAdministratorsSid, null);
        public static readonly System.Security.Principal.SecurityIdentifier BuiltinUsers = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.BuiltinUsersSid, null);
        public static readonly System.Security.Principal.SecurityIdentifier CreatorOwner = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.CreatorOwnerSid, null);
        /// <summary>
        /// LocalSystem gets the second full-access entry of the default DACL that
        /// CreatePrivateObjectSecurityEx writes.
        /// </summary>
        public static readonly System.Security.Principal.SecurityIdentifier LocalSystem = new System.Security.Principal.SecurityIdentifier(System.Security.Principal.WellKnownSidType.LocalSystemSid, null);
    }
}
