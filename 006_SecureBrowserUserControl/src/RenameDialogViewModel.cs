/*
 * Backs a dialog for naming a file or folder, with extra ZIP options: a password toggle and a ZIP
 * 2.0 format choice. The constructor that takes a name proposes one not yet present in the
 * download folder by appending a number. The first non-empty name assigned through FileName is
 * remembered in SrcFileName. OK and Enter run OkProc, which trims and checks the name, looks for
 * clashes in DirPath and asks before overwriting, recording the answer in IsOverWrite before
 * closing with true. Cancel and Escape close with false. Message boxes are owned by View, which
 * must be a Window.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;
using WpfCommonLib;

namespace SecureBrowserUserControl
{
    public class RenameDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// DB接続情報(共通設定情報)
        /// </summary>
        private GrobalSettingInfo GlobalInfo = GrobalSettingInfo.GetInstance();

        //ファイル名に使用できない文字
        private char[] InvalidChars = Path.GetInvalidFileNameChars();

        //後端の「.」を削るための文字列
        private char[] TrimChar = new char[] { '.', ' ' };

        #region プロパティ
        private string _FileName = "";
        public string FileName
        {
            get
            {
                return this._FileName;
            }
            set
            {
                // The first non-empty value assigned becomes SrcFileName, and later edits leave it
                // alone. An empty first value does not stick, because the same test runs again on
                // the next assignment.
                if (string.IsNullOrEmpty(this.SrcFileName))
                {
                    this.SrcFileName = value;
                }
                // PropertyChanged is raised only on a real change. SrcFileName is still captured
                // even when the value is unchanged.
                if (this._FileName != value)
                {
                    this._FileName = value;
                    this.OnPropertyChanged("FileName");
                }
            }
        }
        /// <summary>
        /// OkProc compares this with the edited name to detect a change of letter case only.
        /// </summary>
        public string SrcFileName { get; set; }
        /// <summary>
        /// The folder searched for name clashes in OkProc. It is read only when IsValidate and
        /// DuplicateValidate are both true, and Path.Combine throws if it is null at that point.
        /// </summary>
        public string DirPath { get; set; }

        //ZIP新規追加
        private Visibility _CancelBtnVisible;
        public Visibility CancelBtnVisible
        {
            get
            {
                return this._CancelBtnVisible;
            }
            set
            {
                if (this._CancelBtnVisible != value)
                {
                    this._CancelBtnVisible = value;
                    this.OnPropertyChanged("CancelBtnVisible");
                }
            }
        }
        //ZIP用パスワード使用する表示切替
        private Visibility _UsePassVisible = Visibility.Collapsed;
        public Visibility UsePassVisible
        {
            get
            {
                return this._UsePassVisible;
            }
            set
            {
                if (this._UsePassVisible != value)
                {
                    this._UsePassVisible = value;
                    this.OnPropertyChanged("UsePassVisible");
                }
            }
        }
        //モード切替
        private Visibility _PassVisible = Visibility.Collapsed;
        public Visibility PassVisible
        {
            get
            {
                return this._PassVisible;
            }
            set
            {
                if (this._PassVisible != value)
                {
                    this._PassVisible = value;
                    this.OnPropertyChanged("PassVisible");
                }
            }
        }
        //パスワードチェック表示切替
        private bool? _PassChecked = false;
        public bool? PassChecked
        {
            get
            {
                return this._PassChecked;
            }
            set
            {
                if (this._PassChecked != value)
                {
                    this._PassChecked = value;
                    this.OnPropertyChanged("PassChecked");
                    // PassEneble is computed from this flag, so its change is announced as well.
                    this.OnPropertyChanged("PassEneble");
                }
            }
        }
        //パスワード入力可能性切替
        public bool PassEneble
        {
            get
            {
                // Input is enabled when the use-password checkbox is not Visible, or when it is
                // Visible and checked. For example, UsePassVisible Collapsed gives true whatever
                // PassChecked holds.
                return this._UsePassVisible != Visibility.Visible || this._PassChecked == true;
            }
        }
        //ZIP圧縮形式選択機能追加
        //圧縮ファイル形式選択
        private bool? _UseZip20Checked = false;
        public bool? UseZip20Checked
        {
            get
            {
                return this._UseZip20Checked;
            }
            set
            {
                if (this._UseZip20Checked != value)
                {
                    this._UseZip20Checked = value;
                    this.OnPropertyChanged("UseZip20Checked");
                }
            }
        }
        //フォルダーかどうか
        public bool IsDirectory { get; set; }

        //上書きするかどうか
        public bool IsOverWrite { get; set; }

        //バリデートするかどうか
        public bool IsValidate { get; set; }

        //重複チェックするか
        public bool DuplicateValidate { get; set; }

        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public RenameDialogViewModel()
        {
            // Both checks are on by default. The caller can switch either off before the dialog is
            // shown.
            this.IsValidate = true;
            this.DuplicateValidate = true;
        }

        public RenameDialogViewModel(string fileName, bool isDir = false)
        {
            this.IsValidate = true;
            this.DuplicateValidate = true;
            // Decides whether clashes are looked for among folders or among files. Only that one
            // kind is checked here.
            this.IsDirectory = isDir;

            // 名称重複チェック
            string chkPath = Path.Combine(GlobalInfo.DownloadDir, fileName);

            // ファイル名
            var baseName = Path.GetFileNameWithoutExtension(fileName);
            // 拡張子
            var extension = Path.GetExtension(fileName);

            // Counts the numbered attempts. Each clash increments it and rebuilds the name from
            // the unchanged base name and extension, so numbers never pile up: report.txt, then
            // report(1).txt, then report(2).txt.
            int index = 0;

            // Ends at the first candidate that does not exist in GlobalInfo.DownloadDir.
            while (true)
            {
                if (isDir)
                {
                    // フォルダの場合
                    if (!Directory.Exists(chkPath))
                    {
                        break;
                    }
                }
                else
                {
                    // ファイルの場合
                    if (!File.Exists(chkPath))
                    {
                        break;
                    }
                }

                // 名称重複
                // 名称(連番)
                index++;
                // The split is at the last dot even for folders, so a folder named a.b becomes
                // a(1).b.
                fileName = string.Format("{0}({1}){2}", baseName, index.ToString(), extension);

                // 重複チェック用
                chkPath = Path.Combine(GlobalInfo.DownloadDir, fileName);

            }
            // Assigning through the setter also fixes SrcFileName to this proposed name while it
            // is still empty.
            this.FileName = fileName;
        }

        private void OkProc()
        {
            // Reset on every attempt, so an overwrite confirmed in an earlier attempt does not
            // carry over to a name that is later rejected or changed.
            this.IsOverWrite = false;
            // Null, empty or blank names get a file or folder message. The dialog stays open
            // because the else branch is skipped.
            if (string.IsNullOrWhiteSpace(this.FileName))
            {
                string msg = SecureBrowserUserControl.Properties.Resources.msgEmptyFileName;
                if (this.IsDirectory)
                {
                    msg = SecureBrowserUserControl.Properties.Resources.msgEmptyDirName;
                }
                MessageBox.Show((Window)View, msg, SecureBrowserUserControl.Properties.Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                // The trimmed name is written back through the setter, which raises a FileName
                // change when trimming removed anything.
                this.FileName = this.FileName.Trim();
                if (string.IsNullOrWhiteSpace(this.FileName))
                {
                    string msg = SecureBrowserUserControl.Properties.Resources.msgEmptyFileName;
                    if (this.IsDirectory)
                    {
                        msg = SecureBrowserUserControl.Properties.Resources.msgEmptyDirName;
                    }
                    MessageBox.Show((Window)View, msg, SecureBrowserUserControl.Properties.Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                // With IsValidate false, the character, folder and clash checks are all skipped,
                // and the dialog closes with the trimmed name.
                if (this.IsValidate == true)
                {
                    string msg = SecureBrowserUserControl.Properties.Resources.msgInvalidChar;
                    if (this.IsDirectory)
                    {
                        msg = SecureBrowserUserControl.Properties.Resources.msgInvalidCharDir;
                    }
                    // IndexOfAny returns -1 when none of the invalid characters occur, so any
                    // index of 0 or more means a forbidden character is present.
                    if (this.FileName.IndexOfAny(this.InvalidChars) >= 0)
                    {
                        MessageBox.Show((Window)View, msg, SecureBrowserUserControl.Properties.Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }

                    if (this.IsDirectory)
                    {
                        // フォルダ名が空白・ピリオドのみの場合はNG
                        string chkdir = this.FileName.Replace(".", "");
                        // With every dot and space removed, names such as ".", ".." or ". ." leave
                        // nothing and are refused. A name that passes then has its trailing dots
                        // and spaces cut, so "docs.. " becomes "docs", and the clash checks below
                        // use the cut name.
                        chkdir = chkdir.Replace(" ", "");
                        if (chkdir.Length == 0)
                        {
                            MessageBox.Show((Window)View, msg, SecureBrowserUserControl.Properties.Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                            return;
                        }

                        // フォルダ名末尾にピリオド・空白だと追加できない問題修正
                        this.FileName = this.FileName.TrimEnd(this.TrimChar);
                    }

                    // True only when the two names differ in letter case alone, such as Report.txt
                    // renamed to report.txt, where the clash check would find the item itself.
                    // DuplicateValidate then stays false for any later OK attempt on this
                    // instance.
                    if (string.Compare(this.SrcFileName, this.FileName, true) == 0
                        && string.Compare(this.SrcFileName, this.FileName, false) != 0)
                    {
                        // 大文字小文字のみ変更の場合は重複チェックしない
                        this.DuplicateValidate = false;
                    }

                    if (this.DuplicateValidate == true)
                    {
                        // For a folder, an existing file of the same name is a hard stop, while an
                        // existing folder may be overwritten after confirmation. For a file the
                        // roles are reversed.
                        if (this.IsDirectory)
                        {
                            if (System.IO.File.Exists(System.IO.Path.Combine(this.DirPath, this.FileName)) == true)
                            {
                                MessageBox.Show((Window)View, SecureBrowserUserControl.Properties.Resources.msgAlreadyExistsFileOrDir, SecureBrowserUserControl.Properties.Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                return;
                            }
                            else if (System.IO.Directory.Exists(System.IO.Path.Combine(this.DirPath, this.FileName)) == true)
                            {
                                var result = MessageBox.Show((Window)View, string.Format(SecureBrowserUserControl.Properties.Resources.msgOverwrite, this.FileName), SecureBrowserUserControl.Properties.Resources.dlgComTitle, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
                                if (result != MessageBoxResult.OK)
                                {
                                    return;
                                }
                                // Set only after the user picks OK, and it stays set when the
                                // dialog then closes with true.
                                this.IsOverWrite = true;
                            }
                        }
                        else
                        {
                            if (System.IO.Directory.Exists(System.IO.Path.Combine(this.DirPath, this.FileName)) == true)
                            {
                                MessageBox.Show((Window)View, SecureBrowserUserControl.Properties.Resources.msgAlreadyExistsFileOrDir, SecureBrowserUserControl.Properties.Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                return;
                            }
                            else if (System.IO.File.Exists(System.IO.Path.Combine(this.DirPath, this.FileName)) == true)
                            {
                                var result = MessageBox.Show((Window)View, string.Format(SecureBrowserUserControl.Properties.Resources.msgOverwrite, this.FileName), SecureBrowserUserControl.Properties.Resources.dlgComTitle, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
                                if (result != MessageBoxResult.OK)
                                {
                                    return;
                                }
                                // Same as the folder case: set only after confirmation, and
                                // otherwise the method returns with IsOverWrite still false.
                                this.IsOverWrite = true;
                            }
                        }
                    }
                }

                // Reached only when every enabled check passed or an overwrite was confirmed.
                this.OnRequestClose(true);
            }
        }

        private void CancelProc()
        {
            this.OnRequestClose(false);
        }

        public void OkClick(object sender, RoutedEventArgs e)
        {
            this.OkProc();
        }

        public void CancelClick(object sender, RoutedEventArgs e)
        {
            this.CancelProc();
        }

        public void KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter runs the same checks as the OK button, so an invalid name keeps the dialog
                // open.
                this.OkProc();
            }
            else if (e.Key == Key.Escape)
            {
                // Escape closes with false without any checks, just like the Cancel button.
                this.CancelProc();
            }
        }

    }
}
