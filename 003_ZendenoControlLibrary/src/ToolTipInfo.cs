using System;
using System.Windows;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Controls;

namespace Zendeno.ControlLibrary
{
  /// <summary>
  /// Holds Informations about ToolTips of all Controls
  /// </summary>
  [Description("ToolTip Info")]
  public static class ToolTipInfo
  {
    /// <summary>
    /// Reports that a Control <paramref name="control"/>  has ToolTip Info and a corresponding ControlTemplate has been applied
    /// </summary>
    /// <param name="control">Control that will display ToolTip Info</param>
    public static void ReportIsToolTipSet(Control control)
    {
      // report that a ToolTipInfo is set

      if (GetIsToolTipSet(control) == false)
      {
        // set IsToolTipSet property
        SetIsToolTipSet(control, true);

        // handle Initialized event
        control.Initialized += control_Initialized;
      }
    }


    /// <summary>
    /// Initializes the Control
    /// </summary>
    /// <param name="sender">Control</param>
    /// <param name="e">EventsArgs</param>
    private static void control_Initialized(object sender, EventArgs e)
    {
      // get control that calls this event
      Control control = sender as Control;
      // The handler is only attached to Controls, but a mismatched sender is ignored instead of
      // throwing.
      if (control == null)
      {
        return;
      }

      // retrieve title, short description and long description
      string title = GetTitle(control);
      // These values are read once, when Initialized is raised. They are copied into the tooltip
      // rather than bound, so later changes to them do not reach it.
      string shortDescription = GetShortDescription(control);
      object longDescription = GetLongDescription(control);

      // set control tooltip properties if IsToolTipSet value is true and no tooltip has been defined
      if (GetIsToolTipSet(control) && control.ToolTip == null)
      {
        // The tooltip is only built when ToolTip is still null, so a tooltip assigned directly on
        // the control always wins.
        p3dToolTip toolTip = new p3dToolTip();

        // title
        if (title != null && title != string.Empty)
        {
          // An empty title is skipped, so the tooltip keeps its own default Title.
          toolTip.Title = title;
        }
        // short description
        if (shortDescription != null && shortDescription != string.Empty)
        {
          toolTip.ShortDescription = shortDescription;
        }
        // long description
        if (longDescription != null)
        {
          // LongDescription is any object, so every non-null value is assigned, including an empty
          // string.
          toolTip.LongDescription = longDescription;
        }

        // set tooltip to control
        control.ToolTip = toolTip;

        // some basic tooltipservice values
        ToolTipService.SetHasDropShadow(control, true);
        // Values are in milliseconds: a 750 ms delay before the tooltip opens.
        ToolTipService.SetInitialShowDelay(control, 750);
        ToolTipService.SetShowDuration(control, 60000); // 1 min
        // This lets disabled controls still show their tooltip info.
        ToolTipService.SetShowOnDisabled(control, true);
      }
    }


    #region 'AttachedProperty: IsToolTipSet'

    /// <summary>
    /// Sets if a Control has ToolTipInfo
    /// </summary>
    /// <param name="control">Control that will display ToolTip Info</param>
    /// <param name="isToolTipSet">True or False</param>
    private static void SetIsToolTipSet(Control control, Boolean isToolTipSet)
    {
      if (control == null)
      {
        throw new ArgumentNullException("control");
      }
      // ReportIsToolTipSet only sets this flag when it is still false, so the Initialized handler
      // is attached at most once per control, however often ShortDescription changes.
      control.SetValue(IsToolTipSetProperty, isToolTipSet);
    }


    /// <summary>
    /// Gets the Value of IsToolTipSet
    /// </summary>
    /// <param name="control">Control that displays ToolTip Info</param>
    /// <returns>True or False</returns>
    public static Boolean GetIsToolTipSet(Control control)
    {
      // Null throws rather than returning false. OnShortDescriptionChanged casts with "as", so a
      // non-Control target arrives here as null.
      if (control == null)
      {
        throw new ArgumentNullException("control");
      }
      // The property is registered as Boolean without metadata, so an unset value reads back as
      // false.
      return Convert.ToBoolean(control.GetValue(IsToolTipSetProperty), CultureInfo.InvariantCulture);
    }


