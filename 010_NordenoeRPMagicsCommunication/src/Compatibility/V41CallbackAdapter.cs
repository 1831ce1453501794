/*
 * Forwards callbacks that arrive over the v41 contract to the v90 callback handler given at
 * construction. Part lists, settings and platform info are converted with Conversions.ToV90 on the
 * way, while commit notifications, window requests and client-info queries pass through unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using Nordeno.eRP.Magics.Communication.ServiceV41;
using ErpPlatformInfo = Nordeno.eRP.Magics.Communication.ServiceV90.PlatformInfo;
using ErpPartInfo = Nordeno.eRP.Magics.Communication.ServiceV90.PartInfo;

namespace Nordeno.eRP.Magics.Communication.Compatibility
{
 internal class V41CallbackAdapter : IClientServiceCallback
 {
  private readonly ServiceV90.IServiceCallback _v90CallbacksHandler;

  public V41CallbackAdapter(ServiceV90.IServiceCallback v90CallbacksHandler)
  {
   _v90CallbacksHandler = v90CallbacksHandler;
  }

  #region IClientServiceCallback implementation

  public void OnPartCommited(int id, string guid, string destPath, long syncObject)
  {
   _v90CallbacksHandler.OnPartCommitted(id, guid, destPath, syncObject);
  }

  public void OnPlatformCommited(int id, long syncObject)
  {
   _v90CallbacksHandler.OnPlatformCommitted(id, syncObject);
  }
  
  /// <summary>
  /// A v41 part download feeds the v90 handler's LoadParts, with every part converted into a new
  /// list first.
  /// </summary>
  public void OnPartDownloaded(List<ServiceV41.PartInfo> partList, ServiceV41.PartLoadSetting loadSettings, ServiceV41.PartMemorySetting memorySettings)
  {
   _v90CallbacksHandler.LoadParts(partList.Select(Conversions.ToV90).ToList(), Conversions.ToV90(loadSettings), Conversions.ToV90(memorySettings));
  }
  
  /// <summary>
  /// The v41 contract delivers a whole PlatformInfo, so a single conversion yields the v90 object.
  /// </summary>
  public void OnPlatformDownloaded(ServiceV41.PlatformInfo info)
  {
   _v90CallbacksHandler.LoadPlatform(Conversions.ToV90(info));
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
