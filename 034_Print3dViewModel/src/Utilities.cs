using System;
using System.Diagnostics;
using System.Globalization;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Nordeno.CodeMaintenance;
using Zendeno;

namespace Print3dViewModel
{
	public static class Utilities
	{
		public static QueueStatus ToQueueStatus( this Zendeno.QueueStatus status )
		{
			// Error is checked before Disconnected, so a queue with both flags reports Error.
			if ( status.HasFlag( Zendeno.QueueStatus.ErrorFlag ) )
				return QueueStatus.Error;
			if ( status.HasFlag( Zendeno.QueueStatus.Disconnected ) )
				return QueueStatus.Offline;

			return QueueStatus.Normal;
		}

		public static string ToPrinterStatusString( this DeviceStatus status )
		{
			switch ( status )
			{
				case DeviceStatus.NotAvailable: return Resources.NotAvailable;
				case DeviceStatus.Offline: return Resources.Offline;
				case DeviceStatus.Connected:
				case DeviceStatus.Idle: return Resources.Idle;
				case DeviceStatus.JobLoaded: return Resources.JobLoaded;
				case DeviceStatus.Executing:
				case DeviceStatus.Building: return Resources.Building;
				case DeviceStatus.Paused: return Resources.Paused;
				case DeviceStatus.Stopped:
				case DeviceStatus.Error: return Resources.Error;
				case DeviceStatus.Finished: return Resources.Finished;
				case DeviceStatus.Aborting:
				case DeviceStatus.Canceled: return Resources.Canceled;
				case DeviceStatus.Starting:
				case DeviceStatus.Preparing:
				case DeviceStatus.Busy: return Resources.Busy;
				case DeviceStatus.UserInterventionRequired: return Resources.UserInterventionRequired;
                // Any status not listed throws instead of yielding an empty label.
                default:
                    throw new NotImplementedException(String.Format(CultureInfo.CurrentCulture, "Unexpected device status '{0}'.", status));
            }
		}

		/// <summary>
		/// Returns null for an empty path, a non-absolute URI or a missing file; other load
		/// exceptions propagate.
		/// </summary>
		public static System.Windows.Media.ImageSource TryLoadDriverImage( string path )
		{
			if ( string.IsNullOrEmpty( path ) )
				return null;

			Uri uri;
			try
			{
				uri = new Uri( path, UriKind.Absolute );
			}
			catch ( UriFormatException exception )
			{
                Trace.TraceWarning( exception.ToString() );
				return null;
			}

			try
			{
				return Images.LoadImage( uri );
			}
			catch ( System.IO.FileNotFoundException exception )
			{
                Trace.TraceWarning( exception.ToString() );
				return null;
			}
		}

		/// <summary>
		/// Belongs build task to building queue
		/// </summary>
		public static bool BelongsToBuildQueue(Job job)
		{
			// Tasks must not be empty; index -1 would throw. Walks back from the last task,
			// skipping a trailing Build and then an Upload. A job made only of these belongs to
			// the queue.
			var taskId = job.Tasks.Length - 1;

			if (job.Tasks[taskId].Type == Zendeno.JobTaskType.Build)
			{
				// looking for upload task
				if (--taskId < 0)
				{
					return true;
				}
			}

			if (job.Tasks[taskId].Type == Zendeno.JobTaskType.Upload)
			{
				// look for the task before the upload
				if (--taskId < 0)
				{
					return true;
				}
			}

			// taskId not changed
			if (taskId == job.Tasks.Length - 1)
			{
				return false;
			}

			// for Legacy builds 
			if (job.Tasks[taskId].Type == Zendeno.JobTaskType.Transfer && taskId == 0)
			{
				// File Transfer, and this is the first task
				return true;
			}

			// Device status only affects Running tasks, so this placeholder cannot change whether
			// the task is Finished.
			return DeterminateTaskStatus(job, job.Tasks[taskId], DeviceStatus.NotAvailable) == JobTaskStatus.Finished;
		}

		public static bool IsVisibleRemotely( Queue queue, Job job )
		{
			if ( !IsRemoteQueue( queue ) )
				return false;

			// RemotelyVisible wins over RemotelyNotVisible; with neither flag a remote queue shows
			// the job.
			if ( job.Flags.HasFlag( JobFlag.RemotelyVisible ) )
				return true;

			if ( job.Flags.HasFlag( JobFlag.RemotelyNotVisible ) )
				return false;

			return true;
		}

