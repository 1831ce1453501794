/*
 * Connects to the remote service over the duplex v63 contract and exposes it through the
 * v90-shaped IErpAdapter interface. Construction connects immediately: the handler receives
 * incoming calls through an InstanceContext, the client is opened, fault events are traced, and a
 * Ping plus a temp-path query prove the session works. Outgoing data is converted with
 * Conversions.ToV63, and ordered-part and label-tag results are converted back with
 * Conversions.ToV90. Selection and bring-to-front requests are not passed on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Nordeno.eRP.Magics.Communication.ServiceV63;
using PartInfo = Nordeno.eRP.Magics.Communication.ServiceV90.PartInfo;

namespace Nordeno.eRP.Magics.Communication.Compatibility
{
 /// <summary>
 /// In this file PartInfo is aliased to the v90 type, so the public methods take v90 parts and only
 /// Conversions.ToV63 produces the v63 form sent to the service.
 /// </summary>
 internal class V63ErpConnectionAdapter : ErpConnection<IService>, IErpAdapter
 {
  
  /// <summary>
  /// Written once by Connect; the outgoing calls and the Connection property all go through this
  /// client.
  /// </summary>
  private ServiceClient _v63Connection;
  private readonly IServiceCallback _callbacksHandler;

  /// <exception cref="ArgumentNullException">Thrown when callbacksHandler is null</exception>
  /// <exception cref="Exception">Thrown when creating a communication session with Streamics failed</exception>
  public V63ErpConnectionAdapter(IServiceCallback callbacksHandler)
  {
   if (callbacksHandler == null) throw new ArgumentNullException(nameof(callbacksHandler));

   _callbacksHandler = callbacksHandler;
   // Any failure while connecting is rethrown, so construction either yields a working session or
   // throws.
   Connect();
  }

  #region IErpConnection implementation

  #region Outgoing Streamics Calls

  /// <inheritdoc />
  public void CommitParts(List<PartInfo> commitPartList)
  {
   _v63Connection.CommitParts(commitPartList.Select(Conversions.ToV63).ToList());
  }

  /// <inheritdoc />
  public void CommitPlatform(ServiceV90.PlatformInfo platformInfo)
  {
   _v63Connection.CommitPlatform(Conversions.ToV63(platformInfo));
  }

  /// <inheritdoc />
  public void CreateOrder(List<PartInfo> partsToCommit)
  {
   _v63Connection.CreateOrder(partsToCommit.Select(Conversions.ToV63).ToList());
  }

  /// <inheritdoc />
  public void CreateQuote(List<PartInfo> partsToCommit)
  {
   _v63Connection.CreateQuote(partsToCommit.Select(Conversions.ToV63).ToList());
  }

  /// <inheritdoc />
  public void OpenMainWindow()
  {
   _v63Connection.OpenMainWindow();
  }

  /// <inheritdoc />
  public string GetLocalTempPath()
  {
   return _v63Connection.GetLocalTempPath();
  }

  /// <inheritdoc />
  public void Ping()
  {
   _v63Connection.Ping();
  }

  /// <inheritdoc />
  public ServiceV90.OrderedPartInfo GetOrderedPartInfo(int orderedPartId, int partId)
  {
   // The v63 result is lifted to the v90 type by Conversions.ToV90 before it reaches the caller.
   return Conversions.ToV90(_v63Connection.GetOrderedPartInfo(orderedPartId, partId));
  }

  /// <inheritdoc />
  public ServiceV90.LabelTagSet GetLabelTags()
  {
   return Conversions.ToV90(_v63Connection.GetLabelTags());
  }

  /// <inheritdoc />
  public void SelectPartsInStreamics(List<PartInfo> parts)
  {
   // not supported
  }

  /// <inheritdoc />
  public void SelectVirtualPartsInStreamics(ServiceV90.PlatformInfo platform, List<Guid> guids)
  {
   // not supported
  }

  /// <inheritdoc />
  public bool BringWindowToFrontInStreamics()
  {
   // not supported
   return false;
  }

  #endregion

  #region Incoming Streamics Calls

  /// <inheritdoc />
  protected override DuplexClientBase<IService> Connection => _v63Connection;

  private void Connect()
  {
   try
   {
    System.Diagnostics.Trace.WriteLine("Connecting to Streamics using interface v63...");

    var context = new InstanceContext(_callbacksHandler);
    // The client is created around the callback context so that service-to-client calls reach the
    // handler.
    _v63Connection = new ServiceClient(context);
    // Opening first means the fault handlers below attach to a live channel, and Ping then tests
    // that channel.
    _v63Connection.Open();

    if (_v63Connection.InnerChannel != null)
    {
     _v63Connection.InnerChannel.Faulted += OnInnerChannelFaulted;
    }

    if (_v63Connection.InnerDuplexChannel != null)
    {
     _v63Connection.InnerDuplexChannel.Faulted += OnInnerDuplexChannelFaulted;
    }

    // Ping and check for local temp path to confirm the connection is valid
    _v63Connection.Ping();
    // The returned path is ignored here; the call only confirms that a second operation succeeds.
    _v63Connection.GetLocalTempPath();
   }
   catch (Exception exception)
   {
    System.Diagnostics.Trace.WriteLine("\tCould not connect to Streamics using interface v63. Exception: " + exception);
    // Close is tried only when the client reached Opened; in other states it is left alone before
    // the exception is rethrown.
    if (_v63Connection != null && _v63Connection.State == CommunicationState.Opened)
    {
     _v63Connection.Close();
    }
    throw;
   }
  }

  /// <summary>
  /// Only a trace line is written; no recovery happens, so the next call on the faulted client
  /// throws.
  /// </summary>
  private void OnInnerChannelFaulted(object sender, EventArgs e)
  {
   System.Diagnostics.Trace.WriteLine("V63ErpConnectionAdapter: InnerChannel faulted");
  }

  private void OnInnerDuplexChannelFaulted(object sender, EventArgs e)
  {
   System.Diagnostics.Trace.WriteLine("V63ErpConnectionAdapter: InnerDuplexChannel faulted");
  }

  #endregion
  #endregion

  /// <summary>
  /// Abort drops the channel immediately and, unlike Close, does not throw if it has faulted.
  /// </summary>
  public void Dispose()
  {
   _v63Connection?.Abort();
  }
 }
}
