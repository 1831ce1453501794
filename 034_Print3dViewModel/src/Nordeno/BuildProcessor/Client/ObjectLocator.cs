/*
 * Resolves devices, drivers, jobs and queues from names or GUID strings, and picks processors from
 * a queue. Each TryGet...ByName returns null when nothing matches, and throws when more than one
 * name matches. Each Get wrapper turns that null into an exception. Lookups try the input as a
 * GUID first, then as a case-insensitive name under the current culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Zendeno;

namespace Nordeno.BuildProcessor.Client
{
	public static class ObjectLocator
	{
		public static Device TryGetDeviceByName(Manager manager, string name)
		{
			if (name == null)
				throw new ArgumentNullException("name", "Unspecified device.");

			Guid id;
			// A parsable GUID is looked up by Id only. Unlike jobs and queues, finding no match
			// returns null without trying the name.
			if (Guid.TryParse(name, out id))
				return manager.GetDevices().FirstOrDefault(i => i.Id == id);

			var results = manager.GetDevices().Where(i =>
			{
				// Each device is refreshed before its name is read. The query is enumerated by
				// both Count and SingleOrDefault, so every device is refreshed twice.
				i.Refresh();
				return string.Compare(i.Name, name, StringComparison.CurrentCultureIgnoreCase) == 0;
			});
			// Counting first gives duplicates this specific message instead of SingleOrDefault's
			// generic one.
			if (results.Count() > 1)
				throw new InvalidOperationException("Multiple devices with the specified name found.");
			return results.SingleOrDefault();
		}

		public static Device GetDeviceByName(Manager manager, string name)
		{
			var device = TryGetDeviceByName(manager, name);
			if (device == null)
				throw new Exception(string.Format(CultureInfo.CurrentCulture, "Cannot find a device \"{0}\".", name));

			return device;
		}

		/// <summary>
		/// name may be a boxed Guid or a string; any other type throws ArgumentException.
		/// </summary>
		public static Driver TryGetDriverByName(Manager manager, object name)
		{
			if (name == null)
				throw new ArgumentNullException("name", "Unspecified driver name.");

			if (name is Guid)
				return manager.GetDrivers().FirstOrDefault(i => i.Id == (Guid)name);

			if (!(name is string))
				throw new ArgumentException("Invalid driver name.", "name");

			Guid id;
			if (Guid.TryParse(name as string, out id))
				return manager.GetDrivers().FirstOrDefault(i => i.Id == id);

			var results = manager.GetDrivers().Where(i =>
			{
				i.Refresh();
				return string.Compare(i.Name, name as string, StringComparison.CurrentCultureIgnoreCase) == 0;
			});
			if (results.Count() > 1)
				throw new InvalidOperationException("Multiple drivers with the specified name found.");
			return results.SingleOrDefault();
		}

		public static Driver GetDriverByName(Manager manager, object name)
		{
			var driver = TryGetDriverByName(manager, name);
			if (driver == null)
				throw new Exception(string.Format(CultureInfo.CurrentCulture, "Cannot find a driver \"{0}\".", name));

			return driver;
		}

		public static bool TryGetPreferredMonitorId(Driver driver, Guid modelId, out Guid monitorId)
		{
			// The property on the printer entry with the exact model overrides the driver-wide
			// one. First throws if the driver lacks that model, and the cast or Guid.Parse throws
			// if the value is not a GUID string.
			Property property = driver.GetSupportedPrinters().First(p => p.ModelId == modelId).Properties.FirstOrDefault(p => StringComparer.Ordinal.Equals(p.Name, "BP.Monitor.Preferred")) ?? driver.Properties.FirstOrDefault(p => StringComparer.Ordinal.Equals(p.Name, "BP.Monitor.Preferred"));
			monitorId = property != null ? Guid.Parse((string)property.Value) : Guid.Empty;
			return property != null;
		}

		public static Job TryGetJobByName(IEnumerable<Job> jobs, string name)
		{
			if (name == null)
				throw new ArgumentNullException("name", "Unspecified job.");

			// First try to find a job assuming the name is a GUID
			Guid id;
			// A GUID that matches no job falls through to the name search, so a job whose name
			// looks like a GUID is still found.
			if (Guid.TryParse(name, out id))
			{
				var job = jobs.FirstOrDefault(j => j.Id == id);
				if (job != null)
					return job;
			}

			// Next, try to find a job assuming the name is a job name
			var results = jobs.Where(j => StringComparer.CurrentCultureIgnoreCase.Equals(j.Name, name));
			if (results.Count() > 1)
				throw new InvalidOperationException("Multiple jobs with the specified name found.");
			return results.SingleOrDefault();
		}

		public static Job GetJobByName(IEnumerable<Job> jobs, string name)
		{
			var job = TryGetJobByName(jobs, name);
			if (job == null)
				throw new Exception(string.Format(CultureInfo.CurrentCulture, "Cannot find a job \"{0}\".", name));

			return job;
		}

		public static bool IsAnyPrinterModel(Guid id)
		{
			// Printer entries that carry this all-ones ID match any model.
			var anyPrinterId = new Guid("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF");
			return id == anyPrinterId;
		}

		public static Queue TryGetQueueByName(IEnumerable<Queue> queues, string name)
		{
			if (name == null)
				throw new ArgumentNullException("name", "Unspecified queue.");

			// First try to find a queue assuming the name is a GUID
			Guid id;
			// Same GUID-then-name fallback as for jobs.
			if (Guid.TryParse(name, out id))
			{
				var queue = queues.FirstOrDefault(i => i.Id == id);
				if (queue != null)
					return queue;
			}

			// Next, try to find a queue assuming the name is a queue name
			var results = queues.Where(q => StringComparer.CurrentCultureIgnoreCase.Equals(q.Name, name));
			if (results.Count() > 1)
				throw new InvalidOperationException("Multiple queues with the specified name found.");

			return results.SingleOrDefault();
		}

		public static Queue GetQueueByName(IEnumerable<Queue> queues, string name)
		{
			var queue = TryGetQueueByName(queues, name);
			if (queue == null)
				throw new Exception(string.Format(CultureInfo.CurrentCulture, "Cannot find a queue \"{0}\".", name));

			return queue;
		}

		public static Processor TryFindSuitablePreprocessor(Queue queue, IEnumerable<string> inputFiles)
		{
			// The extension check ignores case. A single AMX file makes the whole input set count
			// as AMX.
			bool foundAmx = inputFiles.Any(f => string.Compare(Path.GetExtension(f), ".MatAMX", StringComparison.OrdinalIgnoreCase) == 0);

			return queue.Processors.Where(p => p.CategoryId == ProcessorCategory.PrintPreprocessing).FirstOrDefault(p =>
			{
				// A candidate needs an output format. AMX-input processors qualify only when an
				// AMX file is present, and all others only when none is. For inputs {a.stl}, the
				// first non-AMX preprocessing processor in queue order wins.
				if (p.OutputFormatId == Guid.Empty)
					return false;

				if (p.InputFormatId == ProcessorInputFormat.Amx || p.InputFormatId == ProcessorInputFormat.AmxMetadataOnly || p.InputFormatId == ProcessorInputFormat.AmxParts ||
					p.InputFormatId == ProcessorInputFormat.AmxPartsMetadataOnly || p.InputFormatId == ProcessorInputFormat.AmxPlatform)
				{
					return foundAmx;
				}

				return !foundAmx;
			});
		}

		public static Processor FindSuitablePreprocessor(Queue queue, IEnumerable<string> inputFiles)
		{
			var processor = TryFindSuitablePreprocessor(queue, inputFiles);
			if (processor == null)
				throw new NotSupportedException("Cannot find a preprocessor for the specified input.");

			return processor;
		}

		public static IEnumerable<Processor> FindProcessorById(Queue queue, IEnumerable<Guid> ids)
		{
			foreach (var id in ids)
			{
				// An id matches a processor's own Id or its category, and exactly one match is
				// required. Results are yielded lazily, so an error surfaces during enumeration,
				// after the earlier ids have been yielded.
				var mp = queue.Processors.Where(p => p.Id == id || p.CategoryId == id).ToArray();
				switch (mp.Count())
				{
					case 0:
						throw new InvalidOperationException(string.Format("Cannot find a matching processor for {0}.", id));

					case 1:
						yield return mp.Single();
						break;

					default:
						throw new InvalidOperationException(string.Format("Found multiple processors matching {0}.", id));
				}
			}
		}
	}
}
