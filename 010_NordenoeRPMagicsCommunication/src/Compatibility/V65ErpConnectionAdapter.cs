/*
 * Implements IErpAdapter over a V65 duplex client. Each outgoing call takes V90 data, converts it
 * with ToV65, calls the V65 client and converts any result back with ToV90. Unlike the V50
 * adapter, it forwards label tags, part and virtual-part selection, and bringing the window to
 * front. The constructor connects at once and returns only after the service has answered Ping and
 * GetLocalTempPath; Dispose aborts the client.
 */
namespace Nordeno.eRP.Magics.Communication.Compatibility
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.ServiceModel;
    using Communication.ServiceV65;

    using PartInfo = Communication.ServiceV65.PartInfo;

    using OrderedPartInfo = Communication.ServiceV90.OrderedPartInfo;
    using LabelTagSet = Communication.ServiceV90.LabelTagSet;

    class V65ErpConnectionAdapter : ErpConnection<IService>, IErpAdapter
    {
        ServiceClient _v65Connection;

        private readonly IServiceCallback _callbacksHandler;

        /// <summary>
        /// A null handler is rejected before connecting. Any exception from Connect leaves the
        /// constructor, so callers never get an unconnected adapter.
        /// </summary>
        public V65ErpConnectionAdapter(IServiceCallback callbacksHandler)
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
            // ConvertAll produces a new V65 list in the same order; a null list throws before the
            // call.
            _v65Connection.CommitParts(commitPartList.ConvertAll(x => x.ToV65()));
        }

        public void CommitPlatform(Communication.ServiceV90.PlatformInfo platformInfo)
        {
            _v65Connection.CommitPlatform(platformInfo.ToV65());
        }

        public void CreateOrder(List<Communication.ServiceV90.PartInfo> partsToCommit)
        {
            _v65Connection.CreateOrder(partsToCommit.ConvertAll(x => x.ToV65()));
        }

        public void CreateQuote(List<Communication.ServiceV90.PartInfo> partsToCommit)
        {
            _v65Connection.CreateQuote(partsToCommit.ConvertAll(x => x.ToV65()));
        }

        public void OpenMainWindow()
        {
            _v65Connection.OpenMainWindow();
        }

        public string GetLocalTempPath()
        {
            return _v65Connection.GetLocalTempPath();
        }

        public void Ping()
        {
            _v65Connection.Ping();
        }

        public OrderedPartInfo GetOrderedPartInfo(int orderedPartId, int partId)
        {
            return _v65Connection.GetOrderedPartInfo(orderedPartId, partId).ToV90();
        }

        public LabelTagSet GetLabelTags()
        {
            // The V65 tag set is converted to V90 on the way back.
            return _v65Connection.GetLabelTags().ToV90();
        }

        public void SelectPartsInStreamics(List<Communication.ServiceV90.PartInfo> parts)
        {
            _v65Connection.SelectPartsInStreamics(parts.ConvertAll(x => x.ToV65()));
        }

        public void SelectVirtualPartsInStreamics(Communication.ServiceV90.PlatformInfo platform, List<Guid> guids)
        {
            // The platform is converted to V65, while the Guid list is sent as given.
            _v65Connection.SelectVirtualPartsInStreamics(platform.ToV65(), guids);
        }

        public bool BringWindowToFrontInStreamics()
        {
            return _v65Connection.BringWindowToFrontInStreamics();
        }

        #endregion

        #region Overrides of ErpConnection

        /// <summary>
        /// Exposes the client opened in Connect to the base class.
        /// </summary>
        protected override DuplexClientBase<IService> Connection
        {
            get { return _v65Connection; }
        }

        void Connect()
        {
            try
            {
                Trace.WriteLine("Connecting to Streamics using interface v65...");

                // The InstanceContext makes the duplex client dispatch service callbacks to the
                // handler.
                var context = new InstanceContext(_callbacksHandler);

                _v65Connection = new ServiceClient(context);
                _v65Connection.Open();

                // The Faulted subscriptions only log; nothing reconnects or resets _v65Connection.
                if(_v65Connection.InnerChannel != null)
                {
                    _v65Connection.InnerChannel.Faulted += OnInnerChannelFaulted;
                }

                if(_v65Connection.InnerDuplexChannel != null)
                {
                    _v65Connection.InnerDuplexChannel.Faulted += OnInnerDuplexChannelFaulted;
                }

                // These two calls make sure the service actually answers before Connect returns. A
                // failure in either is handled by the catch below.
                _v65Connection.Ping();

                _v65Connection.GetLocalTempPath();
            }
            catch(Exception e)
            {
                Trace.WriteLine("\tCould not connect to Streamics using interface v65. Exception: " + e);

                // Close is attempted only in the Opened state, so a faulted or unopened client is
                // not closed. The throw then rethrows the original exception.
                if (_v65Connection != null && _v65Connection.State == CommunicationState.Opened)
                {
                    _v65Connection.Close();
                }

                throw;
            }
        }

        void OnInnerChannelFaulted(object sender, EventArgs e)
        {
            Trace.WriteLine("V65ErpConnectionAdapter: InnerChannel faulted");
        }

        void OnInnerDuplexChannelFaulted(object sender, EventArgs e)
        {
            Trace.WriteLine("V65ErpConnectionAdapter: InnerDuplexChannel faulted");
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Abort drops the channel immediately without a graceful close, and a null client is
        /// skipped.
        /// </summary>
        public void Dispose()
        {
            if(_v65Connection != null)
            {
                _v65Connection.Abort();
            }
        }

        #endregion
    }
}
