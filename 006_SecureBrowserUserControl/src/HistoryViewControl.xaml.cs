using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SecureBrowserUserControl
{
    /// <summary>
    /// HistoryViewControl.xaml の相互作用ロジック
    /// </summary>
    public partial class HistoryViewControl : AppContainerBase
    {
        /// <summary>
        /// 足コンストラクタ
        /// </summary>
        public HistoryViewControl()
        {
            InitializeComponent();
            this.AppTye = AppType.APP_HISTORY;
        }

        /// <summary>
        /// ロードイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AppContainerBase_Loaded(object sender, RoutedEventArgs e)
        {
            // リソースからコンテキストメニュー取得
            var menu = this.FindResource("textBlockMenu") as ContextMenu;
            if ( menu != null ){
                // A ContextMenu is not part of the visual tree and does not inherit DataContext.
                // The shared menu resource is given this control's DataContext here so its
                // bindings resolve.
                menu.DataContext = this.DataContext;
            }
            this.dgHistory.Focus();
        }

        // The row titles, the context menu and the keys go to the view model, which opens the
        // entries and sets the status text.
        private HistoryViewViewModel ViewModel => DataContext as HistoryViewViewModel;

        private void TitleMouseLeftButtonDown(object sender, MouseButtonEventArgs e) => ViewModel?.TitleMouseLeftButtonDown(sender, e);

        private void TitleMouseLeftButtonUp(object sender, MouseButtonEventArgs e) => ViewModel?.TitleMouseLeftButtonUp(sender, e);

        private void TitleMouseEnter(object sender, MouseEventArgs e) => ViewModel?.TitleMouseEnter(sender, e);

        private void TitleMouseLeave(object sender, MouseEventArgs e) => ViewModel?.TitleMouseLeave(sender, e);

        private void HistoryViewKeyDown(object sender, KeyEventArgs e) => ViewModel?.HistoryViewKeyDown(sender, e);

        private void OpenNewTabClick(object sender, RoutedEventArgs e) => ViewModel?.OpenNewTabClick(sender, e);

        private void OpenNewWindowClick(object sender, RoutedEventArgs e) => ViewModel?.OpenNewWindowClick(sender, e);

        private void CopyUrlClick(object sender, RoutedEventArgs e) => ViewModel?.CopyUrlClick(sender, e);

        /// <summary>
        /// 画面更新
        /// </summary>
        public override void GoRefresh()
        {
            base.GoRefresh();
            // ViewModel取得
            var vm = this.DataContext as HistoryViewViewModel;
            if ( vm != null ){
                vm.SetViewHistoryData();
            }
        }

        /// <summary>
        /// 現在のURLを取得
        /// </summary>
        /// <returns></returns>
        public override string GetLocationUrl()
        {
            // A fixed name, not a web address, is returned as this view's location.
            return "history";
        }

        /// <summary>
        /// アプリケーションウィンドウ遷移
        /// </summary>
        /// <param name="url"></param>
        public override void NavigateUrl(string url)
        {
            // ViewModel取得
            var vm = this.DataContext as HistoryViewViewModel;
            if ( vm != null ){
                // OpenNewWebpage takes a TreeDataViewModel, so the URL is carried in its ItemUrl.
                WpfCommonLib.TreeDataViewModel tdvm = new WpfCommonLib.TreeDataViewModel();
                tdvm.ItemUrl = url;
                vm.OpenNewWebpage(tdvm);
            }
        }

        /// <summary>
        /// ブックマークタイトルのコンテキストメニューClickイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void title_ContextMenuOpening( object sender, ContextMenuEventArgs e )
        {
            // sender:TextBlock
            var tb = sender as TextBlock;
            if ( tb != null )
            {
                // All rows share one menu resource, so "open in new window" (index 1, following the
                // XAML order) is re-enabled on every opening before the check below may disable it again.
                var cm = tb.ContextMenu;
                if ( cm!=null )
                {
                    // メニュー：新しいウィンドウで開く をEnableにする
                    var mi0 = cm.Items[1] as MenuItem;
                    if ( mi0 != null ){
                        mi0.IsEnabled = true;
                    }
                }

                var path = tb.Tag as string;
                // Tag holds the row's URL. The item stays enabled when the URL cannot be parsed, and
                // is disabled when its local path contains the quick access directory path.
                if ( Uri.TryCreate( path, UriKind.RelativeOrAbsolute, out Uri uri ) )
                {
                    if (uri.IsAbsoluteUri && uri.LocalPath != null && uri.LocalPath.Contains( WpfCommonLib.GrobalSettingInfo.GetInstance().QuickAccessDirPath ))
                    {
                        if ( cm != null )
                        {
                            // メニュー：新しいウィンドウで開く をDisableにする
                            var mi0 = cm.Items[1] as MenuItem;
                            if ( mi0 != null ){
                                mi0.IsEnabled = false;
                            }
                        }
                    }
                }
            }
        }
    }
}
