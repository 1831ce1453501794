/*
 * Holds a device's name and printer model ID as an immutable persistent object and converts
 * between its DTO and persisted PO forms.
 */
using System;
using System.Globalization;
using Zendeno;

namespace Print3dService
{
    internal sealed class Device : PersistentObjectBase<DevicePO>
    {
        private readonly string _name;
        private readonly Guid _modelId;

        /// <summary>
        /// Built from a client DTO, a device gets a new Guid; the PO constructor keeps the stored
        /// Id, so reloading preserves identity.
        /// </summary>
        public Device(IObjectContext ownerContext, DeviceDto dto)
            : base(ownerContext, Guid.NewGuid())
        {
            _name = dto.Name;
            _modelId = dto.ModelId;
        }

        public Device(IObjectContext ownerContext, DevicePO po)
            : base(ownerContext, po.Id)
        {
            _name = po.Name;
            _modelId = po.ModelId;
        }

        public DeviceDto ToDto() => new DeviceDto
        {
            Name = _name,
            ModelId = _modelId
        };

        public string Name => _name;

        public Guid ModelId => _modelId;

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "device \"{0}\"", Name);

        protected override DevicePO GetPersistentState() => new DevicePO
        {
            Id = Id,
            Name = _name,
            ModelId = _modelId,
        };
    }
}
