/*
 * Services that every object context exposes: configuration, logging, the server notifier, the
 * file server, performance monitoring and telemetry.
 */
using Zendeno;
using Zendeno.Telemetry;

namespace Print3dService
{
   internal interface IObjectContext
   {
      Configuration     Configuration { get; }
      LogBase           Log { get; }
      IServerNotifier   Notifier { get; }
      IFileServer       FileServer { get; }
      IPerformanceMonitor Performance { get; }
      ITelemetryService Telemetry { get; }
   }
}
