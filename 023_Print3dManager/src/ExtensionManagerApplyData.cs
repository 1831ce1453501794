/*
 * Serializable value pairing a nullable extension-usage flag with the per-extension change
 * entries.
 */
namespace Print3dManager
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public struct ExtensionManagerApplyData
    {
        public bool? AreExtensionUsed;
        public IEnumerable<ExtensionApplyData> Extensions;
    }
}
