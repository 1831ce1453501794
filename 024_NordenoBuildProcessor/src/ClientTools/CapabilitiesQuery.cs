/*
 * Runs a single local "Get" action on the "Capabilities" resource of a queue through a
 * ResourceControl and exposes the returned output items as streams. Callers set the Enabled flags
 * first, then call Execute once; each enabled flag adds a file-name parameter to the request, and
 * the Read methods later look up the output item with that same name. Dispose releases the action
 * result before the control.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Nordeno.BuildProcessor.Resources;


namespace Nordeno.BuildProcessor.ClientTools
{
    sealed class CapabilitiesQuery : IDisposable
    {
        public CapabilitiesQuery(Zendeno.Queue queue)
        {
            _control = new ResourceControl(queue);
        }

        public void Dispose()
        {
            // Fields are nulled after disposal, so a second Dispose does nothing; afterwards
            // Execute throws ObjectDisposedException and reads throw because no result remains.
            if (_result != null)
            {
                _result.Dispose();
                _result = null;
            }
            if (_control != null)
            {
                _control.Dispose();
                _control = null;
            }
        }

        public void Execute(CancellationToken cancellationToken)
        {
            if (_control == null)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            // The result is kept for the query's lifetime, so a second Execute is refused rather
            // than replacing the first result.
            if (_result != null)
            {
                throw new InvalidOperationException("Query cannot be executed more than once.");
            }

            var inputParameters = new List<ResourceActionParameter>();
            // The flags are read only here, so changing them after Execute does not change what
            // was requested.
            if (CapabilitiesEnabled)
            {
                inputParameters.Add(new ResourceActionParameter { Name = "CapabilitiesFileName", Value = CapabilitiesFileName });
            }
            if (PrivateCapabilitiesEnabled)
            {
                inputParameters.Add(new ResourceActionParameter { Name = "PrivateCapabilitiesFileName", Value = PrivateCapabilitiesFileName });
            }
            if (MmcfEnabled)
            {
                inputParameters.Add(new ResourceActionParameter { Name = "MmcfFileName", Value = MmcfFileName });
            }

            var actionOptions = new ResourceActionOptions
            {
                Action = "Get",
                ResourceName = "Capabilities",
                InputParameters = inputParameters,
                LocalResource = true,
                CancellationToken = cancellationToken
            };
            // The result is stored only if ExecuteAction returns; when it throws, the query stays
            // unexecuted and Execute may be called again.
            _result = _control.ExecuteAction(actionOptions);
        }

        void EnsureExecuted()
        {
            if (_result == null)
            {
                throw new InvalidOperationException("Execute query first.");
            }
        }

        ResourceActionItem GetOutputItem(string itemName)
        {
            EnsureExecuted();
            // Names are matched ignoring case, so an output item named capabilities.xml still
            // satisfies Capabilities.xml; a missing item, for example one whose flag was off,
            // throws instead of returning null.
            var item = _result.OutputItems.FirstOrDefault(i => StringComparer.OrdinalIgnoreCase.Equals(i.Name, itemName));
            if (item == null)
            {
                throw new InvalidOperationException(String.Format("Cannot find '{0}' in the build processor capabilities.", itemName));
            }
            return item;
        }

        Stream ReadOutputItem(string itemName)
        {
            return GetOutputItem(itemName).Stream;
        }

        public bool CapabilitiesEnabled { get; set; }
        public Stream ReadCapabilities()
        {
            return ReadOutputItem(CapabilitiesFileName);
        }

        public bool PrivateCapabilitiesEnabled { get; set; }
        public Stream ReadPrivateCapabilities()
        {
            return ReadOutputItem(PrivateCapabilitiesFileName);
        }

        public bool MmcfEnabled { get; set; }
        public System.IO.Stream ReadMmcf()
        {
            return ReadOutputItem(MmcfFileName);
        }

        /// <summary>
        /// Needs MmcfEnabled set before Execute, like ReadMmcf, or the lookup throws.
        /// </summary>
        public DateTime MmcfTimeModified
        {
            get { return GetOutputItem(MmcfFileName).TimeModified; }
        }

        const string CapabilitiesFileName = "Capabilities.xml";
        const string PrivateCapabilitiesFileName = "PrivateCapabilities.xml";
        const string MmcfFileName = "Machine.mmcf";

        ResourceControl _control;
        ResourceActionResult _result;
    }
}
