/*
 * Dialog for entering a password, in one of three modes chosen by the constructor: a plain
 * password (parameterless constructor), entering the master password, or creating a new master
 * password with a confirmation field. The PasswordChanged handler enables OK by a minimum length
 * that depends on the mode. OkProc, reached by the OK button or Enter, checks the confirmation in
 * the create mode, sets WindowResult and closes. In the master input mode a clear button can end
 * the dialog instead, with IsClearExcec set so the caller can tell it apart from OK.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SecureBrowserUserControl.Properties;
using WpfCommonLib;

namespace SecureBrowserUserControl
{
    /// <summary>
    /// PasswordInputDialog.xaml の相互作用ロジック
    /// </summary>
    public partial class PasswordInputDialog : WindowBase
    {
        /// <summary>
        /// グローバル設定情報
        /// </summary>
        private readonly GrobalSettingInfo GrobalInfo = GrobalSettingInfo.GetInstance();

        /// <summary>
        /// パスワード
        /// </summary>
        public string Password 
        {
            get
            {
                return this.pwdPwd.Password;
            }
            set
            {
                this.pwdPwd.Password = value;
            }
        }

        /// <summary>
        /// クリア処理実行判断
        /// </summary>
        public bool IsClearExcec { get; set; } = false;
        /// <summary>
        /// Masterパスワード
        /// </summary>
        private bool IsMaster = false;
        /// <summary>
        /// Masterパスワードの新規作成
        /// </summary>
        private bool IsMasterNew = false;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PasswordInputDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PasswordInputDialog(bool isMasterNew)
        {
            InitializeComponent();

            // Any call to this constructor marks the dialog as a master password dialog;
            // isMasterNew only picks between creating and entering it.
            this.IsMaster = true;
            this.IsMasterNew = isMasterNew;

            // Creating a master password shows the confirmation label and box, and the window is
            // made taller to fit them.
            if (isMasterNew)
            {
                //コントロール類の縦位置間を調整する
                this.Height = 190;
                this.Title = Properties.Resources.titleNewMaster;
                lblFileName.Content =Properties.Resources.lblNewMaster;
                lblComfPwd.Content = Properties.Resources.lblComfirmMaster;
                pwdComfPwd.Visibility = Visibility.Visible;
                lblComfPwd.Visibility = Visibility.Visible;
            }
            else
            {
                // Entering an existing master password shows the clear button instead, which the
                // other modes keep hidden.
                this.Title = Properties.Resources.titleInputMaster;
                lblFileName.Content = Properties.Resources.lblInputMaster;
                btnClear.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// OKボタン押下
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            this.OkProc();
        }

        /// <summary>
        /// パスワード入力欄 keyDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pwdPwd_KeyDown(object sender, KeyEventArgs e)
        {
            // In create mode Enter moves on to the confirmation box; otherwise Enter acts like OK.
            if (e.Key == Key.Return)
            {
                if (this.IsMasterNew)
                {
                    this.pwdComfPwd.Focus();
                }
                else
                {
                    this.OkProc();
                }
            }
        }

        /// <summary>
        /// ロードイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WindowBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Master dialogs start empty, so only the plain password mode preselects a prefilled
            // password, which lets typing replace it.
            if (this.IsMaster)
            {
                return;
            }

            // フォーム認証用パスワード入力ダイアログでパスワードが既に入っている場合はパスワードを選択する。
            if (!string.IsNullOrEmpty(this.pwdPwd.Password))
            {
                this.pwdPwd.SelectAll();
            }
        }

        /// <summary>
        /// 確認パスワード入力欄 keyDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PwdComfPwd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.OkProc();
            }
        }

        /// <summary>
        /// Okボタン押下
        /// </summary>
        private void OkProc()
        {
            // Enter reaches OkProc without using the button, so the button's enabled state is
            // checked here to keep the same length rule.
            if (this.btnOK.IsEnabled)
            {
                // In create mode both boxes must match; on a mismatch the error label takes the
                // place of the confirmation label and the confirmation text is selected for
                // retyping.
                if (this.IsMaster && IsMasterNew)
                {
                    this.lblComfPwdError.Visibility = Visibility.Hidden;
                    this.lblComfPwd.Visibility = Visibility.Visible;
                    //確認用パスワードが一致しているか確認する
                    if (string.Compare(this.pwdPwd.Password, this.pwdComfPwd.Password) != 0)
                    {
                        this.lblComfPwd.Visibility = Visibility.Hidden;
                        this.lblComfPwdError.Visibility = Visibility.Visible;
                        this.pwdComfPwd.Focus();
                        this.pwdComfPwd.SelectAll();
                        return;
                    }
                }

                // WindowResult true with IsClearExcec still false means OK was chosen.
                this.WindowResult = true;
                this.Close();
            }
        }

        private void PwdPwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Length greater than 3 means at least 4 characters: for example, "abcd" in both boxes
            // enables OK, and "abc" in either one does not.
            if (this.IsMasterNew)
            {
                // マスター、新規作成ならパスワード、確認パスワード4文字以上を有効
                this.btnOK.IsEnabled = (this.pwdPwd.Password.Length > 3 && this.pwdComfPwd.Password.Length > 3);
            }
            else if (this.IsMaster)
            {
                // マスターなら4文字以上
                this.btnOK.IsEnabled = (this.pwdPwd.Password.Length > 3);
            }
            else
            {
                // In the plain password mode any non-empty password enables OK.
                this.btnOK.IsEnabled = (this.pwdPwd.Password.Length > 0);
            }
        }

        /// <summary>
        /// クリアボタン押下
        /// </summary>
        /// <param name="sender">イベント送信元</param>
        /// <param name="e">イベント情報</param>
        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            // After the confirmation, the dialog closes with both IsClearExcec and WindowResult
            // set to true.
            if (System.Windows.MessageBox.Show(this,
                                Properties.Resources.msgClearAuthInfo,
                                GrobalInfo.dlgComTitle,
                                MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
            {
                this.IsClearExcec = true;
                this.WindowResult = true;
                this.Close();
            }
        }
    }
}
