/*
 * Chooses how a driver or monitor binary is hosted and handles the driver API version list.
 * Loading reads the binary's PE headers: a pure managed binary gets the CLR wrapper, but only for
 * API 1.5 or later, and anything else gets the native wrapper for the process bitness. The static
 * constructor sets every wrapper path and, in 32-bit processes, preloads DriverBase.dll before any
 * member runs.
 */
namespace DriverWrapperContracts
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;

    using Nordeno.Reflection;
    using Nordeno.Runtime.InteropServices;

    using Zendeno;

    using Print3d.Utilities;

    public static class Configuration
    {
        /// <summary>
        /// The supported API versions are 1.4 and 1.5. FindSuitableDriverApiVersion picks only from
        /// this set.
        /// </summary>
        public static readonly IEnumerable<Version> ApiVersions;

        private static readonly string DriverClrWrapperPath;
        private static readonly string DriverWrapperPath;
        private static readonly string DriverBase32Path;

        /// <summary>
        /// Kept in a static field so the preloaded library handle stays referenced and the module
        /// stays loaded.
        /// </summary>
        private static SafeLibraryHandle _driverBase32;

        static Configuration()
        {
            ApiVersions = ImmutableArray.Create(new Version(1, 4), new Version(1, 5));
            DriverClrWrapperPath = Path.Combine(
                AssemblyHelper.GetAssemblyDirectory(typeof(Configuration)),
                "DriverClrWrapper.dll");
            DriverWrapperPath = Path.Combine(
                AssemblyHelper.GetAssemblyDirectory(typeof(Configuration)),
                Environment.Is64BitProcess ? "DriverWrapper.dll" : "DriverWrapper32.dll");
            DriverBase32Path = Path.Combine(
                AssemblyHelper.GetAssemblyDirectory(typeof(Configuration)),
                "DriverHost32",
                "DriverBase.dll");

            // Runs last because it needs DriverBase32Path. If it throws, the error surfaces as a
            // TypeInitializationException and Configuration cannot be used in this AppDomain.
            PreLoadDriverBase32();
        }

        private static void PreLoadDriverBase32()
        {
            // Explicitly load DriverBase.dll to set OS path correctly on a driver side
            // when driver will try loading it
            // Only needed for 32-bit drivers to avoid incorrect version loading
            // in case of manual driver-to-host xcopy deployment
            if (!Environment.Is64BitProcess)
            {
                var handle = NativeMethods.LoadLibrary(DriverBase32Path);
                if (handle == IntPtr.Zero)
                {
                    MarshalEx.ThrowExceptionForLastWin32Error();
                }
                _driverBase32 = new SafeLibraryHandle(handle);
            }
        }

        private static TWrapper LoadWrapper<TWrapper>(object context, String wrapperPath)
            where TWrapper : class
        {
            // Finds the one concrete type in the wrapper assembly that implements TWrapper and
            // builds it with context as the single constructor argument. Single throws when there
            // is no such type or more than one.
            return (TWrapper) Activator.CreateInstance(
                Assembly.LoadFrom(wrapperPath)
                        .GetTypes()
                        .Where(t => !t.IsAbstract && t.GetInterfaces().Contains(typeof(TWrapper)))
                        .Single(),
                context);
        }

        /// <summary>
        /// Example: an IL-only image counts as pure even if it has exports, and a non-IL-only image
        /// with no exports also counts as pure.
        /// </summary>
        private static bool IsPureAssembly(String assemblyPath)
        {
            var analyzer = new PEImageAnalyzer(assemblyPath);

            // Native code is never pure
            if (analyzer.PEKinds.HasFlag(PortableExecutableKinds.Unmanaged32Bit))
            {
                return false;
            }

            // Mixed code is never pure
            if (!analyzer.PEKinds.HasFlag(PortableExecutableKinds.ILOnly) && analyzer.Exports.Any())
            {
                return false;
            }

            return true;
        }

        private static void EnsurePureAssemblySupported(Version apiVersion)
        {
            if (!DoesApiSupportClrDrivers(apiVersion))
            {
                throw new NotSupportedException("CLR-based drivers aren't supported by current execution environment.");
            }
        }

        /// <summary>
        /// A pure binary needs API 1.5 or later and gets the CLR wrapper; otherwise the
        /// bitness-specific native wrapper is used. LoadMonitorWrapper follows the same rule.
        /// </summary>
        public static IDriverWrapper LoadDriverWrapper(IDriverWrapperContext context, String driverPath)
        {
            if (IsPureAssembly(driverPath))
            {
                EnsurePureAssemblySupported(context.ApiVersion);
                return LoadWrapper<IDriverWrapper>(context, DriverClrWrapperPath);
            }
            return LoadWrapper<IDriverWrapper>(context, DriverWrapperPath);
        }

        public static IMonitorWrapper LoadMonitorWrapper(IMonitorWrapperContext context, String monitorPath)
        {
            if (IsPureAssembly(monitorPath))
            {
                EnsurePureAssemblySupported(context.ApiVersion);
                return LoadWrapper<IMonitorWrapper>(context, DriverClrWrapperPath);
            }
            return LoadWrapper<IMonitorWrapper>(context, DriverWrapperPath);
        }

        public static Version FindSuitableDriverApiVersion(IEnumerable<Version> versions)
        {
            // Example: requested {1.3, 1.5} intersects to {1.5} and returns 1.5, while requested
            // {1.0} returns null.
            var suitableVersions = ApiVersions.Intersect(versions);
            if (!suitableVersions.Any())
            {
                return null;
            }
            return suitableVersions.Max();
        }

        public static IEnumerable<Version> StringToDriverApiVersions(string value)
        {
            // Splits on semicolon, comma and space and drops empty entries. So "1.4; 1.5" yields
            // 1.4 and 1.5, and an empty string yields an empty array. Version.Parse throws on a
            // malformed token.
            return value.Split(";, ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                .Select(i => Version.Parse(i))
                .ToImmutableArray();
        }

        public static string StringFromDriverApiVersions(IEnumerable<Version> versions)
        {
            var builder = new StringBuilder();
            foreach (var version in versions)
            {
                // The separator goes before every item but the first, so {1.4, 1.5} becomes
                // "1.4;1.5" and an empty list becomes an empty string.
                if (builder.Length != 0)
                {
                    builder.Append(';');
                }
                builder.Append(version.ToString());
            }
            return builder.ToString();
        }

        public static bool DoesApiSupportExecuteOperation(Version apiVersion)
        {
            var requiredVersion = new Version(1, 5);
            // Example: 1.4 gives false, while 1.5 and 1.6 give true.
            return apiVersion >= requiredVersion;
        }

        private static bool DoesApiSupportClrDrivers(Version apiVersion)
        {
            var requiredVersion = new Version(1, 5);
            return apiVersion >= requiredVersion;
        }
    }
}
