using System;
using System.Collections.Generic;
using System.Linq;
using Zendeno;
using Print3dService;

namespace Print3dManager
{
	/// <summary>
	/// Manages the driver and extension settings. It basically abstracts the hard to work with Print3d assemblies
	/// away from the UI, in other words, building this so it can be tested outside of the app domains with the real
	/// Print3d assemblies.
	/// </summary>
	public sealed class ExtensionManagerModel
	{
		#region Public Functions

		public bool AreExtensionsUsedCurrent { get; set; }

		public bool AreExtensionsUsedOriginal { get; set; }

		public List<DriverInformation> Drivers { get; set; }

		public List<ExtensionInformation> Extensions { get; set; }

		public List<QueueInformation> Queues { get; set; }

		/// <summary>
		/// Loads the extension, driver and queue settings from the server.
		/// </summary>
		/// <param name="serverHost">The host of the server.</param>
		/// <param name="serverPort">The port of the server.</param>
		public void Initialize(string serverHost, int serverPort)
		{
			// Extension filtering is on only when FilterDriverEnabled is true. It also gates
			// CanAssign, CanConfigure and InitializeCanConfigure.
			var driverSetup = new Print3dService.Configurator(serverHost, serverPort).GetDriverSetup();
			AreExtensionsUsedCurrent = driverSetup.FilterDriverEnabled.Value;
			// Original keeps the value read from the server. Current starts equal to it and is the
			// one GetConflictsOnExtensionLevel reads.
			AreExtensionsUsedOriginal = AreExtensionsUsedCurrent;

			var printManager = new Zendeno.Manager(serverHost, serverPort);
			try
			{
				// ToList fixes the driver objects, so the ones refreshed here are the ones
				// GetExtensions and GetDrivers later look up by Id.
				var drivers = printManager.GetDrivers().ToList();
				foreach (var driver in drivers)
				{
					driver.Refresh();
				}

				var queues = printManager.GetQueues().ToList();
				foreach (var queue in queues)
				{
					queue.Refresh();
				}

				// Populate Drivers

				Extensions = GetExtensions(driverSetup, drivers).ToList();
				// The order matters. Extensions are built first because drivers and queues size
				// their ExtensionAssignments to match extension positions. Each ToList runs the
				// lazy builders here, inside the try and before Disconnect.
				Drivers = GetDrivers(driverSetup, drivers, Extensions).ToList();
				Queues = GetQueues(queues, driverSetup, Extensions, Drivers).ToList();
			}
			finally
			{
				printManager.Disconnect();
			}

			// This runs after Disconnect and works only on the in-memory lists. If the try block
			// throws, it is never reached.
			InitializeCanConfigure(driverSetup, Extensions, Queues, Drivers);
		}
		#endregion

		#region Public Functions
		/// <summary>
		/// Returns the ids of enabled extensions that share an interface id with another enabled
		/// extension. If any enabled extension lists no interfaces, every enabled id is returned.
		/// With zero enabled extensions the result is empty. The Where is lazy and is re-evaluated
		/// at each Count, foreach and Select.
		/// </summary>
		public IEnumerable<Guid> GetConflictsOnExtensionLevel()
		{
			var enabledExtensions = Extensions.Where(e => e.IsEnabledCurrent);

			// We can only have conflicts if there's more than one extension
			//
			// If extensions are not used, then there cannot be conflicts since extensions are always
			// guaranteed to be available

			if (enabledExtensions.Count() == 1 || !AreExtensionsUsedCurrent)
			{
				return new HashSet<Guid>();
			}

			// Loop through all the extensions to find conflicts

			var interfaceIds = new HashSet<Guid>();
			var conflictingInterfaceIds = new HashSet<Guid>();

			foreach (var extension in enabledExtensions)
			{
				// If there's an extension that supports no interfaces conflicts always occur

				if (!extension.ClassInterfaceIds.Any())
				{
					return new HashSet<Guid>(enabledExtensions.Select(e => e.Id));
				}

				// This is a conflict - an extension wants to handle an interface that's already claimed

				HashSet<Guid> extensionInterfaceIds = new HashSet<Guid>(extension.ClassInterfaceIds);
				// Example: the first extension has {A,B} and claims them. The second has {B,C},
				// its overlap is {B}, so B conflicts and the claimed set grows to {A,B,C}.
				extensionInterfaceIds.IntersectWith(interfaceIds);  // Retain common IDs
				conflictingInterfaceIds.UnionWith(extensionInterfaceIds);

				// Save the new interfaces this extension claims
				interfaceIds.UnionWith(extension.ClassInterfaceIds);
			}

			// For each interface that's conflicting, find the extensions that implement it.
			// This tells us which specific extensions are claiming the same conflicting interfaces.
			// We have to track the actual extensions (i.e., not just the interface IDs), because
			// a function driver could accept one extension one way (i.e., as an input source) and
			// accept the other in a different capacity (i.e., output source). So, it isn't enough
			// to just know which conflicts there are at the interface level.

			var result = new HashSet<Guid>();

			foreach (var extension in enabledExtensions)
			{
				if (extension.ClassInterfaceIds.Intersect(conflictingInterfaceIds).Any())
				{
					result.Add(extension.Id);
				}
			}

			return result;
		}

