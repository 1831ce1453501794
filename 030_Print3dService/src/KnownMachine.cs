using System;

namespace Print3dService
{
    /// <summary>
    /// Machine identifiers.
    /// </summary>
    internal static class KnownMachine
    {
        /// <summary>
        /// The service machine.
        /// </summary>
        public static readonly Guid ThisMachine = Guid.Empty;

        /// <summary>
        /// No machine.
        /// </summary>
        public static readonly Guid NonExistingMachine = new Guid("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF");
    }
}
