/*
 * Defines one shared constant property name string for capabilities.
 */
using System;

namespace Nordeno.BuildProcessor.ClientTools.Core {
    internal static class KnownDriverPropertyName {
        public const String Capabilities = "BP.Capabilities";
    }
}
