/*
 * Forwards callbacks of the V63 service contract to a V90 callback handler. Besides the commit,
 * load, window and client-info callbacks, it forwards SelectParts and SelectVirtualParts, whose
 * Guid lists are passed on as they are. Only part, platform and setting arguments are converted to
 * V90.
 */
namespace Nordeno.eRP.Magics.Communication.Compatibility
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using ServiceV63;

    class V63CallbackAdapter : IServiceCallback
    {
        private readonly ServiceV90.IServiceCallback _v90CallbacksHandler;

        public V63CallbackAdapter(ServiceV90.IServiceCallback v90CallbacksHandler)
        {
            _v90CallbacksHandler = v90CallbacksHandler;
        }

        #region Implementation of IServiceCallback

        public void OnPartCommitted(int id, string guid, string destPath, long syncObject)
        {
            _v90CallbacksHandler.OnPartCommitted(id, guid, destPath, syncObject);
        }

        public void OnPlatformCommitted(int id, long syncObject)
        {
            _v90CallbacksHandler.OnPlatformCommitted(id, syncObject);
        }

        public void LoadParts(List<ServiceV63.PartInfo> partList, PartLoadSetting loadingScene, PartMemorySetting memorySetting)
        {
            // Conversions.ToV90 turns each V63 part into a V90 part, keeping list order. A null
            // partList throws in Select before the handler is called.
            _v90CallbacksHandler.LoadParts(partList.Select(Conversions.ToV90).ToList(),
                                           loadingScene.ToV90(),
                                           memorySetting.ToV90());
        }

        public void LoadPlatform(ServiceV63.PlatformInfo info)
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

        /// <summary>
        /// The same list instance is handed to the V90 handler, so the Guids are not copied here.
        /// </summary>
        public void SelectParts(List<Guid> revisionGuids)
        {
            _v90CallbacksHandler.SelectParts(revisionGuids);
        }

        public void SelectVirtualParts(List<Guid> guids)
        {
            _v90CallbacksHandler.SelectVirtualParts(guids);
        }

        #endregion
    }
}
