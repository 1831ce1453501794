/*
 * Receives callbacks from a remote service that uses the v40 contract and forwards each one to the
 * single v90 callback handler given at construction. Part lists and load and memory settings go
 * through Conversions.ToV90 before forwarding. A v40 platform download arrives as loose arguments,
 * so it is assembled into a v90 PlatformInfo first. Commit, window and client-info calls pass
 * straight through.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nordeno.eRP.Magics.Communication.ServiceV40;
using ErpPlatformInfo = Nordeno.eRP.Magics.Communication.ServiceV90.PlatformInfo;
using ErpPartInfo = Nordeno.eRP.Magics.Communication.ServiceV90.PartInfo;

namespace Nordeno.eRP.Magics.Communication.Compatibility
{
 internal class V40CallbackAdapter : IClientServiceCallback
 {
  private readonly ServiceV90.IServiceCallback _v90CallbacksHandler;

  public V40CallbackAdapter(ServiceV90.IServiceCallback v90CallbacksHandler)
  {
   _v90CallbacksHandler = v90CallbacksHandler;
  }

  #region IClientServiceCallback implementation

  /// <summary>
  /// The v40 name must match the contract it implements; it maps onto the v90 handler's
  /// OnPartCommitted with the same arguments.
  /// </summary>
  public void OnPartCommited(int id, string guid, string destPath, long syncObject)
  {
   _v90CallbacksHandler.OnPartCommitted(id, guid, destPath, syncObject);
  }

  public void OnPartLoadFinished(List<ServiceV40.PartInfo> partList, ServiceV40.PartLoadSetting loadSetting, ServiceV40.PartMemorySetting memorySetting)
  {
   // Select is lazy, so ToList converts and materialises every part before the handler sees the
   // list, and a null partList throws here.
   _v90CallbacksHandler.LoadParts(partList.Select(Conversions.ToV90).ToList(), Conversions.ToV90(loadSetting), Conversions.ToV90(memorySetting));
  }

  public void OnPlatformDownloaded(int id, string destPath, Dictionary<string, object> extProperties, List<ServiceV40.PartInfo> partList, long syncObject)
  {
   // The build time estimate comes from the extended properties as a double and is rounded with
   // Math.Round's default to-even rule, so 12.5 becomes 12 and 13.5 becomes 14.
   _v90CallbacksHandler.LoadPlatform(new ErpPlatformInfo
   {
    BuildTimeEstimation = (int)Math.Round(Conversions.GetDoubleExtProperty(extProperties, "Build Time Estimate")),
    PlatformFile = destPath,
    Parts = partList.Select(Conversions.ToV90).ToList(),
    SyncObject = syncObject
   });
  }

  public void OnPlatformCommited(int id, long syncObject)
  {
   _v90CallbacksHandler.OnPlatformCommitted(id, syncObject);
  }

  public void BringWindowToFront() 
  {
   _v90CallbacksHandler.BringWindowToFront();
  }

  public string GetClientInfo()
  {
   return _v90CallbacksHandler.GetClientInfo();
  }
  #endregion
 }
}
