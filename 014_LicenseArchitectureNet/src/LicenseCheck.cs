using System;
using System.Collections.Generic;
using System.Linq;

namespace LicenseArchitectureNet
{
    /// <summary>
    /// License check type
    /// </summary>
    public enum CheckType
    {
        /// <summary>
        /// CHECK
        /// </summary>
        CHECK = 0,
        /// <summary>
        /// LOCK
        /// </summary>
        LOCK = 1
    }

    /// <summary>
    /// License check interface
    /// </summary>
    public interface ILicenseCheck : IDisposable
    {
        /// <summary>
        /// Check for license validity
        /// </summary>
        ErrorCode CheckLicense(string name,
                               string version,
                               CheckType type);

        /// <summary>
        /// Check multiple licenses at once in one method call
        /// </summary>
        IReadOnlyDictionary<string, ErrorCode> CheckLicenses(IReadOnlyDictionary<string, string> licenses,
                                                             CheckType type);

        /// <summary>
        /// Release license 
        /// </summary>
        ErrorCode ReleaseLicense(string name,
                                 string version);

        /// <summary>
        /// Release multiple licenses at once in one method call
        /// </summary>
        ErrorCode ReleaseLicenses(IReadOnlyDictionary<string, string> licenses);

        /// <summary>
        /// Resets all product module licenses
        /// </summary>
        ErrorCode ResetLicenses();

        /// <summary>
        /// Resets product module license
        /// </summary>
        ErrorCode ResetLicense(string name,
                               string version);

        /// <summary>
        /// Refresh all licenses
        /// It updates all licenses with fresh data received from license server(s)
        /// </summary>
        ErrorCode RefreshState();
        /// <summary>
        /// Gets ending timestamp for selected license
        /// </summary>
        /// <param name="name">Module name</param>
        /// <param name="version">Module version</param>
        Tuple<DateTime, ErrorCode> GetEndDate(string name, string version);
        /// <summary>
        /// Gets property for selected license
        /// </summary>
        /// <param name="name">Module name</param>
        /// <param name="version">Module version</param>
        Tuple<string, ErrorCode> GetCustomProperty(string name, string version, string propertyName);
    }

    /// <summary>
    /// License counter check interface
    /// </summary>
    public interface ILicenseCounterCheck : IDisposable
    {
        /// <summary>
        /// Update active license counter
        /// </summary>
        ErrorCode UpdateCounter(string name, 
                                string version,
                                long value);

        /// <summary>
        /// Gets active license counter
        /// </summary>
        Tuple<long, ErrorCode> GetCounterValue(string name,
                                               string version);

        /// <summary>
        /// Gets ending timestamp for selected license
        /// </summary>
        Tuple<DateTime, ErrorCode> GetEndDate(string name,
                                              string version);
    }
}