		/// <summary>
		/// Calculate the progress in percents of a two-stage process (e.g. transfer 0 / 3 build 2 / 3 etc. )
		/// </summary>
		/// <param name="numberOfStages">Number of stages in the process, in above example 2</param>
		/// <param name="currentStage">Index of the stage currently processed, in above example 1 (build)</param>
		/// <param name="numberOfSubstages">Number of substages in current stage, in above example 3 (0 min 3 max)</param>
		/// <param name="currentSubstage">Index of the current substate, in above example 2</param>
		/// <returns>Calculated progress in %, in above example 66</returns>
		public static int CalculateTwoStageProgress( int numberOfStages,
													int currentStage,
													int numberOfSubstages,
													int currentSubstage )
		{
			// Integer division; the last stage also gets the remainder of 100 / numberOfStages, so
			// it can end at 100. E.g. 3 stages, stage 2, 4 substages, substage 3: 2*33 + 4*34/4 =
			// 100. Zero stages or substages throws DivideByZeroException.
			var progress = currentStage * ( 100 / numberOfStages );

			if ( currentStage + 1 == numberOfStages )
				progress += ( currentSubstage + 1 ) * ( 100 / numberOfStages + 100 % numberOfStages ) / numberOfSubstages;
			else
				progress += ( currentSubstage + 1 ) * ( 100 / numberOfStages ) / numberOfSubstages;

			return progress;
		}

		public static double UnitDoubleToPercents( double value )
		{
			// Clamps to [0, 100]: 0.25 gives 25, 1.3 gives 100, -0.1 gives 0.
			return Math.Min( 100.0, Math.Max( 0, value * 100.0 ) );
		}

		public static JobTaskType ToTaskType( Zendeno.JobTaskType type )
		{
			switch ( type )
			{
				case Zendeno.JobTaskType.Transfer:
				case Zendeno.JobTaskType.MachineModelTransfer:
					return JobTaskType.Transfer;
				case Zendeno.JobTaskType.Preprocess:
					return JobTaskType.Preprocess;
				case Zendeno.JobTaskType.Upload:
					return JobTaskType.Upload;
				case Zendeno.JobTaskType.Build:
					return JobTaskType.Build;
				default:
					throw new NotImplementedException( "Invalid job task type." );
			}
		}

		public static JobTaskStatus DeterminateTaskStatus(Job job, JobTask task, DeviceStatus deviceStatus)
		{
			JobTaskStatus taskStatus;
			switch (task.Status)
			{
				case Zendeno.JobTaskStatus.Waiting:
					taskStatus = JobTaskStatus.Waiting;
					break;
				case Zendeno.JobTaskStatus.Running:
					taskStatus = JobTaskStatus.Running;
					break;
				case Zendeno.JobTaskStatus.Finished:
					taskStatus = JobTaskStatus.Finished;
					break;
				case Zendeno.JobTaskStatus.Error:
				// A Paused task from the library is shown as Error in this model.
				case Zendeno.JobTaskStatus.Paused:
					taskStatus = JobTaskStatus.Error;
					break;
				default:
					throw new InvalidOperationException("Unexpected job task status.");
			}

			var jobStatus = job.Status;

			// PausingRequested gives Paused, but ErrorFlag can still override it with Error below.
			if (taskStatus == JobTaskStatus.Waiting)
			{
				if (jobStatus.HasFlag(Zendeno.JobStatus.PausingRequested))
					taskStatus = JobTaskStatus.Paused;
				if (jobStatus.HasFlag(Zendeno.JobStatus.ErrorFlag))
				{
					// look for the first task of the same type
					for (int taskIndex = 0; taskIndex < job.Tasks.Length; taskIndex++)
						if (job.Tasks[taskIndex].Type == task.Type)
							if (taskIndex != 0 && job.Tasks[taskIndex - 1].Status != Zendeno.JobTaskStatus.Finished)
								break;
							else
							{
								// Only the first task of this type is checked. It marks Error when
								// it is the job's first task or the task before it finished.
								taskStatus = JobTaskStatus.Error;
								break;
							}
				}
			}
			else if (taskStatus == JobTaskStatus.Running)
			{
				// Cancelling takes precedence over pausing.
				if (jobStatus.HasFlag(Zendeno.JobStatus.CancellingRequested))
					taskStatus = JobTaskStatus.Cancelling;
				else if (jobStatus.HasFlag(Zendeno.JobStatus.PausingRequested))
					// if Build and it's requested to pause and the printer status is paused
					// then this task is paused,
					// else the job is still pausing
					//
					//Setting task status to "paused" instead of "pausing" when we don’t know how
					//long it will take to pause can be misinterpreted by the user.
					//So, we only show "paused" when we’re sure both the flag and the printer status is ready.
					if (task.Type == Zendeno.JobTaskType.Build &&
						deviceStatus == DeviceStatus.Paused)
					{
						taskStatus = JobTaskStatus.Paused;
					}
					else
						taskStatus = JobTaskStatus.Pausing;
			}

			return taskStatus;
		}

		public static bool IsRemoteQueue( this Queue queue )
		{
			// Any non-empty Host means remote; null or empty means local.
			return !string.IsNullOrEmpty( queue.Host );
		}

		public static string GetNetworkLocation( this Queue queue, bool fullPath = false )
		{
			if ( IsRemoteQueue( queue ) )
				return queue.Host;

			if ( fullPath )
				return string.Format( CultureInfo.CurrentCulture, Resources.LocalPrinterLocation,
									  Environment.MachineName );

			return Resources.LocalPrinter;
		}
	}
}
