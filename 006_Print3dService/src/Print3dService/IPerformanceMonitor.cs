/*
 * Receives the current printer count and, as Begin and End pairs, the duration and exception of
 * each request processing and resource control pass.
 */
using System;

namespace Print3dService
{
    public interface IPerformanceMonitor
    {
        void UpdatePrinters(int printers);
        void BeginProcessRequest();
        void EndProcessRequest(TimeSpan duration, Exception error);

        void BeginResourceControl();
        void EndResourceControl(TimeSpan duration, Exception error);
    }
}
