/*
 * Wraps a device known only by its Id and reads its details from the service when Name or ModelId
 * is first read. The details are then cached until Refresh is called.
 */
using System;
using Print3dService;

namespace Zendeno
{
    /// <summary>
    /// A device (printer) registered with a service.
    /// </summary>
    public sealed class Device
    {
        readonly Manager _manager;
        DeviceDto _dto;

        internal Device(Manager manager, Guid id)
        {
            _manager = manager;
            Id = id;
        }

        public Guid Id { get; }

        DeviceDto Dto
        {
            get
            {
                if (_dto == null)
                    Refresh();
                return _dto;
            }
        }

        public string Name => Dto.Name;

        public Guid ModelId => Dto.ModelId;

        public void Refresh()
        {
            // Replaces the cached record with a fresh one from the service.
            _dto = _manager.Connection.Call(service => service.GetDevice(Id));
        }
    }
}
