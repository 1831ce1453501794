/*
 * Receives callbacks in the shape of the V50 contract and forwards each to a V90 callback handler,
 * so one V90 handler can serve a V50 connection. Commit notifications pass through unchanged;
 * download notifications first convert their part, platform and setting arguments to V90.
 */
namespace Nordeno.eRP.Magics.Communication.Compatibility
{
    using System.Collections.Generic;
    using System.Linq;

    using ServiceV50;

    class V50CallbackAdapter : IClientServiceCallback
    {
        private readonly ServiceV90.IServiceCallback _v90CallbacksHandler;

        /// <summary>
        /// The handler is stored without a null check, so a null handler only fails when the first
        /// callback arrives.
        /// </summary>
        public V50CallbackAdapter(ServiceV90.IServiceCallback v90CallbacksHandler)
        {
            _v90CallbacksHandler = v90CallbacksHandler;
        }

        #region Implementation of IClientServiceCallback

        public void OnPartCommited(int id, string guid, string destPath, long syncObject)
        {
            _v90CallbacksHandler.OnPartCommitted(id, guid, destPath, syncObject);
        }

        public void OnPlatformCommited(int id, long syncObject)
        {
            _v90CallbacksHandler.OnPlatformCommitted(id, syncObject);
        }

        public void OnPartDownloaded(List<ServiceV50.PartInfo> partList, PartLoadSetting loadSettings, PartMemorySetting memorySettings)
        {
            // Each V50 part is converted through Conversions.ToV90 into a new list in the same
            // order. A null partList throws in Select before the handler is reached.
            _v90CallbacksHandler.LoadParts(partList.Select(Conversions.ToV90).ToList(),
                                           loadSettings.ToV90(),
                                           memorySettings.ToV90());
        }

        public void OnPlatformDownloaded(ServiceV50.PlatformInfo info)
        {
            _v90CallbacksHandler.LoadPlatform(info.ToV90());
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
