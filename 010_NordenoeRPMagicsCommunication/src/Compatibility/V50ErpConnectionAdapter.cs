/*
 * Implements IErpAdapter over a V50 duplex client. Each outgoing call takes V90 data, converts it
 * with ToV50, calls the V50 client and converts any result back with ToV90. The constructor
 * connects at once, so a constructed adapter holds an opened client that has already answered Ping
 * and GetLocalTempPath. Service callbacks go to the V50 callback handler passed in. Operations the
 * V50 contract lacks do nothing or return null or false, and Dispose aborts the client.
 */
namespace Nordeno.eRP.Magics.Communication.Compatibility
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.ServiceModel;
    using Communication.ServiceV50;
    using PartInfo = Communication.ServiceV50.PartInfo;
    using PlatformInfo = Communication.ServiceV50.PlatformInfo;

    using OrderedPartInfo = Communication.ServiceV90.OrderedPartInfo;
    using LabelTagSet = Communication.ServiceV90.LabelTagSet;

    class V50ErpConnectionAdapter : ErpConnection<IClientService>, IErpAdapter
    {
        ClientServiceClient _v50Connection;

        private readonly IClientServiceCallback _callbacksHandler;

        /// <summary>
        /// Rejects a null handler before any connection is attempted. A failure inside Connect
        /// propagates out of the constructor, so no half-connected adapter is returned.
        /// </summary>
        public V50ErpConnectionAdapter(IClientServiceCallback callbacksHandler)
        {
            if (callbacksHandler == null)
            {
                throw new ArgumentNullException("callbacksHandler");
            }

            _callbacksHandler = callbacksHandler;

            Connect();
        }

        #region Implementation of IErpAdapter

        public void CommitParts(List<Communication.ServiceV90.PartInfo> commitPartList)
        {
            // ConvertAll builds a new V50 list in the same order; a null list throws before
            // anything is sent.
            _v50Connection.CommitPart(commitPartList.ConvertAll(x => x.ToV50()));
        }

        public void CommitPlatform(Communication.ServiceV90.PlatformInfo platformInfo)
        {
            _v50Connection.CommitPlatform(platformInfo.ToV50());
        }

        public void CreateOrder(List<Communication.ServiceV90.PartInfo> partsToCommit)
        {
            _v50Connection.CreateOrder(partsToCommit.ConvertAll(x => x.ToV50()));
        }

        public void CreateQuote(List<Communication.ServiceV90.PartInfo> partsToCommit)
        {
            _v50Connection.CreateQuote(partsToCommit.ConvertAll(x => x.ToV50()));
        }

        public void OpenMainWindow()
        {
            _v50Connection.OpenMainWindow();
        }

        public string GetLocalTempPath()
        {
            return _v50Connection.GetLocalTempPath();
        }

        public void Ping()
        {
            _v50Connection.Ping();
        }

        public OrderedPartInfo GetOrderedPartInfo(int orderedPartId, int partId)
        {
            // The V50 result is converted back to the V90 OrderedPartInfo that IErpAdapter
            // returns.
            return _v50Connection.GetOrderedPartInfo(orderedPartId, partId).ToV90();
        }

        /// <summary>
        /// Callers receive null here and must handle a missing tag set.
        /// </summary>
        public LabelTagSet GetLabelTags()
        {
            // not supported in V50
            return null;
        }

        public void SelectPartsInStreamics(List<Communication.ServiceV90.PartInfo> parts)
        {
            // not supported in V50
        }

        public void SelectVirtualPartsInStreamics(Communication.ServiceV90.PlatformInfo platform, List<Guid> guids)
        {
            // not supported in V50
        }

        public bool BringWindowToFrontInStreamics()
        {
            // not supported in V50
            return false;
        }

        #endregion

        #region Overrides of ErpConnection

        /// <summary>
        /// Gives the base class access to the client opened in Connect.
        /// </summary>
        protected override DuplexClientBase<IClientService> Connection
        {
            get { return _v50Connection; }
        }

        void Connect()
        {
            try
            {
                Trace.WriteLine("Connecting to Streamics using interface v50...");

                // Wrapping the handler in an InstanceContext lets the duplex client route incoming
                // service callbacks to it.
                var context = new InstanceContext(_callbacksHandler);

                _v50Connection = new ClientServiceClient(context);
                _v50Connection.Open();

                // The Faulted handlers only write a trace line; they neither reconnect nor change
                // state.
                if(_v50Connection.InnerChannel != null)
                {
                    _v50Connection.InnerChannel.Faulted += OnInnerChannelFaulted;
                }

                if(_v50Connection.InnerDuplexChannel != null)
                {
                    _v50Connection.InnerDuplexChannel.Faulted += OnInnerDuplexChannelFaulted;
                }

                // Ping and GetLocalTempPath are real round trips. A service that accepts the
                // channel but cannot answer therefore fails here, inside the try, instead of on a
                // later call.
                _v50Connection.Ping();

                _v50Connection.GetLocalTempPath();
            }
            catch(Exception e)
            {
                Trace.WriteLine("\tCould not connect to Streamics using interface v50. Exception: " + e);

                // Only an Opened client is closed; one that never opened or has faulted is left as
                // it is. The exception is then rethrown with its stack intact.
                if (_v50Connection != null && _v50Connection.State == CommunicationState.Opened)
                {
                    _v50Connection.Close();
                }

                throw;
            }
        }

        void OnInnerChannelFaulted(object sender, EventArgs e)
        {
            Trace.WriteLine("V50ErpConnectionAdapter: InnerChannel faulted");
        }

        void OnInnerDuplexChannelFaulted(object sender, EventArgs e)
        {
            Trace.WriteLine("V50ErpConnectionAdapter: InnerDuplexChannel faulted");
        }
        
        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Abort tears the channel down at once without the close handshake, and the call is
        /// skipped when no client was assigned.
        /// </summary>
        public void Dispose()
        {
            if (_v50Connection != null)
            {
                _v50Connection.Abort();
            }
        }

        #endregion
    }
}
