/*
 * Dialog that asks for a user ID and password, with an optional proxy title and an optional
 * read-only URL row. OK is enabled only while both fields are non-empty. Escape, Enter or a button
 * sets WindowResult and closes the window, and callers read UserId and Password afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WpfCommonLib;

namespace SecureBrowserUserControl
{
    /// <summary>
    /// AuthInputDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class AuthInputDialog : WindowBase
    {
        /// <summary>
        /// Passes straight through to the PasswordBox, so the value is never copied into a field
        /// here.
        /// </summary>
        public string Password
        {
            get {
                return pwdPwd.Password;
            }
            set {
                pwdPwd.Password = value;
            }
        }

        public string UserId
        {
            get {
                return txtUser.Text;
            }
            set {
                txtUser.Text = value;
            }
        }

        public bool IsForceCancel { get; set; }

        public AuthInputDialog(bool isProxy = false)
        {
            InitializeComponent();
            // Disabled at start because both inputs begin empty, and the two change handlers below
            // enable it.
            this.btnOk.IsEnabled = false;
            this.IsForceCancel = false;
            if (isProxy)
            {
                this.Title = Properties.Resources.dlgProxyAuthInput;
            }
        }

        void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // A sender that is null, is not a Button, or is any other button counts as Cancel.
            if (btn != null && btn.Name == btnOk.Name)
            {
                // ＯＫが押された時に処理
                this.WindowResult = true;
                base.Close();
            }
            else
            {
                // そうでないときはキャンセルが押されたものとして処理
                this.WindowResult = false;
                base.Close();
            }
        }

        private void txtUser_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Both handlers apply the same rule because either input can change. For example, user
            // "a" with an empty password leaves OK disabled.
            this.btnOk.IsEnabled = (this.txtUser.Text.Length > 0 && this.pwdPwd.Password.Length > 0) ? true : false;
        }

        private void pwdPwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            this.btnOk.IsEnabled = (this.txtUser.Text.Length > 0 && this.pwdPwd.Password.Length > 0) ? true : false;
        }

        private void WindowBase_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape always cancels. Return closes with true only while OK is enabled, so Enter
            // with a blank field does nothing.
            if (e.Key == Key.Escape)
            {
                // エスケープキー押下時はキャンセルとして処理
                this.WindowResult = false;
                base.Close();
            }
            else if (this.btnOk.IsEnabled && e.Key == Key.Return)
            {
                // エンターキー押下かつＯＫボタンが使用可能の時はＯＫとして処理
                this.WindowResult = true;
                base.Close();
            }
        }

        public void SetUrl(string url)
        {
            this.txtUrl.Text = url;
            this.txtUrl.ToolTip = url;
            this.lblUrl.Visibility = Visibility.Visible;
            this.txtUrl.Visibility = Visibility.Visible;
            // Each call makes the window 40 taller and 100 wider, so calling this twice grows it
            // twice.
            this.Height += 40;
            this.Width += 100;
        }
    }
}
