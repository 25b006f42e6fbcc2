/*
 * Backs a dialog for entering a server alias, address and port. Enter and Escape from
 * WindowKeyDown, or the OK and Cancel buttons, route to OkProc or CancelProc. OkProc clears any
 * shown error and runs CheckInput. If CheckInput returns text, OkProc shows it through IsError and
 * ErrorMessage; otherwise it closes the dialog with a true result. CheckInput validates the fields
 * in a fixed order, joins its messages with newlines and raises RequestControlFocus for the first
 * failing text box.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SecureBrowserUserControl;
using WpfCommonLib;
using FenvaNia.Properties;

namespace FenvaNia
{
    public class SSBProAddServerWindowViewModel : ViewModelBase, IRequestControlFocusViewModel
    {
        public event EventHandler<RequestControlFocusEventArgs> RequestControlFocus;
        /// <summary>
        /// Shared settings singleton; CheckInput reads the SSG directory path and the
        /// invalid-character table from it to size the alias's file path.
        /// </summary>
        GrobalSettingInfo GrobalInfo = GrobalSettingInfo.GetInstance();

        /// <summary>
        /// An empty or null port falls back to the configured secure proxy port. With Index at -1,
        /// any listed entry with the same alias counts as a duplicate unless that entry's own Index
        /// is also -1.
        /// </summary>
        public SSBProAddServerWindowViewModel(string addr, string port, string arias)
        {
            ServerArias = arias;
            ServerAddress = addr;
            if (string.IsNullOrEmpty(port))
            {
                ServerPort = Settings.Default.SecureProxyPort;
            }
            else
            {
                ServerPort = port;
            }
            Index = -1;
        }

        #region プロパティ

        public ObservableCollection<SSGConfig> SsgConfigList { get; set; }
        public int Index { get; set; }

        string _ServerAddress;
        public string ServerAddress
        {
            get { return _ServerAddress; }
            set
            {
                // The comparison uses the untrimmed value, so assigning "host " over "host" still
                // stores "host" and raises PropertyChanged.
                if (_ServerAddress != value)
                {
                    _ServerAddress = value?.Trim();
                    OnPropertyChanged("ServerAddress");
                }
            }
        }

        string _ServerPort;
        public string ServerPort
        {
            get { return _ServerPort; }
            set
            {
                if (_ServerPort != value)
                {
                    _ServerPort = value?.Trim();
                    OnPropertyChanged("ServerPort");
                }
            }
        }

        string _ServerArias;
        public string ServerArias
        {
            get { return _ServerArias; }
            set
            {
                if (_ServerArias != value)
                {
                    // Unlike address and port, the alias is stored untrimmed, so the duplicate
                    // check compares it exactly as typed.
                    _ServerArias = value;
                    OnPropertyChanged("ServerArias");
                }
            }
        }

        bool _IsError = false;
        /// <summary>エラー表示中かどうかを表すフラグを取得／設定します。</summary>
        public bool IsError
        {
            get
            {
                return _IsError;
            }
            set
            {
                // Clearing the flag also empties the message. The change notification is raised
                // even when the flag keeps its value.
                if (!value)
                {
                    ErrorMessage = "";
                }

                _IsError = value;

                OnPropertyChanged("IsError");
            }
        }

        string _ErrorMessage = "";
        public string ErrorMessage
        {
            get
            {
                return _ErrorMessage;
            }
            set
            {
                if (_ErrorMessage != value)
                {
                    _ErrorMessage = value;
                    OnPropertyChanged("ErrorMessage");
                }
            }
        }
        #endregion

        public void WindowKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                OkProc();
            }
            else if (e.Key == Key.Escape)
            {
                CancelProc();
            }
        }

        public void OkClick(object sender, RoutedEventArgs e)
        {
            OkProc();
        }

        void OkProc()
        {
            // Reset first so a message from an earlier attempt does not stay on screen when this
            // attempt passes.
            IsError = false;
            string errMsg = CheckInput();
            if (!string.IsNullOrEmpty(errMsg))
            {
                IsError = true;
                ErrorMessage = errMsg;
            }
            else
            {
                // True reports that the dialog was accepted with valid input.
                OnRequestClose(true);
            }
        }

        public void CancelClick(object sender, RoutedEventArgs e)
        {
            CancelProc();
        }

        void CancelProc()
        {
            IsError = false;
            OnRequestClose(false);
        }

        private string CheckInput()
        {
            // When every check passes these stay null and -1, and the focus request at the end is
            // still raised with them.
            Type type = null;
            int index = -1;

            // Only the first failing field sets the focus target, checked in the order alias (0),
            // address (1), port (2).
            bool hasFindFocus = false;
            long port = -1;
            System.Text.StringBuilder stb = new System.Text.StringBuilder();

            if (string.IsNullOrWhiteSpace(ServerArias))
            {
                stb.Append(Resources.dlgAccessPointError);
                type = typeof(ClearButtonTextBox);
                index = 0;
                hasFindFocus = true;
            }
            else
            {
                // The alias, after invalid file-name characters are replaced, becomes a file name
                // under the SSG directory. For example, a 150-character directory plus a separator
                // plus a 50-character alias gives 201 characters, which is rejected.
                string ssgDirPath = System.IO.Path.Combine(GrobalInfo.SsgDirPath, SysUtil.ReplaceChars(ServerArias, GrobalInfo.InvalidFileCharDic)) ;
                //ファイル名チェック
                if (ssgDirPath.Length > 200)
                {
                    stb.Append(Resources.dlgAccessPointTooLong);
                    type = typeof(ClearButtonTextBox);
                    index = 0;
                    hasFindFocus = true;
                }
            }

            if (string.IsNullOrWhiteSpace(ServerAddress))
            {
                if (stb.Length > 0)
                {
                    stb.Append(Environment.NewLine);
                }
                stb.Append(Resources.dlgServerError);
                if (!hasFindFocus)
                {
                    type = typeof(ClearButtonTextBox);
                    index = 1;
                    hasFindFocus = true;
                }
            }

            if (string.IsNullOrWhiteSpace(ServerPort))
            {
                if (stb.Length > 0)
                {
                    stb.Append(Environment.NewLine);
                }
                stb.Append(Resources.dlgPortError);
                if (!hasFindFocus)
                {
                    type = typeof(ClearButtonTextBox);
                    index = 2;
                    hasFindFocus = true;
                }
            }
            else if (!long.TryParse(ServerPort, out port) || port <= 0 || port > 65535)
            {
                if (stb.Length > 0)
                {
                    stb.Append(Environment.NewLine);
                }
                // The port must parse as a whole number from 1 to 65535. For example, "8080"
                // passes, while "0", "70000" and "80a" get this message.
                stb.Append(Resources.dlgPortErr);
                if (!hasFindFocus)
                {
                    type = typeof(ClearButtonTextBox);
                    index = 2;
                    hasFindFocus = true;
                }
            }
            if (string.IsNullOrEmpty(stb.ToString()))
            {
                // The duplicate check runs only when all field checks passed, and it reads
                // SsgConfigList, which the caller must have assigned. A matching alias is allowed
                // when it belongs to the entry whose Index equals this dialog's Index, so an
                // edited entry does not clash with itself.
                SSGConfig item = SsgConfigList.FirstOrDefault(p => p.ServerAlias == ServerArias);
                if (item != null && item.Index != Index)
                {
                    stb.Append(Resources.envAccessPointAlreadyExixts);
                    if (!hasFindFocus)
                    {
                        type = typeof(ClearButtonTextBox);
                        index = 0;
                        hasFindFocus = true;
                    }
                }
            }

            // Raised on every check, so the view moves focus to the first failing text box,
            // identified by control type and index.
            OnRequestControlFocus(type, index);
            return stb.ToString();
        }

        protected void OnRequestControlFocus(Type type)
        {
            if (RequestControlFocus != null)
            {
                RequestControlFocus(this, new RequestControlFocusEventArgs(type));
            }
        }

        /// <summary>
        /// Does nothing when no view has subscribed.
        /// </summary>
        protected void OnRequestControlFocus(Type type, int idx)
        {
            if (RequestControlFocus != null)
            {
                RequestControlFocus(this, new RequestControlFocusEventArgs(type, idx));
            }
        }
    }
}
