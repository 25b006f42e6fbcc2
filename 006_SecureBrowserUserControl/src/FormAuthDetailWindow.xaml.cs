/*
 * A small dialog where the OK button or Enter sets WindowResult to true and closes, and Escape
 * sets it to false and closes. The file also defines event data that carries the URL list affected
 * by a removal.
 */
using System;
using System.Windows;
using System.Windows.Input;
using WpfCommonLib;

namespace SecureBrowserUserControl
{
    /// <summary>
    /// FormAuthDetailWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class FormAuthDetailWindow : WindowBase
    {
        public FormAuthDetailWindow() : base()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.OkProc();
        }

        /// <summary>
        /// Keys other than Escape and Enter are ignored, so the window stays open.
        /// </summary>
        private void WindowBase_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.CancelProc();
            }
            else if (e.Key == Key.Enter)
            {
                this.OkProc();
            }
        }

        /// <summary>
        /// OKボタン実行
        /// </summary>
        private void OkProc()
        {
            this.WindowResult = true;
            this.Close();
        }

        /// <summary>
        /// Cancelボタン押下処理
        /// </summary>
        private void CancelProc()
        {
            this.WindowResult = false;
            this.Close();
        }

    }

    /// <summary>
    /// ファームオート情報削除したことを表すイベントデータクラス
    /// </summary>
    public class FormAuthRemovedEventArgs : EventArgs
    {
        /// <summary>
        /// 削除または追加対称となったURLリスト
        /// </summary>
        public System.Collections.Generic.List<string> UrlList { set; get; }

        /// <summary>
        /// The parameterless constructor starts with an empty list, so UrlList is not null until
        /// someone assigns it.
        /// </summary>
        public FormAuthRemovedEventArgs()
        {
            this.UrlList = new System.Collections.Generic.List<string>();
        }

        /// <summary>
        /// Keeps the caller's list reference, so later changes to that list are seen through
        /// UrlList.
        /// </summary>
        public FormAuthRemovedEventArgs(System.Collections.Generic.List<string> urlList)
        {
            this.UrlList = urlList;
        }
        
    }
}
