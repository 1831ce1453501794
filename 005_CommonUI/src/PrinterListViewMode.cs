namespace CommonUI
{
    /// <summary>
    /// How a printer list shows its printers.
    /// </summary>
    public enum PrinterListViewMode
    {
        Details
    }
}
