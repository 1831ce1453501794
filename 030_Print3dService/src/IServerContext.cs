/*
 * Server-wide object context adding driver extensions, service information and the connection
 * manager.
 */
using System.Collections.Generic;

namespace Print3dService
{
   internal interface IServerContext : IObjectContext
   {
      IEnumerable<Driver>     GetExtensions();

      ServiceInformationDto GetServiceInformation();

      IServerConnectionManager ServerConnectionManager { get; }
   }
}
