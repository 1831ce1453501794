/*
 * Win32 and Windows Installer constants, HRESULT helpers and msi.dll imports.
 * MsiGetProductInfoWrapper reads a product property with a growing buffer and throws
 * Win32Exception on failure, which Run turns into the exit code.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace Bootstrapper
{
    public static class WinApi
    {
        private const int FACILITY_WIN32 = 7;

        public const int ERROR_SUCCESS = 0;
        public const int ERROR_MORE_DATA = 234;
        public const int ERROR_NO_MORE_ITEMS = 259;
        public const int ERROR_CANCELLED = 1223;
        public const int ERROR_INSTALL_USEREXIT = 1602;
        public const int ERROR_INSTALL_FAILURE = 1603;
        public const int ERROR_PRODUCT_UNINSTALLED = 1614;
        public const int ERROR_PRODUCT_VERSION = 1638;
        public const int ERROR_SUCCESS_REBOOT_INITIATED = 1641;
        public const int ERROR_SUCCESS_REBOOT_REQUIRED = 3010;

        [DllImport("msi.dll", CharSet = CharSet.Auto)]
        static public extern int MsiEnumRelatedProducts(string strUpgradeCode, int reserved, int iIndex,
            StringBuilder sbProductCode);

        public const string INSTALLPROPERTY_VERSIONSTRING = "VersionString";

        [DllImport("msi.dll", CharSet = CharSet.Auto)]
        public static extern int MsiGetProductInfo(string product, string property,
            [Out] StringBuilder valueBuf, ref int len);

        /// <summary>
        /// Zero and negative values pass through unchanged; a positive code keeps its low 16 bits
        /// under facility 7 with the failure bit set, so 1603 (0x643) becomes 0x80070643.
        /// </summary>
        public static int HRESULT_FROM_WIN32(int errorCode)
        {
            if (errorCode <= 0)
                return errorCode;

            return ((errorCode & 0x0000FFFF) | (FACILITY_WIN32 << 16) | unchecked((int)0x80000000));
        }

        /// <summary>
        /// The failure bit is the sign bit, so every negative HRESULT is a failure and zero or
        /// positive a success.
        /// </summary>
        public static bool SUCCEEDED(int hResult) => hResult >= 0;

        public static string MsiGetProductInfoWrapper(string productCode, string propertyName)
        {
            var productInfo = new StringBuilder(32);
            int length;
            while (true)
            {
                length = productInfo.Capacity;
                // The code is parsed and formatted with braces, so a malformed GUID throws
                // FormatException before msi.dll is called.
                var err = MsiGetProductInfo(Guid.Parse(productCode).ToString("B"), propertyName, productInfo, ref length);
                if (err == ERROR_SUCCESS)
                {
                    productInfo.Length = length;
                    return productInfo.ToString();
                }

                if (err == ERROR_MORE_DATA)
                {
                    // On ERROR_MORE_DATA, length holds the needed size without the terminating
                    // null, so one extra character is reserved and the call repeats.
                    productInfo.Capacity = (length + 1);
                }
                else
                {
                    throw new Win32Exception(err);
                }
            }
        }
    }
}
