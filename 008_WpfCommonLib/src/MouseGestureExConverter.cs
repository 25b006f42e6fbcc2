/*
 * Turns the strings XButton1 and XButton2 into MouseGestureEx instances and passes every other
 * value to the standard mouse gesture converter.
 */
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;

namespace WpfCommonLib
{
  public class MouseGestureExConverter : MouseGestureConverter
  {
    public override object ConvertFrom(
      ITypeDescriptorContext context, CultureInfo culture, object source)
    {
      switch (source.ToString())
      {
        case "XButton1":
          return new MouseGestureEx(MouseButton.XButton1);
        case "XButton2":
          return new MouseGestureEx(MouseButton.XButton2);
        default:
          return base.ConvertFrom(context, culture, source);
      }
    }
  }
}
