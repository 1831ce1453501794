/*
 * Builds the Schemas2016 capability documents for older build processor drivers from an
 * OldBPDriverData record. Each public TryGenerateCapabilities overload first checks that the
 * caller accepts BPConstants.BP_SchemaVersion, then fills a fresh public or private capabilities
 * object. The private fill runs the public fill first and then adds processing flags, so both
 * documents share custom capabilities, driver issues, 3MF file IO and profile flags. Only
 * processing flags that differ from a default-constructed ProcessingData become custom capability
 * items, and GetBooleanCapability falls back to those same defaults when reading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Nordeno.BuildProcessor.ClientTools.Core;
using Nordeno.BuildProcessor.Schemas2016;

namespace Nordeno.BuildProcessor.ClientTools
{
    static class CapabilitiesFactory
    {
        /// <summary>
        /// The one schema version this factory can produce; the version out parameter is set to it
        /// on success.
        /// </summary>
        private const string _supportedVersion = BPConstants.BP_SchemaVersion;

        public static bool TryGenerateCapabilities(IEnumerable<string> requestedVersions, OldBPDriverData data, List<DriverIssue> driverIssues, out DriverCapabilities capabilities, out string version)
        {
            // Contains uses default string equality, so the requested list must hold the exact,
            // case-sensitive version text; a null list, or one without it, yields false with both
            // outputs null and nothing built.
            if (requestedVersions == null || !requestedVersions.Contains(_supportedVersion))
            { 
                capabilities = null;
                version = null;
                return false;
            }

            capabilities = new DriverCapabilities();
            GenerateCapabilitiesForSchema2016(capabilities, data, driverIssues);
            version = _supportedVersion;
            return true;
        }

        /// <summary>
        /// Same contract as the overload above, differing only in the out type, which selects the
        /// private-capabilities fill below.
        /// </summary>
        public static bool TryGenerateCapabilities(IEnumerable<string> requestedVersions, OldBPDriverData data, List<DriverIssue> driverIssues, out DriverPrivateCapabilities capabilities, out string version)
        {
            if (requestedVersions == null || !requestedVersions.Contains(_supportedVersion))
            {
                capabilities = null;
                version = null;
                return false;
            }

            capabilities = new DriverPrivateCapabilities();
            GenerateCapabilitiesForSchema2016(capabilities, data, driverIssues);
            version = _supportedVersion;
            return true;
        }

        private static void GenerateCapabilitiesForSchema2016(DriverCapabilities formatData, OldBPDriverData data, List<DriverIssue> driverIssues)
        {
            var customCapabilities = GetCustomCapabilities(data);
            if (customCapabilities.Any())
            {
                // The Capabilities element is set only when at least one flag differs from its
                // default, so a driver with all flags at their defaults gets no Capabilities
                // element at all.
                formatData.Capabilities = new Capabilities { Id = "Custom capabilities", Items = customCapabilities.ToArray() };
            }
            // A null or empty issue list leaves DriverIssues unset rather than writing an empty
            // element.
            if (driverIssues != null && driverIssues.Count > 0)
            {
                formatData.DriverIssues = new DriverIssues();
                formatData.DriverIssues.DriverIssue = driverIssues.ToArray();
            }

            if (data.Format3mfData != null)
            {
                formatData.FileIO = new DriverCapabilitiesFileIO();
                formatData.FileIO.Format3mf = new Format3mf();
                formatData.FileIO.Format3mf.Supported = data.Format3mfData.Supported;
                // Each non-null list of identifiers is wrapped one element per string, so two
                // content type strings give a two-element ContentTypes array; a null list leaves
                // that array unset.
                if (data.Format3mfData.ContentTypes != null)
                {
                    formatData.FileIO.Format3mf.ContentTypes =
                        data.Format3mfData.ContentTypes.Select(s => new Format3mfContentType {Id = s}).ToArray();
                }
                if (data.Format3mfData.Namespaces != null)
                {
                    formatData.FileIO.Format3mf.Namespaces =
                        data.Format3mfData.Namespaces.Select(s => new Format3mfNamespace { Id = s }).ToArray();
                }
                if (data.Format3mfData.RelationTypes != null)
                {
                    formatData.FileIO.Format3mf.RelationTypes =
                        data.Format3mfData.RelationTypes.Select(s => new Format3mfRelationType {Id = s}).ToArray();
                }
            }

            if (data.GuiData != null)
            {
                // Profile flags are copied only when GUI data exists; otherwise they keep the
                // values of a new DriverCapabilities.
                formatData.NonGenericProfiles = data.GuiData.NonGenericProfiles;
                formatData.NoDefaultProfiles = data.GuiData.NoDefaultProfiles;
            }
        }

        private static void GenerateCapabilitiesForSchema2016(DriverPrivateCapabilities formatData, OldBPDriverData data, List<DriverIssue> driverIssues)
        {
            // The cast is needed so overload resolution picks the public-capabilities method;
            // without it this call would resolve to itself and recurse.
            GenerateCapabilitiesForSchema2016((DriverCapabilities)formatData, data, driverIssues);

            if (data.ProcessingData != null)
            {
                formatData.NoSupportsAsSubcomponents = data.ProcessingData.NoSupportsAsSubcomponents;
                formatData.SupportsToolpathGeneration = data.ProcessingData.SupportsToolpathGeneration;
                // FileIO is non-null here because the base call created it whenever Format3mfData
                // is set; Format3mf is then rebuilt with null-conditional conversions, so null
                // lists stay null as in the base fill.
                if (data.Format3mfData != null)
                {
                    formatData.FileIO.Format3mf = new Format3mf();
                    formatData.FileIO.Format3mf.Supported = data.Format3mfData.Supported;
                    formatData.FileIO.Format3mf.Namespaces = data.Format3mfData.Namespaces?.Select(s => new Format3mfNamespace {Id = s}).ToArray();
                    formatData.FileIO.Format3mf.ContentTypes = data.Format3mfData.ContentTypes?.Select(s => new Format3mfContentType {Id = s}).ToArray();
                    formatData.FileIO.Format3mf.RelationTypes = data.Format3mfData.RelationTypes?.Select(s => new Format3mfRelationType {Id = s}).ToArray();
                }
            }
        }

        public static IEnumerable<Capability> GetCustomCapabilities(OldBPDriverData data)
        {
            var customCapabilities = new List<Capability>();
            if (data.ProcessingData != null)
            {
                // Each flag is compared with a default ProcessingData and written only when it
                // differs; for example, if NoMeshSupport is true while the default is false, one
                // item with Id NoMeshSupport and Value "true" is added, since XmlConvert writes
                // lowercase true or false.
                if (data.ProcessingData.NoMeshSupport != _defaultCapabilityValues.NoMeshSupport)
                {
                    customCapabilities.Add(new Capability { Id = "NoMeshSupport", Value = XmlConvert.ToString(data.ProcessingData.NoMeshSupport) });
                }

                if (data.ProcessingData.NoStandaloneSupport != _defaultCapabilityValues.NoStandaloneSupport)
                {
                    customCapabilities.Add(new Capability { Id = "NoStandaloneSupport", Value = XmlConvert.ToString(data.ProcessingData.NoStandaloneSupport) });
                }

                if (data.ProcessingData.SubcomponentProfileAssignment != _defaultCapabilityValues.SubcomponentProfileAssignment)
                {
                    customCapabilities.Add(new Capability { Id = "SubcomponentProfileAssignment", Value = XmlConvert.ToString(data.ProcessingData.SubcomponentProfileAssignment) });
                }

                if (data.ProcessingData.SupportsBeamLatticeCapModesButtAndSphere != _defaultCapabilityValues.SupportsBeamLatticeCapModesButtAndSphere)
                {
                    customCapabilities.Add(new Capability { Id = "SupportsBeamLatticeCapModesButtAndSphere", Value = XmlConvert.ToString(data.ProcessingData.SupportsBeamLatticeCapModesButtAndSphere) });
                }
            }
            return customCapabilities;
        }
        /// <summary>
        /// Default-constructed reference whose flag values decide which capabilities count as
        /// custom.
        /// </summary>
        static readonly ProcessingData _defaultCapabilityValues = new ProcessingData();
    }
}
