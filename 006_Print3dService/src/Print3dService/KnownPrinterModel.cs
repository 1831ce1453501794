/*
 * Holds one fixed printer-model GUID, Any, as a shared static value.
 */
namespace Print3dService
{
	using System;

	public static class KnownPrinterModel
	{
		public static readonly Guid Any = new Guid("FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF");
	}
}
