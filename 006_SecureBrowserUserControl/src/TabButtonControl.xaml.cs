/*
 * Provides one tab header in the tab strip and raises TabClose when the user asks to close it. The
 * Favicon, Title, IsSelected and CloseButtonVisibility dependency properties carry its state.
 * Title changes are copied into the tooltip text ttpTitle, and CloseButtonVisibility changes go to
 * btnClose. TabClose fires on a close-button click, or on a press and release pair. That pair is
 * either left-button on the close image or middle-button on the whole control. Both pairs share
 * downSender, so the release must come from the element that took the press.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WpfCommonLib;

namespace SecureBrowserUserControl
{
    /// <summary>
    /// TabButtonControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TabButtonControl : UserControl
    {
        /// <summary>
        /// Raised with this control as sender; the owning list control handles it by closing this
        /// tab.
        /// </summary>
        public event EventHandler<EventArgs> TabClose;

        /// <summary>
        /// Element that received the last qualifying press; a release only closes the tab when its
        /// sender is this same object.
        /// </summary>
        private object downSender;

        protected virtual void OnTabClose(EventArgs e)
        {
            // Reading the delegate into a local means one snapshot is both checked and invoked.
            EventHandler<EventArgs> handler = TabClose;
            handler?.Invoke(this, e);
        }

        #region Define

        public static readonly DependencyProperty FaviconProperty =
            DependencyProperty.Register("Favicon", typeof(ImageSource), typeof(TabButtonControl),
                new FrameworkPropertyMetadata(null));

        public ImageSource Favicon
        {
            set { SetValue(FaviconProperty, value); }
            get { return (ImageSource)GetValue(FaviconProperty); }
        }

        /// <summary>
        /// The default title comes from the global tabDefault setting, read when the type's static
        /// fields initialise; the callback keeps the tooltip in step with later values.
        /// </summary>
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(TabButtonControl),
                new FrameworkPropertyMetadata(GrobalSettingInfo.GetInstance().tabDefault, new PropertyChangedCallback(OnTitleChanged)));

        public string Title
        {
            set { SetValue(TitleProperty, value); }
            get { return (string)GetValue(TitleProperty); }
        }
        /// <summary>
        /// 文字列変更時
        /// </summary>
        private static void OnTitleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            // Non-tab objects are ignored; for a tab, titles starting with the ieframe resource
            // prefix leave the tooltip as it was.
            var win = obj as TabButtonControl;
            if (win != null)
            {
                // インターネットオプションありの画面の場合はダイアログのタイトルで上書きしない
                if (!e.NewValue.ToString().StartsWith("res://ieframe.dll"))
                    win.ttpTitle.Text = e.NewValue.ToString();
            }
        }

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(TabButtonControl),
                new FrameworkPropertyMetadata(false));

        public bool IsSelected
        {
            set { SetValue(IsSelectedProperty, value); }
            get { return (bool)GetValue(IsSelectedProperty); }
        }

        public static readonly DependencyProperty CloseButtonVisibilityProperty =
            DependencyProperty.Register("CloseButtonVisibility", typeof(Visibility),
            typeof(TabButtonControl), new FrameworkPropertyMetadata(Visibility.Visible, OnCloseButtonVisibilityChanged));

        public Visibility CloseButtonVisibility
        {
            set { SetValue(CloseButtonVisibilityProperty, value); }
            get { return (Visibility)GetValue(CloseButtonVisibilityProperty); }
        }

        private static void OnCloseButtonVisibilityChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var win = obj as TabButtonControl;
            if (win != null)
            {
                // The close button follows the property value directly, so Collapsed or Hidden
                // hides it.
                win.btnClose.Visibility = (Visibility)e.NewValue;
            }
        }

        #endregion

        public TabButtonControl()
        {
            InitializeComponent();
            // Assigned here because the change callback does not run for the property's default
            // value, so the tooltip would otherwise stay empty.
            ttpTitle.Text = GrobalSettingInfo.GetInstance().tabDefault;
        }

        private void btnCloseTab_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                this.downSender = sender;
        }

        private void btnCloseTab_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            // Closing only when press and release hit the same sender means that pressing on the
            // close image and releasing elsewhere does nothing.
            if (e.LeftButton == MouseButtonState.Released && sender == this.downSender)
            {
                OnTabClose(new EventArgs());
            }
        }

        private void control_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.MiddleButton == MouseButtonState.Pressed)
                this.downSender = sender;
        }

        private void control_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.MiddleButton == MouseButtonState.Released && sender == this.downSender)
            {
                OnTabClose(new EventArgs());
            }
            // Cleared on every mouse-up this handler receives, so a later release without a new
            // press cannot match an old one.
            this.downSender = null;
        }

        private void imgIconHide_SourceUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // A click on btnClose closes the tab without any press and release pairing.
            OnTabClose(new EventArgs());
        }
    }
}
