/*
 * Compares driver capabilities flag by flag in a fixed order: CanControlPrint, then CanPrint,
 * CanGetPrintDetails and CanUpload. The first flag that differs decides, and 0 means all four are
 * equal.
 */
using System.Collections.Generic;
using Zendeno;

namespace Print3dViewModel
{
	public sealed class DriverCapabilitiesComparer : IComparer<DriverCapabilities>
	{
		/// <summary>
		/// This shared instance is the only one, because the constructor is private.
		/// </summary>
		public static readonly IComparer<DriverCapabilities> Default = new DriverCapabilitiesComparer();

		private DriverCapabilitiesComparer()
		{
		}

		int IComparer<DriverCapabilities>.Compare(DriverCapabilities x, DriverCapabilities y)
		{
			return Compare(x, y);
		}

		public static int Compare(DriverCapabilities x, DriverCapabilities y)
		{
			if (x.CanControlPrint == y.CanControlPrint)
			{
				if (x.CanPrint == y.CanPrint)
				{
					if (x.CanGetPrintDetails == y.CanGetPrintDetails)
					{
						if (x.CanUpload == y.CanUpload)
							return 0;

						return x.CanUpload.CompareTo(y.CanUpload);
					}

					return x.CanGetPrintDetails.CompareTo(y.CanGetPrintDetails);
				}

				return x.CanPrint.CompareTo(y.CanPrint);
			}

			return x.CanControlPrint.CompareTo(y.CanControlPrint);
		}
	}
}
