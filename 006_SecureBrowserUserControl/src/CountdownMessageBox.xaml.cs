/*
 * Shows a message box with an optional system icon and an optional countdown that closes the
 * window by itself. The constructor fills in the texts and hides the countdown panel when both
 * countdown texts are empty. It also converts the chosen System.Drawing system icon to a WPF image
 * source. On load, a DispatcherTimer ticking once a second starts only if the countdown panel is
 * still visible. Afterwards IsTimeOver tells the caller whether the window closed because time ran
 * out (true) or through OK, Enter or Escape (false).
 */
using MahApps.Metro.Controls;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace SecureBrowserUserControl
{
  /// <summary>
  /// CountdownMessageBox.xaml에 대한 상호 작용 논리
  /// </summary>
  public partial class CountDownMessageBox
  {
    System.Windows.Threading.DispatcherTimer Counter = new System.Windows.Threading.DispatcherTimer();
    /// <summary>
    /// Each tick lowers this by one and displays it; the tick that finds it at 0 closes the window,
    /// so with 10 the close comes on the eleventh tick, about 11 seconds after load.
    /// </summary>
    int Count = 10;

    public bool IsTimeOver { get; set; }

    public CountDownMessageBox(string mainMessage, string countDownMessage, string countDownUnit, MessageBoxImage img, string btnContent = "")
    {
      InitializeComponent();

      if (!string.IsNullOrEmpty(btnContent))
        this.btnOK.Content = btnContent;

      if (string.IsNullOrEmpty(mainMessage))
        (this.txtMainMessage).Text = "no message";
      else
        (this.txtMainMessage).Text = mainMessage;

      if (string.IsNullOrEmpty(countDownMessage) && string.IsNullOrEmpty(countDownUnit))
        (this.spCountdown).Visibility = Visibility.Hidden;
      else
      {
        (this.txtCountDownMessage).Text = countDownMessage;
        (this.txtCountDownUnit).Text = countDownUnit;
      }

      if (img != MessageBoxImage.None)
      {
        // In MessageBoxImage, Asterisk, Exclamation and Hand share values with Information,
        // Warning and Error, so those earlier branches catch them first.
        System.Drawing.Icon icon = System.Drawing.SystemIcons.Information;

        if (img == MessageBoxImage.Warning)
          icon = System.Drawing.SystemIcons.Warning;
        else if (img == MessageBoxImage.Error)
          icon = System.Drawing.SystemIcons.Error;
        else if (img == MessageBoxImage.Asterisk)
          icon = System.Drawing.SystemIcons.Asterisk;
        else if (img == MessageBoxImage.Exclamation)
          icon = System.Drawing.SystemIcons.Exclamation;
        else if (img == MessageBoxImage.Hand)
          icon = System.Drawing.SystemIcons.Hand;
        else if (img == MessageBoxImage.Question)
          icon = System.Drawing.SystemIcons.Question;

        this.imgIcon.Source = Imaging.CreateBitmapSourceFromHIcon(
                        icon.Handle,
                        System.Windows.Int32Rect.Empty,
                        System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());

        icon.Dispose();
      }

      this.IsTimeOver = false;

    }

    private void WindowBase_Loaded(object sender, RoutedEventArgs e)
    {
      // The panel is only non-visible here when the constructor hid it, so a message without
      // countdown texts never starts the timer.
      if ((this.spCountdown).Visibility == Visibility.Visible)
      {
        Counter.Interval = new TimeSpan(0, 0, 1);
        Counter.Tick += Counter_Tick;
        Counter.Start();
      }
    }

    private void Counter_Tick(object sender, EventArgs e)
    {
      if (Count == 0)
      {
        Counter.Stop();

        this.IsTimeOver = true;

        this.Close();
      }

      Count -= 1;

      (this.txtCountDownNum).Text = Count.ToString();
    }

    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
      Counter.Stop();

      this.IsTimeOver = false;

      this.Close();
    }

    private void WindowBase_KeyDown(object sender, KeyEventArgs e)
    {
      // Enter and Escape act like OK: they stop the timer and report no timeout.
      if (e.Key == Key.Enter || e.Key == Key.Escape)
      {
        Counter.Stop();

        this.IsTimeOver = false;

        this.Close();
      }
    }
  }

}
