/*
 * Numbers the app kinds the control can show, keeping 98 and 99 apart from the 0 to 7 app range.
 */
namespace SecureBrowserUserControl
{
    public enum AppType
    {
        APP_HOME = 0,
        APP_BROWSER = 1,
        APP_MAIL = 2,
        APP_FILER = 3,
        APP_EDIT_BOOKMARK = 4,
        APP_HISTORY = 5,
        APP_VIEWER = 6,
        APP_QUICK_ACCESS = 7,

        APP_BLANK = 98,
        APP_INIT = 99,

        /// <summary>
        /// Names the apps use for the values above.
        /// </summary>
        Browser = APP_BROWSER, WebBrowser = APP_BROWSER, Web = APP_BROWSER, web = APP_BROWSER,
        /// <summary>
        /// Each alias shares its target's number, so Enum.Parse, which is case-sensitive by
        /// default, needs both "Web" and "web".
        /// </summary>
        Windows = APP_BROWSER, Pdf = APP_BROWSER,
        History = APP_HISTORY,
        FileView = APP_VIEWER, FileViewer = APP_VIEWER, file_viewer = APP_VIEWER,
        Placeholder = APP_BLANK, BLANK = APP_BLANK
    }
}
