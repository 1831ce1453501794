/*
 * Serializable parameters that pair the extension apply data with a server host and port.
 */
namespace Print3dManager
{
    using System;

    [Serializable]
    public struct ExtensionManagerElevatedParameters
    {
        public ExtensionManagerApplyData ApplyData;
        public string ServerHost;
        public int ServerPort;
    }
}
