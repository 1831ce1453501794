using System.Windows;
using System.Windows.Controls;

namespace Zendeno.ControlLibrary
{
  /// <summary>
  /// Represents a class which inherits from Check Box which represents a control that a user can select (or clear)
  /// </summary>
  public sealed class TreeListViewExpander : CheckBox
  {
    /// <summary>
    /// Adds no members and behaves exactly like a CheckBox.
    /// </summary>
    public TreeListViewExpander()
    {
    }
  }
}
