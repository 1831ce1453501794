/*
 * Connects to the remote service over the duplex v90 contract, whose data types already match
 * IErpAdapter, so calls forward their arguments and results without conversion. Among these
 * adapters it is the one that passes part selection, virtual-part selection and bring-to-front
 * requests on to the service. The constructor connects at once, and the session is checked with a
 * Ping and a temp-path query. Channel faults are only traced, and Dispose aborts the client.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Nordeno.eRP.Magics.Communication.ServiceV90;
using ErpPlatformInfo = Nordeno.eRP.Magics.Communication.ServiceV90.PlatformInfo;
using ErpPartInfo = Nordeno.eRP.Magics.Communication.ServiceV90.PartInfo;

namespace Nordeno.eRP.Magics.Communication.Compatibility
{
 internal class V90ErpConnectionAdapter : ErpConnection<IService>, IErpAdapter
 {
  /// <summary>
  /// Set inside Connect; every forwarding method and the Connection property use this client.
  /// </summary>
  private ServiceClient _v90Connection;
  private readonly IServiceCallback _callbacksHandler;

  /// <exception cref="ArgumentNullException">Thrown when callbacksHandler is null</exception>
  /// <exception cref="Exception">Thrown when creating a communication session with Streamics failed</exception>
  public V90ErpConnectionAdapter(IServiceCallback callbacksHandler)
  {
   if (callbacksHandler == null) throw new ArgumentNullException(nameof(callbacksHandler));

   _callbacksHandler = callbacksHandler;
   // If connecting fails, the exception leaves the constructor and no adapter is produced.
   Connect();
  }

  #region Outgoing Streamics Calls

  /// <inheritdoc />
  public void CommitParts(List<ErpPartInfo> commitPartList)
  {
  // The parameters are already v90 types, so no conversion step sits between the caller and the
  // service.
  _v90Connection.CommitParts(commitPartList);
  }

  /// <inheritdoc />
  public void CommitPlatform(ErpPlatformInfo platformInfo)
  {
  _v90Connection.CommitPlatform(platformInfo);
  }

  /// <inheritdoc />
  public void CreateOrder(List<ErpPartInfo> partsToCommit)
  {
  _v90Connection.CreateOrder(partsToCommit);
  }

  /// <inheritdoc />
  public void CreateQuote(List<ErpPartInfo> partsToCommit)
  {
  _v90Connection.CreateQuote(partsToCommit);
  }

  /// <inheritdoc />
  public void OpenMainWindow()
  {
  _v90Connection.OpenMainWindow();
  }

  /// <inheritdoc />
  public string GetLocalTempPath()
  {
   return _v90Connection.GetLocalTempPath();
  }

  /// <inheritdoc />
  public void Ping()
  {
   _v90Connection.Ping();
  }

  /// <inheritdoc />
  public ServiceV90.OrderedPartInfo GetOrderedPartInfo(int orderedPartId, int partId)
  {
   return _v90Connection.GetOrderedPartInfo(orderedPartId, partId);
  }

  /// <inheritdoc />
  public ServiceV90.LabelTagSet GetLabelTags()
  {
   return _v90Connection.GetLabelTags();
  }

  /// <inheritdoc />
  public void SelectPartsInStreamics(List<ErpPartInfo> parts)
  {
  _v90Connection.SelectPartsInStreamics(parts);
  }

  /// <inheritdoc />
  public void SelectVirtualPartsInStreamics(ErpPlatformInfo platform, List<Guid> guids)
  {
  _v90Connection.SelectVirtualPartsInStreamics(platform, guids);
  }

  /// <inheritdoc />
  public bool BringWindowToFrontInStreamics()
  {
   // The service's answer is returned, whereas the adapters for older contracts always return
   // false.
   return _v90Connection.BringWindowToFrontInStreamics();
  }

  #endregion

  #region Incoming Streamics Calls

  /// <inheritdoc />
  protected override DuplexClientBase<IService> Connection => _v90Connection;

  private void Connect()
  {
   try
   {
    System.Diagnostics.Trace.WriteLine("Connecting to Streamics using interface v90...");

    // Incoming calls from the service over the duplex channel are dispatched to the handler
    // wrapped here.
    var context = new InstanceContext(_callbacksHandler);
    _v90Connection = new ServiceClient(context);
    // The explicit Open happens before the fault handlers are attached and before the validating
    // Ping.
    _v90Connection.Open();

    if (_v90Connection.InnerChannel != null)
    {
     _v90Connection.InnerChannel.Faulted += OnInnerChannelFaulted;
    }

    if (_v90Connection.InnerDuplexChannel != null)
    {
     _v90Connection.InnerDuplexChannel.Faulted += OnInnerDuplexChannelFaulted;
    }

    // Ping and check for local temp path to confirm the connection is valid
    _v90Connection.Ping();
    // The temp path is discarded; this call only confirms the session answers a second operation.
    _v90Connection.GetLocalTempPath();
    
   }
   catch (Exception exception)
   {
    System.Diagnostics.Trace.WriteLine("\tCould not connect to Streamics using interface v90. Exception: " + exception);
    // Only an opened client is closed before the original exception is rethrown with its stack
    // trace intact.
    if (_v90Connection != null && _v90Connection.State == CommunicationState.Opened)
    {
     _v90Connection.Close();
    }
    throw;
   }
  }

  /// <summary>
  /// Faults are logged and nothing else, so later calls on the faulted client throw.
  /// </summary>
  private void OnInnerChannelFaulted(object sender, EventArgs e)
  {
   System.Diagnostics.Trace.WriteLine("V90ErpConnectionAdapter: InnerChannel faulted");
  }

  private void OnInnerDuplexChannelFaulted(object sender, EventArgs e)
  {
   System.Diagnostics.Trace.WriteLine("V90ErpConnectionAdapter: InnerDuplexChannel faulted");
  }

  #endregion

  /// <summary>
  /// Abort ends the session immediately and does not throw on a faulted channel, unlike Close.
  /// </summary>
  public void Dispose()
  {
   _v90Connection?.Abort();
  }
 }
}
