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

        /// <summary>
        /// Blank and init sit apart at 98 and 99, so new app kinds can take 8 upward.
        /// </summary>
        APP_BLANK = 98,
        APP_INIT = 99
    }
}
