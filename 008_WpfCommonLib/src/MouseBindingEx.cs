/*
 * Routes XAML gesture strings through MouseGestureExConverter, so XButton1 and XButton2 can be
 * written alongside the standard mouse gestures.
 */
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Markup;

namespace WpfCommonLib {
public class MouseBindingEx : MouseBinding {
  [ValueSerializer(typeof(MouseGestureValueSerializer))]
  [TypeConverter(typeof(MouseGestureExConverter))]
  public override InputGesture Gesture {
    get { return base.Gesture; }
    set { base.Gesture = value; }
  }
}
}
