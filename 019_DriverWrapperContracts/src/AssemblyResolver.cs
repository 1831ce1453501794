/*
 * Sets up assembly lookup at most once per AppDomain. The first call searches the main assembly's
 * directory and the area around this library, then records the domain id. A lock guards the shared
 * id set.
 */
namespace DriverWrapperContracts
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;

    using Nordeno.Reflection;

    /// <summary>
    /// Statically resolves Pure Assemblies.
    /// </summary>
    public static class AssemblyResolver
    {
        public static void ResolveDependenciesOf(String mainAssemblyPath)
        {
            var appDomain = AppDomain.CurrentDomain;
            lock (_appDomainIds)
            {
                if (_appDomainIds.Contains(appDomain.Id))
                {
                    return;
                }

                var resolver = new Nordeno.Reflection.AssemblyResolver();
                resolver.SearchInDirectory(Path.GetDirectoryName(mainAssemblyPath));
                resolver.SearchNearby(typeof(AssemblyResolver).Assembly);
                // The id is recorded only after both searches are configured. If setup throws, the
                // domain stays unrecorded and a later call tries again.
                _appDomainIds.Add(appDomain.Id);
            }
        }

        private static readonly ISet<int> _appDomainIds = new HashSet<int>();
    }
}
