/*
 * Connects to the remote service over the duplex v41 contract and exposes it through the
 * v90-shaped IErpAdapter interface. The constructor stores the callback handler and connects at
 * once. Outgoing calls then convert v90 parts and platforms with Conversions.ToV41 and send them
 * on the one client. Operations the v41 contract lacks return null or false, or do nothing.
 * Channel faults are only traced, and Dispose aborts the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Nordeno.eRP.Magics.Communication.ServiceV41;
using ErpPlatformInfo = Nordeno.eRP.Magics.Communication.ServiceV90.PlatformInfo;
using ErpPartInfo = Nordeno.eRP.Magics.Communication.ServiceV90.PartInfo;

namespace Nordeno.eRP.Magics.Communication.Compatibility
{
 internal class V41ErpConnectionAdapter : ErpConnection<IClientService>, IErpAdapter
 {
  /// <summary>
  /// Set by Connect during construction; every outgoing call and the Connection property read it.
  /// </summary>
  private ClientServiceClient _v41Connection;
  private readonly IClientServiceCallback _callbacksHandler;

  /// <exception cref="ArgumentNullException">Thrown when callbacksHandler is null</exception>
  /// <exception cref="Exception">Thrown when creating a communication session with Streamics failed</exception>
  public V41ErpConnectionAdapter(IClientServiceCallback callbacksHandler)
  {
   if (callbacksHandler == null) throw new ArgumentNullException(nameof(callbacksHandler));

   _callbacksHandler = callbacksHandler;
   // The object is usable only if Connect returns; any connection failure propagates out of the
   // constructor.
   Connect();
  }

  #region Outgoing Streamics Calls

  /// <inheritdoc />
  public void CommitParts(List<ErpPartInfo> commitPartList)
  {
   // The v41 operation is named CommitPart but takes the whole converted list.
   _v41Connection.CommitPart(commitPartList.Select(Conversions.ToV41).ToList());
  }

  /// <inheritdoc />
  public void CommitPlatform(ErpPlatformInfo platformInfo)
  {
   _v41Connection.CommitPlatform(Conversions.ToV41(platformInfo));
  }

  /// <inheritdoc />
  public void CreateOrder(List<ErpPartInfo> partsToCommit)
  {
   _v41Connection.CreateOrder(partsToCommit.Select(Conversions.ToV41).ToList());
  }

  /// <inheritdoc />
  public void CreateQuote(List<ErpPartInfo> partsToCommit)
  {
   _v41Connection.CreateQuote(partsToCommit.Select(Conversions.ToV41).ToList());
  }

  /// <inheritdoc />
  public void OpenMainWindow()
  {
   _v41Connection.OpenMainWindow();
  }

  /// <inheritdoc />
  public string GetLocalTempPath()
  {
   return _v41Connection.GetLocalTempPath();
  }

  /// <inheritdoc />
  public void Ping()
  {
   _v41Connection.Ping();
  }

  /// <inheritdoc />
  public ServiceV90.OrderedPartInfo GetOrderedPartInfo(int orderedPartId, int partId)
  {
   // Not supported
   return null;
  }

  /// <inheritdoc />
  public ServiceV90.LabelTagSet GetLabelTags()
  {
   // Not supported
   return null;
  }

  /// <inheritdoc />
  public void SelectPartsInStreamics(List<ErpPartInfo> parts)
  {
   // Not supported
  }

  /// <inheritdoc />
  public void SelectVirtualPartsInStreamics(ErpPlatformInfo platform, List<Guid> guids)
  {
   // Not supported
  }

  /// <inheritdoc />
  public bool BringWindowToFrontInStreamics()
  {
   // Not supported
   return false;
  }

  #endregion

  #region Incoming Streamics Calls

  /// <inheritdoc />
  protected override DuplexClientBase<IClientService> Connection => _v41Connection;

  private void Connect()
  {
   try
   {
    System.Diagnostics.Trace.WriteLine("Connecting to Streamics using interface v41...");

    // The InstanceContext makes the handler the target of calls the service sends back over the
    // duplex channel.
    var context = new InstanceContext(_callbacksHandler);
    _v41Connection = new ClientServiceClient(context);
    
    if (_v41Connection.InnerChannel != null)
    {
     _v41Connection.InnerChannel.Faulted += OnInnerChannelFaulted;
    }

    if (_v41Connection.InnerDuplexChannel != null)
    {
     _v41Connection.InnerDuplexChannel.Faulted += OnInnerDuplexChannelFaulted;
    }

    // Ping and check for local temp path to confirm the connection is valid
    _v41Connection.Ping();
    // No explicit Open is made, so WCF opens the client on the Ping just above. This second call's
    // result is discarded; only its success matters.
    _v41Connection.GetLocalTempPath();
   }
   catch (Exception exception)
   {
    System.Diagnostics.Trace.WriteLine("\tCould not connect to Streamics using interface v41. Exception: " + exception);
    // Close is attempted only on an opened client, and the bare throw rethrows the exception with
    // its original stack trace.
    if (_v41Connection != null && _v41Connection.State == CommunicationState.Opened)
    {
     _v41Connection.Close();
    }
    throw;
   }
  }

  /// <summary>
  /// Fault handlers only write a trace line. Nothing reconnects, so later calls on the faulted
  /// client throw.
  /// </summary>
  private void OnInnerChannelFaulted(object sender, EventArgs e)
  {
   System.Diagnostics.Trace.WriteLine("V41ErpConnectionAdapter: InnerChannel faulted");
  }

  private void OnInnerDuplexChannelFaulted(object sender, EventArgs e)
  {
   System.Diagnostics.Trace.WriteLine("V41ErpConnectionAdapter: InnerDuplexChannel faulted");
  }

  #endregion
  public void Dispose()
  {
   // Abort tears the client down at once and, unlike Close, does not throw on a faulted channel.
   _v41Connection?.Abort();
  }
 }
}
