/*
 * Owns the wrapper of one loaded monitor, with the same lifecycle as a driver: Load creates it
 * from the request's monitor path, then passes the load request to it; Unload passes the unload
 * request; Dispose disposes a disposable wrapper and clears it.
 */
using System;

using DriverWrapperContracts;

namespace DriverHost
{
    internal sealed class MonitorInstance : IDisposable
    {
        #region Fields

        private readonly IMonitorWrapperContext _context;

        #endregion

        #region Constructors

        public MonitorInstance(IMonitorWrapperContext context)
        {
            _context = context;
        }

        #endregion

        #region Methods

        public void Dispose()
        {
            try
            {
                (Wrapper as IDisposable)?.Dispose();
            }
            finally
            {
                // Cleared even if disposing throws, so the instance never keeps a disposed
                // wrapper.
                Wrapper = null;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Null before Load and after Dispose.
        /// </summary>
        public IMonitorWrapper Wrapper { get; private set; }

        #endregion

        #region Methods

        public OperationResponse Load(LoadRequest request)
        {
            Wrapper = DriverWrapperContracts.Configuration.LoadMonitorWrapper(_context, request.MonitorPath);

            _context.Log.Trace("Loading monitor \"{0}\"...", request.MonitorPath);
            OperationResponse response = Wrapper.ExecuteOperation(request);

            _context.Log.Trace("Loaded monitor.");

            return response;
        }

        public OperationResponse Unload(UnloadRequest request)
        {
            _context.Log.Trace("Unloading monitor...");
            OperationResponse response = Wrapper.ExecuteOperation(request);

            _context.Log.Trace("Unloaded monitor.");

            return response;
        }

        #endregion
    }
}
