using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Bootstrapper
{
	static class BuildProcessorSystem
	{
		/// <summary>
		/// Runs the probe once per process, so Running and NotRunningReason never change
		/// afterwards; a failed probe is kept instead of thrown.
		/// </summary>
		static BuildProcessorSystem()
		{
			try
			{
				CheckBuildProcessorSystem();
			}
			catch (Exception ex)
			{
				// Don't expose exception
				NotRunningReason = ex;
			}
		}

		private static void CheckBuildProcessorSystem()
		{
			// Throws exception if build processor system not running
			var serverManager = new Zendeno.Manager();
			serverManager.GetDrivers();
			serverManager.Disconnect();
		}

		public static bool Running => (NotRunningReason == null);
		public static Exception NotRunningReason { get; private set; }

		public struct QueueInformation
		{
			public Guid Id { get; set; }
			public string Name { get; set; }
			public bool HasRunningJobs { get; set; }
		}

		[Flags]
		public enum PauseDependentQueuesOptions
		{
			None = 0,
			AbortJobs = 1,
		}

		/// <summary>
		/// Pauses all queues that depend on the given drivers for job execution.
		/// </summary>
		/// <param name="driverIds">The drivers.</param>
		/// <returns>Queues that were paused.</returns>
		public static IEnumerable<QueueInformation> PauseDependentQueues(IEnumerable<Guid> driverIds, PauseDependentQueuesOptions options)
		{
			var serverManager = new Zendeno.Manager();
			var queues = new List<QueueInformation>();
			var serverQueues = serverManager.GetQueues();

			foreach (var queue in serverQueues)
			{
				queue.Refresh();
				var driver = queue.Driver;

				// Ignore queues without drivers
				if (driver == null)
					continue;

				// An empty driverIds matches every queue that has a driver.
				if (driverIds.Any() && !driverIds.Contains(driver.Id))
					continue;

				driver.Refresh();
				var device = queue.Device;
				device.Refresh();

				// Find out if the given driver supports this type of printer
				var printer = driver.GetSupportedPrinters().FirstOrDefault(p => p.ModelId == device.ModelId);
				// Queues whose device model the driver doesn't support are neither paused nor
				// returned.
				if (printer != null)
				{
					if (!queue.IsPaused)
						queue.Pause();

					bool hasRunningJobs = false;
					var jobs = queue.GetJobs();
					foreach (var job in jobs)
					{
						job.Refresh();

						bool isLocal = false;

						if (job.Status.HasFlag(Zendeno.JobStatus.Printing))
							isLocal = job.Tasks.First(t => t.Type == Zendeno.JobTaskType.Print).IsLocal;
						else if (job.Status.HasFlag(Zendeno.JobStatus.Scanning))
							isLocal = job.Tasks.First(t => t.Type == Zendeno.JobTaskType.Scan).IsLocal;
						else if (job.Status.HasFlag(Zendeno.JobStatus.Heating))
						{
							// Not all drivers fully support pause/resume, so test for this support
							var canControlProperty = printer.DriverCapabilities.GetType().GetProperty("CanControlPrint");
							// The capability is read by reflection because not every capabilities
							// type has CanControlPrint; without it, or when false, a heating job
							// never counts as running.
							if (canControlProperty != null && Convert.ToBoolean(canControlProperty.GetValue(printer.DriverCapabilities)))
								isLocal = job.Tasks.First(t => t.Type == Zendeno.JobTaskType.Heat).IsLocal;
							// else, cannot restart heat in destination queue, so ignore heat task included in job
						}

						if (isLocal)
						{
							hasRunningJobs = true;

							// Can't restart a running job from a different queue
							// (unlikely, since only local jobs in supported queues are candidates for restart)
							// Options give control over whether to abort the jobs or not.
							// Without aborting, only need to find one running job in queue
							if (!options.HasFlag(PauseDependentQueuesOptions.AbortJobs))
								break;

							job.Abort();
						}
					}

					var queueInfo = new QueueInformation
					{
						Id = queue.Id,
						Name = queue.Name,
						HasRunningJobs = hasRunningJobs
					};

					queues.Add(queueInfo);
				}
			}

			serverManager.Disconnect();
			return queues;
		}

		/// <summary>
		/// Resumes the given queues.
		/// </summary>
		/// <param name="queueIds">The queues to resume.</param>
		public static void ResumeDependentQueues(IEnumerable<Guid> queueIds)
		{
			// An empty list opens no connection.
			if (queueIds.Any())
			{
				var serverManager = new Zendeno.Manager();
				var queues = serverManager.GetQueues();

				foreach (var queueId in queueIds)
				{
					var queue = queues.FirstOrDefault(q => q.Id == queueId);
					// Ids with no matching queue are ignored.
					if (queue != null)
						queue.Resume();
				}

				serverManager.Disconnect();
			}
		}
	}
}
