using System.Windows;
using System.Windows.Controls;

namespace Zendeno.ControlLibrary
{
  /// <summary>
  /// Represents a class which allows for a text box to display water mark text
  /// </summary>
  public class WatermarkTextBox : TextBox
  {
    /// <summary>
    /// Represents dependency property as watermark
    /// </summary>
    public static readonly DependencyProperty WatermarkProperty;

    /// <summary>
    /// Represents dependency property as watermark template
    /// </summary>
    public static readonly DependencyProperty WatermarkTemplateProperty;


    /// <summary>
    /// Public get and set class which allows for an input of watermark in 'the method' of object
    /// </summary>
    public object Watermark
    {
      get
      {
        return GetValue(WatermarkProperty);
      }
      set
      {
        SetValue(WatermarkProperty, value);
      }
    }

    /// <summary>
    /// Public get and set class which allows for an input of watermark template in 'the method' of data template
    /// </summary>
    public DataTemplate WatermarkTemplate
    {
      get
      {
        return (DataTemplate)GetValue(WatermarkTemplateProperty);
      }
      set
      {
        SetValue(WatermarkTemplateProperty, value);
      }
    }

    /// <summary>
    /// Lets 'WatermarkTextBox' have a static default style key of property where it allows for 'WatermarkTextBox' data type to be overidden
    /// </summary>
    static WatermarkTextBox()
    {
      // Watermark is typed object, so it can hold any content, not just text. It defaults to null.
      WatermarkProperty = DependencyProperty.Register("Watermark", typeof(object), typeof(WatermarkTextBox), new UIPropertyMetadata(null));
      // This template presents the Watermark content. It is null unless a template is set.
      WatermarkTemplateProperty = DependencyProperty.Register("WatermarkTemplate", typeof(DataTemplate), typeof(WatermarkTextBox), new UIPropertyMetadata(null));

      // Without this override the control would keep TextBox's default style. Then nothing would
      // display the watermark properties, since this class only stores them.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(WatermarkTextBox), new FrameworkPropertyMetadata(typeof(WatermarkTextBox)));
    }


  }
}
