/*
 * Carries the FileZen entry of the search bar: an app name, an http scheme and a list of server
 * entries that the menu click hands on. AppMenuClick wraps the same DataList instance in a
 * FileZenAppEventArgs and passes it to the base handler. Init restores the constructor's values.
 */
using System.Collections.Generic;
using System.Windows;
using WpfCommonLib;

namespace SecureBrowserUserControl
{
    /// <summary>
    /// FileZenアプリケーションビューモデル(検索バー用)
    /// </summary>
    public class FileZenAppViewModel: OriginalApplicationViewModelBase
    {
        /// <summary>
        /// プロジェクト一覧
        /// </summary>
        public List<ApplicationServerInfo> DataList { get; set; }

        public string Project { get; set; }

        /// <summary>
        /// フォルダ名
        /// </summary>
        public string Folder { get; set; }

        /// <summary>
        /// メニューラベル名
        /// </summary>
        public string MenuLabel { get; set; }        

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public FileZenAppViewModel()
        {
            AppName = "FileZen";
            Scheme = "http";
            DataList = new List<ApplicationServerInfo>();
        }

        /// <summary>
        /// メニュークリックイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void AppMenuClick(object sender, RoutedEventArgs e)
        {
            // The event args hold a reference to DataList, not a copy, so a later Init that clears
            // the list also empties what receivers of this event see.
            base.AppMenuClick(sender, new FileZenAppEventArgs(DataList));
        }

        /// <summary>
        /// クリア処理
        /// </summary>
        public override void Init()
        {
            base.Init();
            AppName = "FileZen";
            Scheme = "http";
            // Clear keeps the same list instance, so any earlier reference to DataList stays valid
            // but becomes empty.
            DataList.Clear();
        }
    }

    /// <summary>
    /// FileZenAppEventArgsクラス（イベント引数）
    /// </summary>
    public class FileZenAppEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// FileZenデータリスト
        /// </summary>
        public List<ApplicationServerInfo> DataList { get; set; }
        /// <summary>
        /// コンストラクタ
        /// </summary>        
        /// <param name="dataList">FileZenデータ</param>
        public FileZenAppEventArgs(List<ApplicationServerInfo> dataList)
        {
            DataList = dataList;
        }
    }
}
