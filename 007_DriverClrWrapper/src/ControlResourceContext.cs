/*
 * Presents a ControlResourceRequest to the driver through the driver API's ControlResourceContext
 * and returns the results as a ControlResourceResponse. The driver reads the action, resource
 * name, input items and parameters, adds properties to OutputProperties, and calls SetComplete.
 * The host then reads IOperation.Response, which converts the collected properties at that moment.
 * Cancellation flows one way, from IOperation.CancelAsync into the token the driver observes, and
 * pausing and resuming are refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DriverWrapperContracts;
using Nordeno;
using Zendeno.Drivers;
using ControlResourceContextBase = Zendeno.Drivers.ControlResourceContext;
using DriverControlResourceContext = Zendeno.Drivers.ControlResourceContext;
using OperationRequest = DriverWrapperContracts.OperationRequest;
using OperationResponse = DriverWrapperContracts.OperationResponse;

namespace DriverClrWrapper
{
    internal sealed class ControlResourceContext : ControlResourceContextBase, IOperation
    {
        private readonly ControlResourceRequest _request;
        private readonly ControlResourceResponse _response = new ControlResourceResponse();
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        public ControlResourceContext(ControlResourceRequest request)
        {
            _request = request;
            OutputProperties = new List<Zendeno.Drivers.Property>();
        }

        public override string Action => _request.Action;

        public override CancellationToken CancellationToken => _cts.Token;

        public override IEnumerable<Zendeno.Drivers.ControlResourceInputItem> InputItems
        {
            get
            {
                // Select is deferred, so every enumeration builds new wrappers. Each pair's Key is
                // passed as the file path and its Value as the item name. A null dictionary yields
                // an empty sequence instead of null.
                return _request.InputItems?.Select(i => new ControlResourceInputItem(i.Key, i.Value)) ??
                       Enumerable.Empty<ControlResourceInputItem>();
            }
        }

        public override IEnumerable<Zendeno.Drivers.ControlResourceInputParameter> InputParameters
        {
            get
            {
                // Null input parameters likewise become an empty sequence.
                return _request.InputParameters?.Select(p => new ControlResourceInputParameter(p.Key, p.Value)) ??
                       Enumerable.Empty<ControlResourceInputParameter>();
            }
        }

        private sealed class ControlResourceInputParameter : Zendeno.Drivers.ControlResourceInputParameter
        {
            public ControlResourceInputParameter(string name, string value)
            {
                Name = name;
                Value = value;
            }

            public override string Name { get; }

            public override string Value { get; }
        }

        private sealed class ControlResourceInputItem : Zendeno.Drivers.ControlResourceInputItem
        {
            private readonly string _filePath;
            private readonly string _name;

            public ControlResourceInputItem(string filePath, string name)
            {
                _filePath = filePath;
                _name = name;
            }

            public override string Name => _name;

            public override Stream GetStream()
            {
                // Each call opens a new read-only stream that the caller must dispose. Sharing
                // Read and Delete lets other readers, and deletion of the file, proceed while it
                // is open.
                return File.Open(_filePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);
            }
        }

        public override string OutputDirectory => _request.OutputDirectory;

        public override ICollection<Zendeno.Drivers.Property> OutputProperties { get; }

        public override string ResourceName => _request.ResourceName;

        public override bool WaitForCompletion => _request.WaitForCompletion;

        public override void ReportProgress(string xmlReport)
        {
            // Relies on an ambient DriverWrapperContracts.OperationContext.Current being set on
            // the calling thread, since it is dereferenced without a check.
            DriverWrapperContracts.OperationContext.Current.NotifyProgressChanged(xmlReport);
        }

        public override void SetComplete()
        {
            // Without this call the response keeps whatever Status a new ControlResourceResponse
            // starts with.
            _response.Status = OperationStatus.Completed;
        }

        OperationResponse IOperation.Response
        {
            get
            {
                // Empty output is sent as null rather than an empty array. For two driver
                // properties, the response gets a two-element Property array with the same names
                // and values.
                if (OutputProperties.Any())
                    _response.OutputProperties =
                        OutputProperties.Select(p => new DriverWrapperContracts.Property {Name = p.Name, Value = p.Value}).ToArray();
                else
                    _response.OutputProperties = null;
                return _response;
            }
        }

        void IOperation.CancelAsync()
        {
            _cts.Cancel();
        }

        void IOperation.PauseAsync()
        {
            throw new NotSupportedException("This operation doesn't support pausing.");
        }

        void IOperation.ResumeAsync()
        {
            throw new NotSupportedException("This operation doesn't support resuming.");
        }
    }
}
