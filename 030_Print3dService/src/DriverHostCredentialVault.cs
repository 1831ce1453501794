/*
 * Reads, stores and deletes network credentials in CredentialVault at three levels: the whole
 * driver host, a driver across queues, and a queue. Each level uses a target name built from a
 * fixed prefix. Lookups for a driver or monitor try the queue first, then the driver, then the
 * host.
 */
using System;
using System.Net;
using Nordeno.Security;

namespace Print3dService
{
  internal static class DriverHostCredentialVault
  {
    private const string _targetNamePrefix = "BuildProcessorSystem/DriverHost";

    /// <summary>
    /// Guid.Empty maps to the bare prefix, which is the host-wide target. Any other id appends
    /// "/{id}", so queue and driver targets share one naming scheme and differ only by their GUID.
    /// </summary>
    private static string FormTargetName(Guid objectId)
    {
      return objectId == Guid.Empty 
        ? _targetNamePrefix 
        : $"{_targetNamePrefix}/{objectId}";
    }


    /// <summary>
    /// Drivers use the same queue → driver → host lookup as monitors.
    /// </summary>
    public static NetworkCredential LoadCredentialForDriver(Guid queueId, Guid driverId)
    {
      return LoadCredentialForMonitor(queueId, driverId);
    }


    public static NetworkCredential LoadCredentialForMonitor(Guid queueId, Guid driverId)
    {
      var credential = GetCredentialForQueue(queueId);
      // The driver level is skipped for an empty driverId, because FormTargetName would map it to
      // the host target.
      if (credential == null && driverId != Guid.Empty)
        credential = GetCredentialForDriver(driverId);

      // Falls back to the host-wide credential, and returns whatever that lookup gives if nothing
      // is stored at any level.
      return credential ?? GetCredential();
    }


    // credential for whole driver host
    public static NetworkCredential GetCredential()
    {
      return CredentialVault.GetCredential(FormTargetName(Guid.Empty));
    }


    public static void ChangeCredential(NetworkCredential credential)
    {
      // A null credential deletes the stored entry instead of storing one.
      if (credential == null)
        CredentialVault.DeleteCredential(FormTargetName(Guid.Empty));
      else
        CredentialVault.StoreCredential(FormTargetName(Guid.Empty), credential);
    }


    // credential for driver (cross queue)
    public static NetworkCredential GetCredentialForDriver(Guid driverId)
    {
      return CredentialVault.GetCredential(FormTargetName(driverId));
    }


    public static void ChangeCredentialForDriver(Guid driverId, NetworkCredential credential)
    {
      var targetName = FormTargetName(driverId);
      if (credential == null)
        CredentialVault.DeleteCredential(targetName);
      else
        CredentialVault.StoreCredential(targetName, credential);
    }


    // credential for queue
    public static NetworkCredential GetCredentialForQueue(Guid queueId)
    {
      return CredentialVault.GetCredential(FormTargetName(queueId));
    }


    /// <summary>
    /// Passing Guid.Empty here would write the host-wide target.
    /// </summary>
    public static void ChangeCredentialForQueue(Guid queueId, NetworkCredential credential)
    {
      var targetName = FormTargetName(queueId);
      if (credential == null)
        CredentialVault.DeleteCredential(targetName);
      else
        CredentialVault.StoreCredential(targetName, credential);
    }
  }
}
