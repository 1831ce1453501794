/*
 * Runs requests against the service contract, optionally with a timeout and a callback contract,
 * and runs file transfers against a separate transfer contract.
 */
using System;

namespace Print3dService
{
   internal interface IServerConnection
   {
      void  DoRequest(Action<IServiceContract> action);

      void  DoRequest(Action<IServiceContract> action, TimeSpan timeout);

      void  DoRequest(Action<IServiceContract> action, TimeSpan timeout,
                      IServiceCallbackContract callback);

      void  DoFileTransfer(Action<IFileTransferContract> action);
   }
}
