/*
 * Lets XAML turn a window's minimize box, maximize box and system menu on or off through an
 * attached property. The change callback applies the value at once to a loaded Window, or waits
 * for its Loaded event otherwise. Applying it reads the native style through user32, sets or
 * clears the three bits, and writes the style back only when it differs.
 */
using System;
using System.Windows;
using System.Windows.Interop;

namespace WpfCommonLib
{
    /// タイトルバーの「最小化」「最大化」「コントロールメニュー」ボタンの有効/無効を
    /// XAML 側から制御するためのヘルパークラス。
    /// ウィンドウのスタイルを直接書き換えることで実現している。
    public static class CaptionBoxesHelper
    {
        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "GetWindowLong")]
        private static extern uint GetWindowLong(IntPtr hWnd, int index);

        [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "SetWindowLong")]
        private static extern uint SetWindowLong(IntPtr hWnd, int index, uint dwLong);

        /// <summary>
        /// Defaults to None; the callback runs only on a change, so a window that never sets the
        /// property keeps its native style.
        /// </summary>
        public static readonly DependencyProperty ControlBoxesProperty = DependencyProperty.RegisterAttached("ControlBoxes", typeof(ControlBoxes), typeof(CaptionBoxesHelper), new PropertyMetadata(ControlBoxes.None, new PropertyChangedCallback(controlBoxesChanged)));

        public static void SetControlBoxes(DependencyObject dp, ControlBoxes value)
        {
            dp.SetValue(ControlBoxesProperty, value);
        }

        public static ControlBoxes GetControlBoxes(DependencyObject dp)
        {
            return (ControlBoxes)dp.GetValue(ControlBoxesProperty);
        }

        private static void controlBoxesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (!(o is Window window)) return;

            var cb = (ControlBoxes)e.NewValue;
            // Before loading there is no native handle to restyle, so the update waits for Loaded;
            // each change made before then adds another handler, and they run in order, so the
            // last value is applied last.
            if (!window.IsLoaded)
                window.Loaded += (sender, ea) => updateStyleOfWindow(cb, window);
            else
                updateStyleOfWindow(cb, window);
        }

        private static void updateStyleOfWindow(ControlBoxes cb, Window window)
        {
            // A window not backed by an HwndSource yields null here and is left unchanged.
            var hwndSource = PresentationSource.FromVisual(window) as HwndSource;
            if (!(hwndSource is null))
            {
                var hWnd = hwndSource.Handle;
                var oldFlags = GetWindowLong(hWnd, GWL_STYLE);
                var newFlags = updateFlags(cb, oldFlags);
                if (oldFlags != newFlags) SetWindowLong(hWnd, GWL_STYLE, newFlags);
            }
        }

        /// <summary>
        /// Each flag present in cb sets its style bit and each absent flag clears it, so the three
        /// bits always mirror cb; e.g. cb = Minimize on a style with all three bits leaves only
        /// WS_MINIMIZEBOX, other style bits untouched.
        /// </summary>
        private static uint updateFlags(ControlBoxes cb, uint flags)
        {
            if (cb.HasFlag(ControlBoxes.Minimize))
                flags |= WS_MINIMIZEBOX;
            else
                flags &= ~WS_MINIMIZEBOX;

            if (cb.HasFlag(ControlBoxes.Maximize))
                flags |= WS_MAXIMIZEBOX;
            else
                flags &= ~WS_MAXIMIZEBOX;

            if (cb.HasFlag(ControlBoxes.Control))
                flags |= WS_SYSMENU;
            else
                flags &= ~WS_SYSMENU;

            return flags;
        }

        #region Win32 const
        private const uint WS_SYSMENU = 0x00080000;
        private const uint WS_MINIMIZEBOX = 0x00020000;
        private const uint WS_MAXIMIZEBOX = 0x00010000;

        private const int GWL_STYLE = -16;
        #endregion
    }
}
