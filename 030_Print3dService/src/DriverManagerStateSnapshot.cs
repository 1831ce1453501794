/*
 * Holds point-in-time values for a driver manager: the snapshot of each driver, the monitor
 * driver, and optional device state, capabilities and an error message.
 */
using System;
using System.Collections.Generic;
using Zendeno;

namespace Print3dService
{
    #region State types

    internal struct DriverManagerStateSnapshot
    {
        public IEnumerable<DriverStateSnapshot> DriverStates { set; get; }
        public Driver                           Monitor      { set; get; }
        /// <summary>
        /// Both are nullable, so a manager snapshot may carry no device state or capabilities,
        /// while each per-driver snapshot always holds a capabilities value.
        /// </summary>
        public DeviceState?                     DeviceState  { set; get; }
        public DriverCapabilities?              Capabilities { set; get; }
        public string                           ErrorMessage { set; get; }
    }

    internal struct DriverStateSnapshot
    {
        public Driver                   Driver        { set; get; }
        public bool                     IsBusy        { set; get; }
        public IEnumerable<PropertyPO>  Properties    { set; get; }
        /// <summary>
        /// Driver and monitor failures are kept as separate exceptions.
        /// </summary>
        public Exception                DriverError   { set; get; }
        public Exception                MonitorError  { set; get; }
        public DriverCapabilities       Capabilities  { set; get; }
    }
    #endregion
}
