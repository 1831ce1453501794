/*
 * Runs an operation on a driver operation context, with a filter over that context and a
 * cancellation token.
 */
using System;
using System.Threading;
using DriverWrapperContracts;

namespace Print3dService
{
   internal interface IDriverOperationExecutor
   {
      void ExecuteOperation(Action<IDriverOperationContext> operation, Func<IDriverOperationContext, DriverFilterResult> filter, CancellationToken cancellationToken);
   }
}
