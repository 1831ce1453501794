namespace Print3dManager
{
	/// <summary>
	/// The steps of adding a printer, as the installing page shows them.
	/// </summary>
	public enum InstallPrinterStep
	{
		InstallPrinter,
		ConfigurePrinter,
		Done
	}
}
