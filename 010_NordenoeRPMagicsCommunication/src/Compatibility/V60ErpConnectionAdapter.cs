/*
 * Connects to the remote service over the duplex v60 contract and presents it through the
 * v90-shaped IErpAdapter interface. The constructor connects at once: it wraps the callback
 * handler in an InstanceContext, opens the client, hooks fault events, then confirms the session
 * with a Ping and a temp-path query. Outgoing parts and platforms are converted with
 * Conversions.ToV60, and ordered-part and label-tag results come back through Conversions.ToV90.
 * Selection and bring-to-front requests do nothing or return false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Nordeno.eRP.Magics.Communication.ServiceV60;
using ErpPlatformInfo = Nordeno.eRP.Magics.Communication.ServiceV90.PlatformInfo;
using ErpPartInfo = Nordeno.eRP.Magics.Communication.ServiceV90.PartInfo;

namespace Nordeno.eRP.Magics.Communication.Compatibility
{
 internal class V60ErpConnectionAdapter : ErpConnection<IService>, IErpAdapter
 {
  
  /// <summary>
  /// Assigned only inside Connect; every outgoing call and the Connection property use it.
  /// </summary>
  private ServiceClient _v60Connection;
  private readonly IServiceCallback _callbacksHandler;

  /// <exception cref="ArgumentNullException">Thrown when callbacksHandler is null</exception>
  /// <exception cref="Exception">Thrown when creating a communication session with Streamics failed</exception>
  public V60ErpConnectionAdapter(IServiceCallback callbacksHandler)
  {
   if (callbacksHandler == null) throw new ArgumentNullException(nameof(callbacksHandler));

   _callbacksHandler = callbacksHandler;
   // A failed connection leaves the constructor by exception, so no half-connected adapter is
   // returned.
   Connect();
  }

  #region IErpConnection implementation

  #region Outgoing Streamics Calls

  /// <inheritdoc />
  public void CommitParts(List<ErpPartInfo> commitPartList)
  {
   _v60Connection.CommitParts(commitPartList.Select(Conversions.ToV60).ToList());
  }

  /// <inheritdoc />
  public void CommitPlatform(ErpPlatformInfo platformInfo)
  {
   _v60Connection.CommitPlatform(Conversions.ToV60(platformInfo));
  }

  /// <inheritdoc />
  public void CreateOrder(List<ErpPartInfo> partsToCommit)
  {
   _v60Connection.CreateOrder(partsToCommit.Select(Conversions.ToV60).ToList());
  }

  /// <inheritdoc />
  public void CreateQuote(List<ErpPartInfo> partsToCommit)
  {
   _v60Connection.CreateQuote(partsToCommit.Select(Conversions.ToV60).ToList());
  }

  /// <inheritdoc />
  public void OpenMainWindow()
  {
   _v60Connection.OpenMainWindow();
  }

  /// <inheritdoc />
  public string GetLocalTempPath()
  {
   return _v60Connection.GetLocalTempPath();
  }

  /// <inheritdoc />
  public void Ping()
  {
   _v60Connection.Ping();
  }

  /// <inheritdoc />
  public ServiceV90.OrderedPartInfo GetOrderedPartInfo(int orderedPartId, int partId)
  {
   // Results travel the opposite way to the outgoing calls: the v60 answer is converted up to the
   // v90 type the caller expects.
   return Conversions.ToV90(_v60Connection.GetOrderedPartInfo(orderedPartId, partId));
  }

  /// <inheritdoc />
  public ServiceV90.LabelTagSet GetLabelTags()
  {
   return Conversions.ToV90(_v60Connection.GetLabelTags());
  }

  /// <inheritdoc />
  public void SelectPartsInStreamics(List<ErpPartInfo> parts)
  {
   // not supported
  }

  /// <inheritdoc />
  public void SelectVirtualPartsInStreamics(ErpPlatformInfo platform, List<Guid> guids)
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
  protected override DuplexClientBase<IService> Connection => _v60Connection;

  private void Connect()
  {
   try
   {
    System.Diagnostics.Trace.WriteLine("Connecting to Streamics using interface v60...");

    // Incoming service calls on the duplex channel are dispatched to the handler wrapped here.
    var context = new InstanceContext(_callbacksHandler);
    _v60Connection = new ServiceClient(context);
    // The client is opened explicitly, before the fault handlers are attached and before the
    // validating calls below.
    _v60Connection.Open();

    if (_v60Connection.InnerChannel != null)
    {
     _v60Connection.InnerChannel.Faulted += OnInnerChannelFaulted;
    }

    if (_v60Connection.InnerDuplexChannel != null)
    {
     _v60Connection.InnerDuplexChannel.Faulted += OnInnerDuplexChannelFaulted;
    }

    // Ping and check for local temp path to confirm the connection is valid
    _v60Connection.Ping();
    // The temp path serves only as a second check that the session answers, and the value is
    // discarded.
    _v60Connection.GetLocalTempPath();
   }
   catch (Exception exception)
   {
    System.Diagnostics.Trace.WriteLine("\tCould not connect to Streamics using interface v60. Exception: " + exception);
    // Only an opened client is closed. The original exception is then rethrown unchanged, so
    // callers see the real cause.
    if (_v60Connection != null && _v60Connection.State == CommunicationState.Opened)
    {
     _v60Connection.Close();
    }
    throw;
   }
  }

  /// <summary>
  /// Faults are only traced; the adapter stays in place, and later calls on the faulted client
  /// throw.
  /// </summary>
  private void OnInnerChannelFaulted(object sender, EventArgs e)
  {
   System.Diagnostics.Trace.WriteLine("V60ErpConnectionAdapter: InnerChannel faulted");
  }

  private void OnInnerDuplexChannelFaulted(object sender, EventArgs e)
  {
   System.Diagnostics.Trace.WriteLine("V60ErpConnectionAdapter: InnerDuplexChannel faulted");
  }

  #endregion
  #endregion

  /// <summary>
  /// Abort ends the session at once without Close's graceful handshake, and it does not throw on a
  /// faulted channel.
  /// </summary>
  public void Dispose()
  {
   _v60Connection?.Abort();
  }
 }
}
