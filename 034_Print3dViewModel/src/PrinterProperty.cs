/*
 * Holds one printer property as a pair of settable strings: a name and a value.
 */
namespace Print3dViewModel
{
	public sealed class PrinterProperty
	{
	    /// <exclude/>
	    public string Name { get; set; }

	    /// <exclude/>
	    public string Value { get; set; }
	}
}