		/// <summary>
		/// Indices are positions in ExtensionAssignments, which equal ExtensionInformation.Index. A
		/// pair conflicts only if some driver has both enabled and some queue of that same driver
		/// also has both enabled.
		/// </summary>
		bool AreConflicting(int extensionIndex1, int extensionIndex2)
		{
			foreach (var driver in Drivers)
			{
				if (driver.ExtensionAssignments[extensionIndex1].IsEnabledCurrent &&
					driver.ExtensionAssignments[extensionIndex2].IsEnabledCurrent)
				{
					foreach (var queue in Queues.Where(q => q.DriverIndex == driver.Index))
					{
						if (queue.ExtensionAssignments[extensionIndex1].IsEnabledCurrent &&
							queue.ExtensionAssignments[extensionIndex2].IsEnabledCurrent)
						{
							// This is the conflict

							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Query all conflicts.
		/// </summary>
		/// <returns>
		/// The extension IDs that are conflicting.
		/// </returns>
		public HashSet<Guid> GetConflictingIds()
		{
			// Get the guids that are conflicting into a list, then extensions that match those guids into a list

			var conflictingExtensionIds = GetConflictsOnExtensionLevel().ToList();
			var extensions = Extensions.Where(e => conflictingExtensionIds.Contains(e.Id)).ToList();

			// Brute force compare each extensions against every other extension. There should only pair(s) of
			// conflicting because we should only have a small number of extensions..

			var result = new HashSet<Guid>();

			// Checks every unordered pair once. Four candidates give six calls, and zero or one
			// candidate skips the loop.
			for (var index = 0; index < extensions.Count - 1; index++)
			{
				for (var compareIndex = index + 1; compareIndex < extensions.Count; compareIndex++)
				{
					if (AreConflicting(extensions[index].Index, extensions[compareIndex].Index))
					{
						result.Add(extensions[index].Id);
						result.Add(extensions[compareIndex].Id);
					}
				}
			}
			return result;
		}
		#endregion

		#region Private Functions

		/// <summary>
		/// Property names match case-insensitively. A missing or non-string property gives null
		/// through "as", and a missing description localizes an empty string.
		/// </summary>
		private static string GetDescription(Zendeno.Driver driver)
		{
			// Get the description.

			var description = driver.Properties.FirstOrDefault(p => StringComparer.OrdinalIgnoreCase.Equals(p.Name, "BP.Description"))?.Value as string;
			var assemblyPath = driver.Properties.FirstOrDefault(p => StringComparer.OrdinalIgnoreCase.Equals(p.Name, "BP.ResourceAssembly"))?.Value as string;
			var resourceFileName = driver.Properties.FirstOrDefault(p => StringComparer.OrdinalIgnoreCase.Equals(p.Name, "BP.ResourceFileName"))?.Value as string;

			var textLocalizer = new Print3dViewModel.TextLocalizationProvider()
			{
				ResourceAssembly = assemblyPath,
				ResourceFileName = resourceFileName,
				Culture = Zendeno.Manager.CurrentUICulture
			};

			var tokenizedText = description;
			return textLocalizer.Localize(tokenizedText ?? string.Empty);
		}

		private static IEnumerable<ExtensionInformation> GetExtensions(Print3dService.DriverSetup driverSetup, IEnumerable<Zendeno.Driver> drivers)
		{
			// The order of this filtered sequence defines Index. GetQueues walks the same filter,
			// so assignment positions line up with Index.
			var extensions = driverSetup.Drivers.Where(d => d.ClassId == KnownDriverClass.Extension);

			var index = 0;
			foreach (var extensionSetup in extensions)
			{
				// First throws if a configured extension has no matching driver from the manager.
				var driver = drivers.First(d => d.Id == extensionSetup.Id);
				var description = GetDescription(driver);
				// This runs while the sequence is enumerated, so the ToList in Initialize decides
				// that it happens before Disconnect.
				var hasConfigure = Zendeno.UserDriverWrapperClient.LoadInGlobalScope(driver).HasConfigureDriver;
				var extension = new ExtensionInformation()
				{
					ClassInterfaceIds = extensionSetup.ClassInterfaceIds,
					Description = description,
					Id = extensionSetup.Id,
					Index = index++,
					IsEnabledCurrent = extensionSetup.Enabled,
					IsEnabledOriginal = extensionSetup.Enabled,
					Name = driver.Name,
					Version = driver.Version,
					CanAssign = driverSetup.FilterDriverEnabled.Value && extensionSetup.Enabled,
					CanConfigure = driverSetup.FilterDriverEnabled.Value && extensionSetup.Enabled && hasConfigure
				};

				yield return extension;
			}
		}

		private static IEnumerable<DriverInformation> GetDrivers(Print3dService.DriverSetup driverSetup,
			IEnumerable<Zendeno.Driver> drivers, IEnumerable<ExtensionInformation> extensions)
		{
			// Get exluded driver IDs

			var excludedDriverIds = new List<IEnumerable<Guid>>();

			foreach (var extension in extensions)
			{
				var extensionSetup = driverSetup.Drivers.First(d => d.Id == extension.Id);
				excludedDriverIds.Add(extensionSetup.ExcludedDriverIds);
			}

			var functionDrivers = driverSetup.Drivers.Where(d => d.ClassId == KnownDriverClass.Function);
			var driverIndex = 0;
			foreach (var functionDriver in functionDrivers)
			{
				var driver = drivers.First(d => d.Id == functionDriver.Id);

				var extensionAssignments = new List<DriverExtensionAssignment>();
				foreach (var extension in extensions)
				{
					// An assignment is enabled unless the extension's excluded list names this
					// function driver.
					var isEnabled = !excludedDriverIds[extension.Index].Contains(functionDriver.Id);
					var extensionAssignment = new DriverExtensionAssignment()
					{
						IsEnabledCurrent = isEnabled,
						IsEnabledOriginal = isEnabled,
						Name = driver.Name,
						Version = driver.Version
					};
					extensionAssignments.Add(extensionAssignment);
				}

				var driverInformation = new DriverInformation()
				{
					Id = driver.Id,
					Index = driverIndex++,
					ExtensionAssignments = extensionAssignments
				};

				yield return driverInformation;
			}
		}

		private static IEnumerable<QueueInformation> GetQueues(IEnumerable<Zendeno.Queue> queues, Print3dService.DriverSetup driverSetup,
			IEnumerable<ExtensionInformation> extensions, IEnumerable<DriverInformation> drivers)
		{
			var extensionSetups = driverSetup.Drivers.Where(d => d.ClassId == KnownDriverClass.Extension);
			var queueIndex = 0;

			foreach (var queue in queues)
			{
				// Queues without a driver are skipped and take no Index, so Index counts only the
				// queues that are kept.
				var functionDriver = queue.Driver;

				if (functionDriver != null)
				{
					// extensionSetups is lazy and is enumerated again for each queue and for
					// Count(). Its order matches GetExtensions, so position equals extension
					// Index.
					var extensionAssignments = new List<QueueExtensionAssignment>(extensionSetups.Count());
					foreach (var extensionSetup in extensionSetups)
					{
						var isEnabled = !extensionSetup.ExcludedQueueIds.Contains(queue.Id);
						var extensionAssignment = new QueueExtensionAssignment()
						{
							IsEnabledCurrent = isEnabled,
							IsEnabledOriginal = isEnabled,
							Name = queue.Name,
						};

						extensionAssignments.Add(extensionAssignment);
					}

					// First throws if the queue's driver is not among the function drivers built
					// above.
					var driverIndex = drivers.First(d => d.Id == functionDriver.Id).Index;
					var queueInformation = new QueueInformation()
					{
						DriverIndex = driverIndex,
						ExtensionAssignments = extensionAssignments,
						Id = queue.Id,
						Index = queueIndex++,
						Name = queue.Name,
					};

					yield return queueInformation;
				}
			}
		}

		static void InitializeCanConfigure(Print3dService.DriverSetup driverSetup,
			IReadOnlyList<ExtensionInformation> extensions, IReadOnlyList<QueueInformation> queues,
			IReadOnlyList<DriverInformation> drivers)
		{
			if (!driverSetup.FilterDriverEnabled.Value)
			{
				// If extensions aren't being filtered, every queue and driver needs to be assigned an extension

				return;
			}

			// Now make sure we only allow configuration of extensions that are already assigned to a queue

			for (var extensionIndex = 0; extensionIndex < extensions.Count; ++extensionIndex)
			{
				if (extensions[extensionIndex].CanConfigure)
				{
					foreach (var queue in queues)
					{
						// Only the assignments stored on the server (Original) unlock
						// configuration. The current edits do not.
						if (queue.ExtensionAssignments[extensionIndex].IsEnabledOriginal)
						{
							queue.ExtensionAssignments[extensionIndex].CanConfigure = true;
							// DriverIndex is usable as a list position because GetDrivers assigns
							// Index sequentially in list order.
							drivers[queue.DriverIndex].ExtensionAssignments[extensionIndex].CanConfigure = true;
						}
					}
				}
			}
		}

		#endregion
	}
}
