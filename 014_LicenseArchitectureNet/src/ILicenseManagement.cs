using System;
using System.Collections.Generic;
using System.Linq;

namespace LicenseArchitectureNet
{
    /// <summary>
    /// Product module management interface
    /// </summary>
    public interface ILicenseManagement : IDisposable
    {
        /// <summary>
        /// Installs license on machine, no communication with license server is needed
        /// </summary>
        ErrorCode AddLicense(string licenseSource, string serverUrl);

        /// <summary>
        /// Gets system unique id
        /// </summary>
        Tuple<string, ErrorCode> GetSystemUniqueID(string serverUrl);

        /// <summary>
        /// Sends license request to server and receives the license response. 
        /// </summary>
        ErrorCode RequestLicense(string activationKey, 
                                 string webRequestUrl, 
                                 string serverUrl);

        /// <summary>
        /// Adds license server to server list,
        /// serverUrl must be full url to the server "http://ip:port" or "http://dns:port"
        /// </summary>
        ErrorCode AddServer(string serverUrl);

        /// <summary>
        /// Gets list of license servers
        /// </summary>
        Tuple<IList<string>, ErrorCode> GetServersList();

        /// <summary>
        /// Deletes license server from server list,
        /// serverUrl must be full url to the server "http://ip:port" or "http://dns:port"
        /// </summary>
        ErrorCode DeleteServer(string serverUrl);

        /// <summary>
        /// Gets version of server
        /// </summary>
        Tuple<string, ErrorCode> GetServerVersion(string serverUrl);

        /// <summary>
        /// Returns true if clock tampering was detected by licensing system
        /// Happens if system clock is set backwards
        /// </summary>
        Tuple<bool, ErrorCode> IsClockTamperingDetected(string serverUrl);

        /// <summary>
        /// Gets list of license/running modules
        /// </summary>
        Tuple<IList<LicenseModule>, ErrorCode> GetLicensesList(string serverUrl);

        /// <summary>
        /// Gets list of license that has module name in its name
        /// </summary>
        Tuple<IList<LicenseModule>, ErrorCode> FindLicenseModules(string serverUrl, string moduleName);
    }

}
