/*
 * Resolves one driver record from the OldBPDriversKeeper singleton, then turns each request item
 * into a capabilities document written as XML to the item's output path, returning one result item
 * per generated document. The driver record and a lazily built list of licensing issues are
 * computed once per Query call and shared by every request item. RequestItems must be set before
 * Query is called, while LicenseManager may stay null, in which case no license check is made.
 * CancellationToken is checked between items, not within one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Nordeno.BuildProcessor.ClientTools.Core {
    internal sealed class DatabaseQuery {
        public ILicenseManager LicenseManager { get; set; }
        public CancellationToken CancellationToken { get; set; }
        public IEnumerable<DriverCapabilitiesRequestItem> RequestItems { get; set; }

        public IEnumerable<DriverCapabilitiesResultItem> Query(Guid driverId, Version driverVersion, Guid modelID) {

            OldBPDriverData driverData = null;
            // Every entry's DriverId is parsed with Guid.Parse, so one malformed id in the array
            // throws for any query.
            var bpCount = OldBPDriversKeeper.Instance.OldBPDriversDataContainer.OldBPDriverDataArray.Count(d => Guid.Parse(d.DriverId) == driverId);
            // Major and Minor are compared only when several entries share the id. For example,
            // entries at 1.2 and 2.0 with driverVersion 2.0.5 select the 2.0 entry, and Build and
            // Revision are ignored. With one matching entry its version is not checked at all.
            if (bpCount > 1) {
                driverData = OldBPDriversKeeper.Instance.OldBPDriversDataContainer.OldBPDriverDataArray.
                                FirstOrDefault(d => Guid.Parse(d.DriverId) == driverId 
                                    && driverVersion.Major == Version.Parse(d.DriverVersion).Major 
                                    && driverVersion.Minor == Version.Parse(d.DriverVersion).Minor);
            }
            else {
                driverData = OldBPDriversKeeper.Instance.OldBPDriversDataContainer.OldBPDriverDataArray.
                                FirstOrDefault(d => Guid.Parse(d.DriverId) == driverId);
            }
            // This is reached when no entry matches the id, or none matches the version among
            // duplicates.
            if(driverData == null)
                throw new UnsupportedDriverException("No capabilities available for this build processor");

            // Being lazy, the license check runs only when a request item first reaches the
            // factory, so an empty RequestItems never triggers it.
            var driverIssues = InitializeDriverIssues(driverVersion, driverData, modelID);
            var resultItems = new List<DriverCapabilitiesResultItem>();
            
            foreach (var requestItem in RequestItems) {
                // On cancellation, files already written for earlier items stay on disk, but the
                // result list is not returned.
                CancellationToken.ThrowIfCancellationRequested();
                RetrieveCapability(requestItem, driverData, driverIssues, resultItems);
            }

            return resultItems;
        }

        /// <summary>
        /// A result is added only when generation succeeds; a failed TryGenerateCapabilities leaves
        /// no file and no result, with no error. Unknown item types throw.
        /// </summary>
        private static void RetrieveCapability(DriverCapabilitiesRequestItem requestItem, OldBPDriverData driverData, Lazy<List<Schemas2016.DriverIssue>> driverIssues, List<DriverCapabilitiesResultItem> resultItems) {
            switch (requestItem.ItemType) {
                case DriverCapabilitiesItemType.Capabilities:
                    Schemas2016.DriverCapabilities caps;
                    string computedVersion;
                    if (CapabilitiesFactory.TryGenerateCapabilities(requestItem.SupportedVersions, driverData, driverIssues.Value, out caps, out computedVersion)) {
                        SaveToFile(requestItem.OutputPath, caps);
                        PopulateResult(requestItem, computedVersion, resultItems);
                    }
                    break;
                case DriverCapabilitiesItemType.PrivateCapabilities:
                    Schemas2016.DriverPrivateCapabilities privateCaps;
                    string computedPrivateCapsVersion;
                    if (CapabilitiesFactory.TryGenerateCapabilities(requestItem.SupportedVersions, driverData, driverIssues.Value, out privateCaps, out computedPrivateCapsVersion)) {
                        SaveToFile(requestItem.OutputPath, privateCaps);
                        PopulateResult(requestItem, computedPrivateCapsVersion, resultItems);
                    }
                    break;
                default:
                    throw new InvalidOperationException();
            }
        }

        private static void PopulateResult(DriverCapabilitiesRequestItem requestItem, string version, List<DriverCapabilitiesResultItem> resultItems) {

            var resultItem = new DriverCapabilitiesResultItem {
                ItemType = requestItem.ItemType,
                Version = version,
                OutputPath = requestItem.OutputPath
            };
            resultItems.Add(resultItem);
        }

        /// <summary>
        /// GetDirectoryName returns null for a null or root path. Nothing is then written, yet the
        /// caller still records a result item for that path.
        /// </summary>
        private static void SaveToFile<T>(string outputPath, T capabilities) {
            var outputDirectory = System.IO.Path.GetDirectoryName(outputPath);
            if(outputDirectory == null)
                return;

            // CreateDirectory does nothing if the directory already exists.
            System.IO.Directory.CreateDirectory(outputDirectory);
            XmlIO.SaveObjectToFile(outputPath, capabilities);
        }

        /// <summary>
        /// The main license id applies if specified, but a machine license whose MachineId equals
        /// modelID overrides it. An id the manager does not report as available yields one Critical
        /// Licensing issue. With no id at all, ApplicationException is thrown on Value access, and
        /// mode None caches it for later accesses too.
        /// </summary>
        private Lazy<List<Schemas2016.DriverIssue>> InitializeDriverIssues(Version driverVersion, OldBPDriverData driverData, Guid modelID) {
            return new Lazy<List<Schemas2016.DriverIssue>>(() => {
                var driverIssues = new List<Schemas2016.DriverIssue>();
                if (LicenseManager != null) {
                    int? licenseID = null;
                    if (driverData.Licenses != null) {
                        if (driverData.Licenses.MainLicenseIdSpecified)
                            licenseID = driverData.Licenses.MainLicenseId;

                        if (driverData.Licenses.MachineLicense != null) {
                            // new Guid throws on a malformed MachineId.
                            var machine = driverData.Licenses.MachineLicense.FirstOrDefault(l => Equals(modelID, new Guid(l.MachineId)));
                            if (machine != null) {
                                licenseID = machine.LicenseId;
                            }
                        }
                    }
                    if (licenseID.HasValue) {
                        if (!LicenseManager.GetAvailableLicenses(new [] { licenseID.Value }, driverVersion).Contains(licenseID.Value)) {
                            var driverIssue = new Schemas2016.DriverIssue {
                                Id = Schemas2016.DriverIssueId.Licensing,
                                Title = "Not available license for this build processors",
                                Description = "Build processor requires license for a proper functioning",
                                Severity = Schemas2016.DriverIssueSeverity.Critical
                            };
                            driverIssues.Add(driverIssue);
                        }
                    }
                    else {
                        throw new ApplicationException("No license ID to check, can't initialize driver issues");
                    }
                }
                return driverIssues;
            }, LazyThreadSafetyMode.None);
        }
    }
}
