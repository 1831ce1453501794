/*
 * Owns the wrapper of one loaded driver: Load creates it from the request's driver path, then
 * passes the load request to it; Unload passes the unload request; Dispose disposes a disposable
 * wrapper and clears it. The wrapper is set before the load request runs, so the host can already
 * reach it while loading.
 */
using System;

using DriverWrapperContracts;

namespace DriverHost
{
    internal sealed class DriverInstance : IDisposable
    {
        #region Fields

        private readonly IDriverWrapperContext _context;

        #endregion

        #region Constructors

        public DriverInstance(IDriverWrapperContext context)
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
        public IDriverWrapper Wrapper { get; private set; }

        #endregion

        #region Methods

        public OperationResponse Load(LoadRequest request)
        {
            Wrapper = DriverWrapperContracts.Configuration.LoadDriverWrapper(_context, request.DriverPath);

            _context.Log.Trace("Loading driver \"{0}\"...", request.DriverPath);
            OperationResponse response = Wrapper.ExecuteOperation(request);

            _context.Log.Trace("Loaded driver.");

            return response;
        }

        public OperationResponse Unload(UnloadRequest request)
        {
            _context.Log.Trace("Unloading driver...");
            OperationResponse response = Wrapper.ExecuteOperation(request);

            _context.Log.Trace("Unloaded driver.");

            return response;
        }

        #endregion
    }
}
