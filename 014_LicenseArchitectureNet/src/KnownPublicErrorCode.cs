namespace LicenseArchitectureNet
{
    /// <summary>
    /// Open sourced part of error codes
    /// </summary> 
    public enum KnownPublicErrorCode
    {
        /// <summary>
        /// Ok
        /// </summary>
        Ok = 0,
        /// <summary>
        /// Internal error 
        /// </summary>
        InternalError = -1,
        /// <summary>
        /// License not found
        /// </summary>
        LicenseNotFound = -2,
        /// <summary>
        /// License expired
        /// </summary>
        LicenseExpired = -3,
        /// <summary>
        /// License file corruption
        /// </summary>
        LicenseFileCorrupted = -4,
        /// <summary>
        /// Server connection failure error 
        /// </summary>
        ServerConnectionFailed = -5,
        /// <summary>
        /// License reached usage limit
        /// </summary>
        UsageLimit = -6,
        /// <summary>
        /// Custom property not registered
        /// </summary>
        CustomPropertyNotRegistered = -7,
        /// <summary>
        /// License not added
        /// </summary>
        LicenseNotAdded = -8,
        /// <summary>
        /// License failed to load
        /// </summary>
        LicenseLoadFailed = -9,
        /// <summary>
        /// Not implemented
        /// </summary>
        NotImplemented = -998,

        /// <summary>
        /// Not supported
        /// </summary>
        NotSupported = -999
    }
}
