/*
 * What wrapper contexts need from the host: its log and a way to call the service's callback
 * channel.
 */
using System;

namespace DriverHost
{
    internal interface IDriverHost
    {
        #region Properties

        Zendeno.LogBase Log { get; }

        #endregion

        #region Methods

        void PerformCallback(Action<IServiceCallbackContract> action);

        #endregion
    }
}