    /// <summary>
    /// Defines an attached Property which returns true if the ToolTip is set. A ToolTip is considered as set when the shortdescription is set
    /// </summary>
    [Description("Returns true if the ToolTip is set. A ToolTip is considered as set when the shortdescription is set")]
    public static readonly DependencyProperty IsToolTipSetProperty = DependencyProperty.RegisterAttached("IsToolTipSet", typeof(Boolean), typeof(ToolTipInfo));

    #endregion


    #region 'AttachedProperty: Title'

    /// <summary>
    /// Sets the title of the ToolTip
    /// </summary>
    /// <param name="control">Control that will have the title</param>
    /// <param name="title">Title as string that will be set</param>
    public static void SetTitle(Control control, string title)
    {
      if (control == null)
      {
        throw new ArgumentNullException("control");
      }
      control.SetValue(TitleProperty, title);
    }


    /// <summary>
    /// Gets the Value of Title
    /// </summary>
    /// <param name="control">Control of which title will be retrieved</param>
    /// <returns>Title as string</returns>
    public static string GetTitle(Control control)
    {
      if (control == null)
      {
        throw new ArgumentNullException("control");
      }
      return control.GetValue(TitleProperty) as string;
    }


    /// <summary>
    /// Defines an attached Property which holds the Title of ToolTip Info
    /// </summary>
    [Description("")]
    public static readonly DependencyProperty TitleProperty = DependencyProperty.RegisterAttached("Title", typeof(string), typeof(ToolTipInfo), new PropertyMetadata(null));

    #endregion


    #region 'AttachedProperty: ShortDescription'

    /// <summary>
    /// Sets the short description of the ToolTip
    /// </summary>
    /// <param name="control">Control that will have the short description</param>
    /// <param name="shortDescription">Short description as string that will be set</param>
    public static void SetShortDescription(Control control, string shortDescription)
    {
      if (control == null)
      {
        throw new ArgumentNullException("control");
      }
      // Any change to this value, even clearing it to null, runs OnShortDescriptionChanged and
      // marks the control as having tooltip info. Setting Title or LongDescription alone never
      // does.
      control.SetValue(ShortDescriptionProperty, shortDescription);
    }


    /// <summary>
    /// Gets the Value of ShortDescription
    /// </summary>
    /// <param name="control">Control of which short description will be retrieved</param>
    /// <returns>Short description as string</returns>
    public static string GetShortDescription(Control control)
    {
      if (control == null)
      {
        throw new ArgumentNullException("control");
      }
      return control.GetValue(ShortDescriptionProperty) as string;
    }


    /// <summary>
    /// Defines an attached Property which holds the Short Description of the ToolTip Info
    /// </summary>
    [Description("")]
    public static readonly DependencyProperty ShortDescriptionProperty = DependencyProperty.RegisterAttached("ShortDescription", typeof(string), typeof(ToolTipInfo), new FrameworkPropertyMetadata(OnShortDescriptionChanged));


    /// <summary>
    /// Responds to a new ShortDescription value
    /// </summary>
    /// <param name="dependencyObject">Control</param>
    /// <param name="e">EventArgs of new ShortDescription value</param>
    private static void OnShortDescriptionChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      // report the IsToolTipSetValue is true when ShortDescription is set
      ReportIsToolTipSet(dependencyObject as Control);
    }

    #endregion



    #region 'AttachedProperty: LongDescription'

    /// <summary>
    /// Sets the long description of the ToolTip
    /// </summary>
    /// <param name="control">Control that will have the long description</param>
    /// <param name="longDescription">Long description as type of object that will be set</param>
    public static void SetLongDescription(Control control, object longDescription)
    {
      if (control == null)
      {
        throw new ArgumentNullException("control");
      }
      control.SetValue(LongDescriptionProperty, longDescription);
    }


    /// <summary>
    /// Gets the Value of LongDescription
    /// </summary>
    /// <param name="control">Control of which long description will be retrieved</param>
    /// <returns>Long description as type of object</returns>
    public static object GetLongDescription(Control control)
    {
      if (control == null)
      {
        throw new ArgumentNullException("control");
      }
      return control.GetValue(LongDescriptionProperty);
    }


    /// <summary>
    /// Defines an attached Property which holds the Long Description of the ToolTip Info
    /// </summary>
    [Description("")]
    public static readonly DependencyProperty LongDescriptionProperty = DependencyProperty.RegisterAttached("LongDescription", typeof(object), typeof(ToolTipInfo), new PropertyMetadata(null));

    #endregion
  }
}
