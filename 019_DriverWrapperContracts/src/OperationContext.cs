namespace DriverWrapperContracts
{
    using System;
    using System.Threading;

    /// <summary>
    /// Returns an object that represents current operation.
    /// </summary>
    public abstract class OperationContext : IDisposable
    {
        /// <summary>
        /// Each thread holds its own current context, so a context created on one thread is
        /// invisible from others.
        /// </summary>
        [ThreadStatic]
        private static OperationContext _current;

        /// <summary>
        /// Captured at construction, which fixes the operational thread to the creating thread.
        /// </summary>
        private readonly int _tid = Thread.CurrentThread.ManagedThreadId;

        protected OperationContext()
        {
            // Creating a context replaces any earlier one on this thread, and the earlier one is
            // not restored later.
            _current = this;
        }

        /// <summary>
        /// Returns an object that represents current operation.
        /// </summary>
        /// <value>The object for the current operation or null.</value>
        public static OperationContext Current
        {
            get { return _current; }
        }

        /// <summary>
        /// Indicates whether current thread is operational thread.
        /// </summary>
        /// <value><c>true</c> if current thread is operational; otherwise <c>false</c>.</value>
        public bool IsRunningOnOperationalThread
        {
            get { return Thread.CurrentThread.ManagedThreadId == _tid; }
        }

        /// <summary>
        /// Notifies print processor about job execution progress.
        /// </summary>
        /// <param name="report">The xml progress report.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="report"/> is <c>null</c> .</exception>
        /// <exception cref="System.Xml.XmlException"><paramref name="report"/> is not a valid xml string.</exception>
        public abstract void NotifyProgressChanged(String report);

        public void Dispose()
        {
            // Clears the calling thread's slot, whatever context it currently holds.
            _current = null;
        }
    }
}
