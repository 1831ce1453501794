/*
 * Launch settings for a driver host: interactive-user flag, isolation mode, module path and a
 * credential.
 */
using System.Net;

namespace Print3dService
{
   internal interface IDriverHostContext
   {
      bool RunUnderInteractiveUser { get; }

      DriverIsolationMode IsolationMode { get; }

      string ModulePath { get; }

      NetworkCredential GetCredential();
   }
}
