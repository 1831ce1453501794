using System;
using System.Net;
using Nordeno.Security;

namespace Print3dService
{
    /// <summary>
    /// Holds options for the driver host.
    /// Loads data from credential vault.
    /// </summary>
    struct DriverHostOptions
    {
        /// <summary>
        /// Core part of the target name that identifies entries belonging to this application in the Windows Credential Manager.
        /// </summary>
        const string _targetNamePrefix = "BuildProcessorSystem/DriverHost";

        /// <summary>
        /// Whether the driver host should be run under the interactive user account (as opposed to local system).
        /// </summary>
        public bool RunUnderInteractiveUser { get; set; }

        #region Credential Management

        /// <summary>
        /// The run under credential.
        /// </summary>
        public NetworkCredential Credential { get; set; }

        /// <summary>
        /// Turns an object ID (driver, queue or machine) into a target name that identifies the entry in the Credential Manager.
        /// The empty GUID stands for the global entry.
        /// </summary>
        static string FormTargetName(Guid objectId)
        {
            // Guid.Empty maps to the bare prefix, the global entry; any other ID becomes
            // "BuildProcessorSystem/DriverHost/" followed by the GUID's default text form.
            return objectId == Guid.Empty ? _targetNamePrefix : $"{_targetNamePrefix}/{objectId}";
        }

        /// <summary>
        /// Loads the driver host options for the combination of the given driver and queue.
        /// </summary>
        /// <remarks>
        /// There is no separate vault entry identified by the combination of both IDs.
        /// </remarks>
        public static DriverHostOptions LoadForDriver(Guid queueId, Guid driverId)
        {
            // Both IDs resolve through the same lookup chain as a monitor.
            return LoadForMonitor(queueId, driverId);
        }

        /// <summary>
        /// Loads the driver host options for a monitor within the given queue.
        /// </summary>
        public static DriverHostOptions LoadForMonitor(Guid queueId, Guid driverId)
        {
            var hostOptions = new DriverHostOptions();
            // Lookup order is queue, then driver, then global, and the first non-null credential
            // wins. A Guid.Empty queueId makes this first read hit the global entry.
            hostOptions.Credential = GetCredentialForQueue(queueId);
            // An empty driverId is skipped because it would only read the global entry, which the
            // next step reads anyway.
            if(hostOptions.Credential == null && driverId != Guid.Empty) {
                hostOptions.Credential = GetCredentialForDriver(driverId);
            }
			if(hostOptions.Credential == null) {
				hostOptions.Credential = GetCredential();
			}
            // Credential stays null when no entry exists at any level, and RunUnderInteractiveUser
            // is always left false here.
            return hostOptions;
        }

        /// <summary>
        /// Retrieves the globally configured credential to run the driver host under.
        /// </summary>
        public static NetworkCredential GetCredential()
        {
            return CredentialVault.GetCredential(FormTargetName(Guid.Empty));
        }

        /// <summary>
        /// Changes the globally configured credential to run the driver host under.
        /// </summary>
        public static void ChangeCredential(NetworkCredential credential)
        {
            // Passing null removes the global entry rather than storing an empty credential.
            if (credential != null)
            {
                CredentialVault.StoreCredential(FormTargetName(Guid.Empty), credential);
            }
            else
            {
                CredentialVault.DeleteCredential(FormTargetName(Guid.Empty));
            }
        }

        /// <summary>
        /// Retrieves any configured credential to run the driver host under.
        /// </summary>
        public static NetworkCredential GetCredentialForDriver(Guid driverId)
        {
            return CredentialVault.GetCredential(FormTargetName(driverId));
        }

        /// <summary>
        /// Changes any configured credential to run the driver host under.
        /// </summary>
        public static void ChangeCredentialForDriver(Guid driverId, NetworkCredential credential)
        {
            // A Guid.Empty driverId targets the global entry, not a driver-specific one.
            var targetName = FormTargetName(driverId);
            if (credential != null)
            {
                CredentialVault.StoreCredential(targetName, credential);
            }
            else
            {
                CredentialVault.DeleteCredential(targetName);
            }
        }

        /// <summary>
        /// Retrieves any configured credential to run the driver host under.
        /// </summary>
        public static NetworkCredential GetCredentialForQueue(Guid queueId)
        {
            return CredentialVault.GetCredential(FormTargetName(queueId));
        }

        /// <summary>
        /// Changes any configured credential to run the driver host under.
        /// </summary>
        public static void ChangeCredentialForQueue(Guid queueId, NetworkCredential credential)
        {
            // A Guid.Empty queueId targets the global entry, not a queue-specific one.
            var targetName = FormTargetName(queueId);
            if (credential != null)
            {
                CredentialVault.StoreCredential(targetName, credential);
            }
            else
            {
                CredentialVault.DeleteCredential(targetName);
            }
        }

        #endregion Credential Management
    }
}
