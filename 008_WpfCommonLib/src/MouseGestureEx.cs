/*
 * A mouse gesture for the two side buttons, XButton1 and XButton2, which MouseGestureConverter
 * cannot produce.
 */
using System.Windows;
using System.Windows.Input;

namespace WpfCommonLib
{
  public class MouseGestureEx : MouseGesture
  {
    public MouseGestureEx(MouseButton mouseButton)
    {
      _mouseButton = mouseButton;
    }

    /// <summary>
    /// Checks whether the chosen side button is pressed on the event's mouse device at this moment,
    /// not which event fired; any other button, or a non-mouse device, never matches.
    /// </summary>
    public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
    {
      var mouseDevice = inputEventArgs.Device as MouseDevice;
      if (mouseDevice != null)
        switch (_mouseButton)
        {
          case MouseButton.XButton1:
            if (mouseDevice.XButton1 == MouseButtonState.Pressed)
              return true;
            break;
          case MouseButton.XButton2:
            if (mouseDevice.XButton2 == MouseButtonState.Pressed)
              return true;
            break;
        }
      return false;
    }

    private readonly MouseButton _mouseButton;
  }
}
