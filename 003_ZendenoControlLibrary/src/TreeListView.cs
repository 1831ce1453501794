using System;
using System.Windows;
using System.Windows.Controls;

namespace Zendeno.ControlLibrary
{
  /// <summary>
  /// Represents a class which has three dependency properties: Columns, AllowsColumnReorder and HeaderVisibility
  /// It inherits from the powerful TreeView which is the user interface element which organizes the items in a hierarchical order.
  /// </summary>
  public sealed class TreeListView : TreeView
  {
    public static readonly DependencyProperty AllowsColumnReorderProperty;
    public static readonly DependencyProperty ColumnsProperty;
    public static readonly DependencyProperty HeaderVisibilityProperty;


    static TreeListView()
    {
      AllowsColumnReorderProperty = DependencyProperty.Register("AllowsColumnReorder", typeof(Boolean), typeof(TreeListView), new UIPropertyMetadata(false));
      // The default stays null on purpose. A collection placed in metadata would be one instance
      // shared by every TreeListView.
      ColumnsProperty = DependencyProperty.Register("Columns", typeof(GridViewColumnCollection), typeof(TreeListView), new UIPropertyMetadata(null));
      // No default is given, so HeaderVisibility starts as default(Visibility), which is Visible.
      HeaderVisibilityProperty = DependencyProperty.Register("HeaderVisibility", typeof(Visibility), typeof(TreeListView), new UIPropertyMetadata());

      // Without this override the control would use TreeView's style instead of a style keyed on
      // TreeListView.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(TreeListView), new FrameworkPropertyMetadata(typeof(TreeListView)));
    }

    public TreeListView()
      : base()
    {
      // Each instance gets its own column collection, so columns added to one tree never appear in
      // another.
      this.Columns = new GridViewColumnCollection();
    }

    /// <summary>
    /// Gets or sets the value of Columns
    /// </summary>
    public GridViewColumnCollection Columns
    {
      get { return (GridViewColumnCollection)GetValue(ColumnsProperty); }
      set { SetValue(ColumnsProperty, value); }
    }


    /// <summary>
    /// Gets or sets the value of AllowsColumnReorder
    /// </summary>
    public Boolean AllowsColumnReorder
    {
      get { return (Boolean)GetValue(AllowsColumnReorderProperty); }
      set { SetValue(AllowsColumnReorderProperty, value); }
    }


    /// <summary>
    /// Gets or sets the value of HeaderVisibility
    /// </summary>
    public Visibility HeaderVisibility
    {
      get { return ((Visibility)GetValue(HeaderVisibilityProperty)); }
      set { SetValue(HeaderVisibilityProperty, value); }
    }
  }
}
