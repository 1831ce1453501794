/*
 * Reports which of the given license ids are available for a product version.
 */
using System.Collections.Generic;

namespace Nordeno.BuildProcessor.ClientTools {
    public interface ILicenseManager {
        IEnumerable<int> GetAvailableLicenses(IEnumerable<int> moduleIds, System.Version productVersion);
    }
}
