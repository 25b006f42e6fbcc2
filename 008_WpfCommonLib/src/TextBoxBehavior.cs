/*
 * Lets a TextBox switch into byte-counted length mode through the LengthAsByte attached property.
 * Setting it to true creates one LengthAsBytePropertyWorker, attaches it to the TextBox and stores
 * it in a private attached property. Setting it to false disposes that worker and clears it.
 */
using System.Windows;
using System.Windows.Controls;

namespace WpfCommonLib
{
  /// <summary>
  /// Attached property LengthAsByte: while true, the TextBox's MaxLength counts bytes instead of
  /// characters (see LengthAsBytePropertyWorker).
  /// </summary>
  public static class TextBoxBehavior
  {
    public static readonly DependencyProperty LengthAsByteProperty = DependencyProperty.RegisterAttached(
      "LengthAsByte", typeof(bool), typeof(TextBoxBehavior), new PropertyMetadata(false, OnLengthAsByteChanged));

    private static readonly DependencyProperty LengthAsByteWorkerProperty = DependencyProperty.RegisterAttached(
      "LengthAsByteWorker", typeof(AttachedPropertyWorker), typeof(TextBoxBehavior), new PropertyMetadata(null));

    public static bool GetLengthAsByte(TextBox textBox)
    {
      return (bool)textBox.GetValue(LengthAsByteProperty);
    }

    private static void OnLengthAsByteChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var textBox = d as TextBox;
      if (textBox == null) return;
      var worker = (AttachedPropertyWorker)textBox.GetValue(LengthAsByteWorkerProperty);
      if ((bool)e.NewValue)
      {
        // The null check stops a repeated true from attaching a second worker to the same TextBox.
        if (worker == null)
        {
          worker = new LengthAsBytePropertyWorker();
          worker.Attach(textBox);
          textBox.SetValue(LengthAsByteWorkerProperty, worker);
        }
      }
      else if (worker != null)
      {
        worker.Dispose();
        // Clearing the stored worker lets a later true create a fresh one.
        textBox.ClearValue(LengthAsByteWorkerProperty);
      }
    }
  }
}
