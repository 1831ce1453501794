/*
 * Adapts the version-neutral ERP adapter calls onto the v40 duplex WCF client, which uses older
 * contract types and signatures. The constructor checks the callback handler and connects at once,
 * so an instance only exists once its channel has opened. Part-list operations convert each V90
 * PartInfo through Conversions.ToV40 and forward the result to the v40 proxy. Calls that v40 has
 * no operation for return null or false, or do nothing. Dispose aborts the shared proxy field.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using Nordeno.eRP.Magics.Communication.ServiceV40;
using Nordeno.eRP.Magics.Communication.ServiceV90;
using IClientService = Nordeno.eRP.Magics.Communication.ServiceV40.IClientService;
using PartInfo = Nordeno.eRP.Magics.Communication.ServiceV90.PartInfo;


namespace Nordeno.eRP.Magics.Communication.Compatibility
{
	internal class V40ErpConnectionAdapter : ErpConnection<IClientService>, IErpAdapter, IDisposable
	{
		public V40ErpConnectionAdapter(IClientServiceCallback callbacksHandler)
			: base()
		{
			if (callbacksHandler == null)
			{
				throw new ArgumentNullException("callbacksHandler");
			}

			_callbacksHandler = callbacksHandler;

			// Connect rethrows any failure, so a connection problem makes the constructor throw.
			Connect();
		}

		/// <summary>
		/// Commit parts to 3.0 platform table.
		/// </summary>
		/// <param name="commitPartList"></param>
		public void CommitParts(List<PartInfo> commitPartList)
		{
			_v40Connection.CommitPart(commitPartList.Select(Conversions.ToV40).ToList());
		}

		/// <summary>
		/// Commit parts to platform.
		/// </summary>
		/// <param name="platformInfo"></param>
		public void CommitPlatform(PlatformInfo platformInfo)
		{
			// Of the platform's extra data, only the build time estimate travels, as the one
			// extended property under this key.
			var dictionary = new Dictionary<string, object>();
			dictionary["Build Time Estimate"] = platformInfo.BuildTimeEstimation;

			// Only the first preview file is sent. When PreviewFiles is null or empty,
			// FirstOrDefault or the null check passes null.
			_v40Connection.CommitPlatform(
				platformInfo.ParentId,
				(platformInfo.PreviewFiles != null) ? platformInfo.PreviewFiles.FirstOrDefault() : null,
				platformInfo.PlatformFile,
				dictionary,
				platformInfo.Parts.Select(Conversions.ToV40).ToList(),
				platformInfo.SyncObject);
		}

		/// <summary>
		/// Commit parts to 3.0 order.
		/// </summary>
		/// <param name="partsToCommit"></param>
		public void CreateOrder(List<PartInfo> partsToCommit)
		{
			_v40Connection.CreateOrder(partsToCommit.Select(Conversions.ToV40).ToList());
		}

		/// <summary>
		/// Commit parts to 3.0 quote.
		/// </summary>
		/// <param name="partsToCommit"></param>
		public void CreateQuote(List<PartInfo> partsToCommit)
		{
			_v40Connection.CreateQuote(partsToCommit.Select(Conversions.ToV40).ToList());
		}

		/// <summary>
		/// Open 3.0 MainWindow.
		/// </summary>
		public void OpenMainWindow()
		{
			_v40Connection.OpenDialog("MainWindow", false);
		}

		/// <summary>
		/// Get 3.0 Server machine temp folder.
		/// </summary>
		/// <returns></returns>
		public string GetLocalTempPath()
		{
			return _v40Connection.GetLocalTempPath(1);
		}

		/// <summary>
		/// Verify 3.0 client connection.
		/// </summary>
		public void Ping()
		{
			_v40Connection.Ping();
		}

		public OrderedPartInfo GetOrderedPartInfo(int orderedPartId, int partId)
		{
			//Not supported in v40.
			return null;
		}

		public LabelTagSet GetLabelTags()
		{
			//Not supported in v40
			return null;
		}

		public void SelectPartsInStreamics(List<PartInfo> parts)
		{
			//not supported in V40
		}

		public void SelectVirtualPartsInStreamics(PlatformInfo platform, List<Guid> guids)
		{
			//not supported in V40
		}

		public bool BringWindowToFrontInStreamics()
		{
			return false;
		}

		/// <summary>
		/// Connect to 3.0 Server.
		/// </summary>
		private void Connect()
		{
			try
			{
				Trace.WriteLine("Connecting to Streamics using interface v40...");

				// Wrapping the handler in an InstanceContext routes the server's duplex callbacks
				// to it.
				var instanceContext = new InstanceContext(_callbacksHandler);
				_v40Connection = new ClientServiceClient(instanceContext);
				_v40Connection.Open();

				// The fault handlers only write a trace line. They do not reconnect or change the
				// adapter's state.
				if (_v40Connection.InnerChannel != null)
				{
					_v40Connection.InnerChannel.Faulted += OnInnerChannelFaulted;
				}

				if (_v40Connection.InnerDuplexChannel != null)
				{
					_v40Connection.InnerDuplexChannel.Faulted += OnInnerDuplexChannelFaulted;
				}

				// This ping runs right after Open, so any exception it throws goes through the
				// catch below.
				_v40Connection.Ping();
			}
			catch (Exception ex)
			{
				Trace.WriteLine("\tCould not connect to Streamics using interface v40. Exception: " + ex);

				// The proxy is closed only when it reached Opened. Then the original exception is
				// rethrown to the caller.
				if (_v40Connection != null && (_v40Connection.State == CommunicationState.Opened))
				{
					_v40Connection.Close();
				}

				throw;
			}
		}

		private void OnInnerChannelFaulted(object sender, EventArgs e)
		{
			Trace.WriteLine("V40ErpConnectionAdapter: InnerChannel faulted");
		}

		private void OnInnerDuplexChannelFaulted(object sender, EventArgs e)
		{
			Trace.WriteLine("V40ErpConnectionAdapter: InnerDuplexChannel faulted");
		}

		public void Dispose()
		{
			// Abort tears the channel down without a graceful close, and it also works on a
			// faulted channel.
			_v40Connection?.Abort();
		}

		/// <summary>
		/// Hands the v40 proxy to the base class as its duplex connection.
		/// </summary>
		protected override DuplexClientBase<IClientService> Connection => _v40Connection;
		private ClientServiceClient _v40Connection;
		private readonly IClientServiceCallback _callbacksHandler;
	}
}
