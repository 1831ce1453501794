/*
 * Fetches one capabilities document for a queue by running a DriverCapabilitiesQuery with a single
 * Schema2016 request item of the wanted type, whose output goes to a temporary file. The file is
 * read back and deserialized into T, and afterwards every result item's output file is deleted.
 * When the query returns no item of the wanted type, the result is null.
 */
using System;
using System.Linq;
using Nordeno.BuildProcessor.Schemas2016;
using System.IO;

namespace Nordeno.BuildProcessor.ClientTools.Core {
    internal static class QueryExecutor {

        public static DriverPrivateCapabilities QueryPrivateCapabilities(Guid queueId) {
            return QueryCapabilities<DriverPrivateCapabilities>(queueId, DriverCapabilitiesItemType.PrivateCapabilities);
        }

        public static DriverCapabilities QueryPublicCapabilities(Guid queueId) {
            return QueryCapabilities<DriverCapabilities>(queueId, DriverCapabilitiesItemType.Capabilities);
        }

        private static T QueryCapabilities<T>(Guid queueId, DriverCapabilitiesItemType capsType) where T : class  {
            var capabilities = new DriverCapabilitiesQuery {
                QueueId = queueId,
                RequestItems = new[] {
                    new DriverCapabilitiesRequestItem {
                            ItemType = capsType,
                            SupportedVersions = new[] { KnownDriverCapabilitiesVersion.Schema2016 },
                            OutputPath = Path.GetTempFileName()
                        }
                    }
            };

            capabilities.Execute();
            var resultItems = capabilities.ResultItems.ToList();

            if (!resultItems.Any(i => i.ItemType == capsType))
                return default(T);

            // If several results share the type, only the first is read.
            var item = resultItems.First(i => i.ItemType == capsType);
            
            try {
                using(var input = File.Open(item.OutputPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                    return XmlIO.LoadObjectFromStream<T>(input);
            } finally {
                // Runs even when deserialization throws, so output files are removed on both
                // success and failure.
                foreach (var file in resultItems)
                    if (File.Exists(file.OutputPath))
                        File.Delete(file.OutputPath);
            }
            
        }
    }
}
