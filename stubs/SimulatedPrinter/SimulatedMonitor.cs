// Stand-in: a simulated printer for running the service without hardware (DESIGN.md, "Stand-ins"); not part of the shipped product.
using System;
using System.Threading;
using Zendeno.Drivers;

namespace SimulatedPrinter
{
    /// <summary>
    /// The monitor of the simulated printer: polls the device state and reports each change (Print3d.Reporting.DeviceStateReport
    /// XML); a completed or aborted print is reported, and the device turns idle a little later, as when the build is taken out.
    /// </summary>
    public sealed class SimulatedMonitor : IMonitor, IDisposable
    {
        private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(200);
        private static readonly TimeSpan IdleDelay = TimeSpan.FromSeconds(2);

        private readonly IDriverContext _context;
        private readonly SimulatedDevice _device;
        private readonly object _lock = new object();
        private readonly Timer _timer;
        private string _lastRead;
        private DateTime _lastReadTime;
        private string _lastReported;
        private bool _disposed;

        public SimulatedMonitor(IDriverContext context)
        {
            _context = context;
            _device = new SimulatedDevice(context.DeviceId);
            _timer = new Timer(_ => Poll(), null, PollInterval, PollInterval);
        }

        public event DeviceStateChangedEventHandler DeviceStateChanged;

        public void ExecuteOperation(IOperationContext context)
        {
            // The device notifications (added, attached, detached, removed) need no work: the device is polled from the start.
            if (!_device.TryExecute(context))
                context.SetComplete();
        }

        private void Poll()
        {
            if (!Monitor.TryEnter(_lock))
                return;
            try
            {
                var report = _device.ReadState();
                if (_disposed || report == null)
                    return;

                if (report != _lastRead)
                {
                    _lastRead = report;
                    _lastReadTime = DateTime.UtcNow;
                }
                else if (SimulatedDevice.IsFinished(report) && DateTime.UtcNow - _lastReadTime > IdleDelay)
                {
                    report = SimulatedDevice.IdleReport;
                }

                var handler = DeviceStateChanged;
                if (report == _lastReported || handler == null)
                    return;
                handler(this, new DeviceStateChangedEventArgs { XmlReport = report });
                _lastReported = report;
            }
            catch (Exception e)
            {
                _context.Log.Warning("Cannot report the state of the simulated printer: {0}", e.Message);
            }
            finally
            {
                Monitor.Exit(_lock);
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _disposed = true;
                _timer.Dispose();
            }
        }
    }
}
