using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Print3dService
{
    /// <summary>
    /// Determines the specific driver class to use based on the user-provided description.
    /// </summary>
    static class DriverClassification
    {
        /// <summary>
        /// If driver description does not explicitly specify the driver class we need to find it out based on driver capabilities.
        /// In the absence of an explicit driver class, a driver that supports any printer model with a print mode is a machine monitor class.
        /// </summary>
        public static Guid Classify(DriverPO po)
        {
            // An empty ClassId means the description names no class, so the class is inferred: any
            // entry for KnownPrinterModel.Any whose print mode is not None makes the driver a
            // DeviceMonitor.
            if (po.ClassId == Guid.Empty)
                return po.SupportedPrinters.Any(p => p.ModelId == KnownPrinterModel.Any && p.DriverCapabilities.PrintMode != DriverPrintMode.None)
                    ? KnownDriverClass.DeviceMonitor
                    : KnownDriverClass.Function;

            if (IsSupportedClass(po.ClassId))
                return po.ClassId;

            // A non-empty ClassId that is not a KnownDriverClass field is rejected, never mapped
            // to a fallback.
            throw new NotSupportedException("Unsupported driver class: " + po.ClassId);
        }

        /// <summary>
        /// Checks whether the given driver class is supported.
        /// </summary>
        public static bool IsSupportedClass(Guid classId)
        {
            // Membership comes from every public field of KnownDriverClass, so each such field
            // must hold a Guid or the Cast fails.
            return _supportedClasses.Contains(classId);
        }

        /// <summary>
        /// Initialized with the classes declared in <see cref="KnownDriverClass"/>.
        /// </summary>
        private static readonly IEnumerable<Guid> _supportedClasses = typeof(KnownDriverClass).GetFields()
            .Select(f => f.GetValue(null))
            .Cast<Guid>()
            .ToImmutableArray();

        /// <summary>
        /// bool.CompareTo puts false before true, so non-function drivers sort ahead of function
        /// drivers.
        /// </summary>
        public static IComparer<Driver> LoadOrderComparer = new Zendeno.LambdaComparer<Driver>((a, b) =>
            a.IsFunction.CompareTo(b.IsFunction)
        );
    }
}
