/*
 * Tracks which configuration dialogs are open: the driver dialog, the device dialog and one per
 * job, so the UI can enable or disable the commands that open them. Each Activate method runs the
 * dialog call on a thread-pool task and posts the before and after state changes back to the UI
 * dispatcher, where the matching event is raised. Because every flag change happens inside those
 * dispatcher callbacks, the Can* and Any* properties read state that only the UI thread writes.
 * Availability of the driver and device dialogs is read once from the queue at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using GalaSoft.MvvmLight.Threading;

using Zendeno;

namespace Print3dViewModel
{
  public class ConfigureUIManager
  {
    private readonly Queue _queue;
    private bool _driverUIActive;
    private bool _deviceUIActive;
    /// <summary>
    /// Copied from the queue in the constructor and never refreshed, so DriverUIAvailable and
    /// DeviceUIAvailable report the same value for the life of this manager.
    /// </summary>
    private readonly bool _cachedCanInvokeConfigureDriverUI;
    private readonly bool _cachedCanInvokeConfigureDeviceUI;
    /// <summary>
    /// Holds each job whose dialog is open; being a set, opening the same job twice still leaves
    /// one entry, and CanActivateJobUI blocks that case anyway.
    /// </summary>
    private HashSet<Job> _jobUIActive = new HashSet<Job>();

    /// <summary>
    /// Each event starts with a no-op handler, so it can be raised without a null check even when
    /// no one has subscribed.
    /// </summary>
    public event Action<ActivationMode> DeviceUIActivation = _ => { };

    public event Action<ActivationMode> DriverUIActivation = _ => { };

    public event Action<ActivationMode, Job> JobUIActivation = (_, __) => { };
    
    public ConfigureUIManager(Queue queue)
    {
      _queue = queue;
      _cachedCanInvokeConfigureDriverUI = queue.CanInvokeConfigureDriverUI;
      _cachedCanInvokeConfigureDeviceUI = queue.CanInvokeConfigureDeviceUI;
    }

    /// <summary>
    /// Returns at once. Activated is queued before the queue call and Deactivated after it returns,
    /// and the UI dispatcher runs these posts in order. The flag stays set until then, which keeps
    /// CanActivateDriverUI false while the dialog runs.
    /// </summary>
    public void ActivateDriverUIAsync()
    {
      Task.Run(() =>
        {
          try
          {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
              {
                _driverUIActive = true;
                DriverUIActivation(ActivationMode.Activated);
              });
            _queue.InvokeConfigureDriverUI();
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
              {
                _driverUIActive = false;
                DriverUIActivation(ActivationMode.Deactivated);
              });
          }
          catch (OperationCanceledException)
          {
            // A cancelled dialog clears the flag and reports Canceled instead of Deactivated; the
            // exception is swallowed here.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
              {
                _driverUIActive = false;
                DriverUIActivation(ActivationMode.Canceled);
              });
          }
          catch
          {
            // Any other error also clears the flag and reports Canceled, then is rethrown, so it
            // faults the background task rather than reaching the caller.
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
              {
                _driverUIActive = false;
                DriverUIActivation(ActivationMode.Canceled);
              });
            throw;
          }
        });
    }

    public void ActivateDeviceUIAsync()
    {
      Task.Run(() =>
        {
          try
          {
            DispatcherHelper.CheckBeginInvokeOnUI(
            () =>
              {
                _deviceUIActive = true;
                DeviceUIActivation(ActivationMode.Activated);
              });
            _queue.InvokeConfigureDeviceUI();
            DispatcherHelper.CheckBeginInvokeOnUI(
            () =>
              {
                _deviceUIActive = false;
                DeviceUIActivation(ActivationMode.Deactivated);
              });
          }
          catch (OperationCanceledException)
          {
            DispatcherHelper.CheckBeginInvokeOnUI(
            () =>
              {
                _deviceUIActive = false;
                DeviceUIActivation(ActivationMode.Canceled);
              });
          }
          catch
          {
            DispatcherHelper.CheckBeginInvokeOnUI(
            () =>
              {
                _deviceUIActive = false;
                DeviceUIActivation(ActivationMode.Canceled);
              });
            throw;
          }
        });
    }

    /// <summary>
    /// Follows the driver and device pattern, but keyed by job. Here a finally block, not a
    /// rethrowing catch, handles other errors, and the exception then faults the background task.
    /// </summary>
    public void ActivateJobUIAsync(Job job)
    {
      Task.Run(() =>
        {
          try
          {
            DispatcherHelper.CheckBeginInvokeOnUI(
            () =>
              {
                _jobUIActive.Add(job);
                JobUIActivation(ActivationMode.Activated, job);
              });
            job.InvokeConfigureUI();
            DispatcherHelper.CheckBeginInvokeOnUI(
            () =>
              {
                _jobUIActive.Remove(job);
                JobUIActivation(ActivationMode.Deactivated, job);
              });
          }
          catch (OperationCanceledException)
          {
            DispatcherHelper.CheckBeginInvokeOnUI(
            () =>
              {
                // Remove returns true only the first time, so Canceled is raised once even though
                // the finally block below posts the same check.
                if (_jobUIActive.Remove(job))
                  JobUIActivation(ActivationMode.Canceled, job);
              });
          }
          finally
          {
            // Runs on every path. After success or cancellation the job has already been removed
            // by an earlier post, so Remove returns false and no event fires. After any other
            // exception this is the only cleanup, which clears the job and raises Canceled.
            DispatcherHelper.CheckBeginInvokeOnUI(
            () =>
              {
                if (_jobUIActive.Remove(job))
                  JobUIActivation(ActivationMode.Canceled, job);
              });
          }
        });
    }

    /// <summary>
    /// True while any of the three kinds of dialog is open, for example a single job dialog with
    /// driver and device both closed.
    /// </summary>
    public bool AnyUIActive => _driverUIActive || _deviceUIActive || _jobUIActive.Any();
    
    public bool AnyJobUIActive => _jobUIActive.Any();

    public bool CanActivateDriverUI => !_driverUIActive && DriverUIAvailable;

    public bool CanActivateDeviceUI => !_deviceUIActive && DeviceUIAvailable;

    /// <summary>
    /// A job can be activated only if its dialog is not already open here and the job itself
    /// reports that it can show one.
    /// </summary>
    public bool CanActivateJobUI(Job job) => !_jobUIActive.Contains(job) && job.CanInvokeConfigureUI;

    public bool DriverUIAvailable => _cachedCanInvokeConfigureDriverUI;

    public bool DeviceUIAvailable => _cachedCanInvokeConfigureDeviceUI;

    public enum ActivationMode
    {
      Activated,
      Deactivated,
      Canceled
    }
  }
}
