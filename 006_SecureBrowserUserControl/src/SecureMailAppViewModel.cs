/*
 * Holds the menu state for the SecureMail application: a fixed app name, the https scheme and a
 * list of ApplicationServerInfo entries. Clicking the menu passes that list to the base class in a
 * SecureMailAppEventArgs. Init resets the base, then restores the name and scheme and empties the
 * list.
 */
using System.Collections.Generic;
using System.Windows;

namespace SecureBrowserUserControl
{
    public class SecureMailAppViewModel : OriginalApplicationViewModelBase
    {
        public List<ApplicationServerInfo> DataList { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SecureMailAppViewModel()
        {
            this.AppName = "SecureMail"; // ハードコーディング修正
            this.Scheme = "https";

            this.DataList = new List<ApplicationServerInfo>();
        }

        /// <summary>
        /// アプリメニュー押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void AppMenuClick(object sender, RoutedEventArgs e)
        {
            // The args carry the list itself, not a copy, so Init's Clear also empties the list
            // that earlier args refer to.
            base.AppMenuClick(sender, new SecureMailAppEventArgs(this.DataList));
        }

        public override void Init()
        {
            base.Init();
            // Set after base.Init, so these values stand whatever the base reset does.
            this.AppName = "SecureMail"; // ハードコーディング
            this.Scheme = "https";
            this.DataList.Clear();
        }
    }

    public class SecureMailAppEventArgs : RoutedEventArgs
    {
        public List<ApplicationServerInfo> DataList { get; set; }

        public SecureMailAppEventArgs(List<ApplicationServerInfo> dataList)
        {
            this.DataList = dataList;
        }
    }
}
