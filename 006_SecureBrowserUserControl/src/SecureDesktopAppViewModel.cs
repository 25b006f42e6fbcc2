/*
 * Holds the menu state for the SecureDesktop application: a fixed app name and scheme, a list of
 * ApplicationServerInfo entries, an existence flag and a command string. Clicking the menu hands
 * the list to the base class inside a SecureDesktopAppEventArgs. Init runs the base reset, then
 * restores every field the constructor sets.
 */
using System.Collections.Generic;
using System.Windows;

namespace SecureBrowserUserControl
{
    public class SecureDesktopAppViewModel : OriginalApplicationViewModelBase
    {
        public List<ApplicationServerInfo> DataList { get; set; }
        public bool IsAppExist { get; set; }
        public string CommandString { get; set; } //2015.11.09 add 文字列連結コマンド保持用
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public SecureDesktopAppViewModel()
        {
            this.AppName = "SecureDesktop";
            this.Scheme = "ssg+splashtop"; // 決め打ち修正

            this.DataList = new List<ApplicationServerInfo>();
            this.IsAppExist = false;
            this.CommandString = ""; //2015.11.09 add 文字列連結コマンド保持用
        }

        /// <summary>
        /// アプリメニュー押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public override void AppMenuClick(object sender, RoutedEventArgs e)
        {
            // The event args get this same list instance, not a copy, so later additions or an
            // Init clear are seen through them too.
            base.AppMenuClick(sender, new SecureDesktopAppEventArgs(this.DataList));
        }

        public override void Init()
        {
            base.Init();

            // Set after base.Init, so these values stand whatever the base reset does to them.
            this.AppName = "SecureDesktop";
            this.Scheme = "ssg+splashtop"; // 決め打ち修正

            this.DataList.Clear();
            this.IsAppExist = false;
            this.CommandString = ""; //2015.11.09 add 文字列連結コマンド保持用
        }
    }

    public class SecureDesktopAppEventArgs : RoutedEventArgs
    {
        public List<ApplicationServerInfo> DataList { get; set; }

        public SecureDesktopAppEventArgs(List<ApplicationServerInfo> dataList)
        {
            this.DataList = dataList;
        }
    }
}
