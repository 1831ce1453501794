/*
 * Exposes a ProcessRequest's directories and processor ids to the driver and lets it hand
 * processors back early through the wrapper context. The response starts as a new ProcessResponse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DriverWrapperContracts;
using Nordeno;
using Zendeno.Drivers;

namespace DriverClrWrapper
{
    internal sealed class ProcessContext : OperationContext, IProcessContext, IOperationContext
    {
        private readonly IDriverWrapperContext _driverWrapperContext;

        public ProcessContext(IDriverWrapperContext driverWrapperContext, ProcessRequest request)
            : base(request, new ProcessResponse())
        {
            _driverWrapperContext = driverWrapperContext;
        }

        /// <summary>
        /// Request is held as the base type, so each property casts back to ProcessRequest.
        /// </summary>
        string IProcessContext.InputDirectory => ((ProcessRequest) Request).InputDirectory;

        string IProcessContext.OutputDirectory => ((ProcessRequest) Request).OutputDirectory;

        IEnumerable<Guid> IProcessContext.ProcessorIds => ((ProcessRequest) Request).ProcessorIds;

        void IProcessContext.ReleaseProcessors(IEnumerable<Guid> processorIds)
        {
            if (processorIds == null)
                throw new ArgumentNullException(nameof(processorIds));

            // An empty set sends nothing; otherwise the ids are sent along with this operation's
            // id.
            if (processorIds.Any())
                _driverWrapperContext.NotifyProcessorsReleased(Request.OperationId, processorIds.ToArray());
        }
    }
}
