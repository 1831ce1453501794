using System.Collections.Generic;

namespace Print3dService
{
   internal interface IServerContext : IObjectContext
   {
      IEnumerable<Driver>     GetExtensions();

      IServerConnectionManager ServerConnectionManager { get; }
   }
}
