/*
 * Backs a combined file and bookmark manager window. On the file side it lists the download
 * folder, browses into subfolders and into ZIP archives as if they were folders, and extracts,
 * archives, renames, deletes, cancels and exports items. Each navigation replaces Files with a
 * freshly built collection, while _RootFiles keeps the top-level download list to return to. On
 * the bookmark side it edits the TreeViewData tree (new folder, edit, move, reorder, delete),
 * keeps a disabled placeholder child in folders that are empty, limits nesting depth, and raises
 * BookmarkChanged after each change. Open dialogs live in fields so CloseChildWindow can close
 * them, and CancelArchive carries the progress dialog's cancel request into the ZIP save callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using Ionic.Zip;
using SecureBrowserUserControl.Properties;
using WpfCommonLib;

namespace SecureBrowserUserControl {
	/// <summary>
	/// Data context for the manager view; View, OnPropertyChanged and OnRequestClose come from
	/// ViewModelBase, and View is cast to FileOpenDialogEx wherever the list or breadcrumb must be
	/// updated.
	/// </summary>
	public class DownloadedFileViewModel : ViewModelBase {
		/// <summary>
		/// Shared settings singleton: supplies DownloadDir, TrushDir, the icon folders and
		/// QaBarGUID, and stores the export-message flag when the user ticks the check box in the
		/// export confirmation.
		/// </summary>
		private GrobalSettingInfo GrobalInfo = GrobalSettingInfo.GetInstance();
		private Logger logger = Logger.Instance;
		/// <summary>
		/// Separators used by every Split here, because ZIP entry names use "/" while Windows paths
		/// use "\"; RemoveEmptyEntries is always passed, so leading, trailing or doubled separators
		/// never yield empty segments.
		/// </summary>
		private string[] delimiter = new string[] { "/", "\\" };
		private string _Title = "";
		/// <summary>
		/// The top-level download list passed to the constructor; Files is pointed back to it
		/// whenever the view returns to the root, and folders created by extraction are inserted at
		/// its head.
		/// </summary>
		private ObservableCollection<DownloadItemViewModel> _RootFiles;
		/// <summary>
		/// What is being shown: a folder on disk, or the .zip file itself while browsing inside an
		/// archive; SetCurrentView tests its extension to tell the two apart.
		/// </summary>
		private string _CurrentFilePath = "";
		/// <summary>
		/// The open dialogs are kept in fields rather than locals so that CloseChildWindow can
		/// close whichever one is showing.
		/// </summary>
		private RenameDialog RenameDlg;
		private AddBookmarkDialog AddBookmarkDlg;
		private CommonProgressDialog ProgressDialog;
		/// <summary>
		/// Set by the progress dialog's cancel button or by CloseChildWindow and read by
		/// Zip_SaveProgress during a save; ArchiveMenuCommandExec resets it at its start and end.
		/// </summary>
		private bool CancelArchive = false;

		public string Title { get { return _Title; } set { if (_Title != value) { _Title = value;  OnPropertyChanged("Title"); } } }
		public DownloadItemViewModel SelectedFile { get; set; } = null;
		/// <summary>
		/// Setting a new collection reapplies the sort direction of a FileOpenDialogEx view,
		/// because every listing method builds a new collection instead of editing the current one.
		/// </summary>
		public ObservableCollection<DownloadItemViewModel> Files { get { return _Files; } 
			set { _Files = value; OnPropertyChanged("Files");
				if (View != null) {
					if (View is FileOpenDialogEx) {
						((FileOpenDialogEx)View).SetSortDirection();
					}
				}
			} }

		private ObservableCollection<DownloadItemViewModel> _Files;
		/// <summary>
		/// Set only by OpenExec, immediately before the view is asked to close, to mark that
		/// SelectedFile was chosen for opening.
		/// </summary>
		public bool IsOpen { get; set; } = false;
		/// <summary>
		/// 現在のダウンロードフォルダパス
		/// </summary>
		public string CurrentFilePath { get { return _CurrentFilePath; } set { _CurrentFilePath = value; } }
		/// <summary>
		/// ブックマーク操作可否
		/// </summary>
		public bool BookmarkEnabled { get { return _BookmarkEnabled; } set { _BookmarkEnabled = value; OnPropertyChanged("BookmarkEnabled"); } }
		private bool _BookmarkEnabled;
		/// <summary>
		/// ダウンロードファイル表示可否
		/// </summary>
		public bool DownloadEnabled { get { return _DownloadEnabled; } set { _DownloadEnabled = value; OnPropertyChanged("DownloadEnabled"); } }
		private bool _DownloadEnabled;
		public int SelectedTabIndex { get { return _SelectedTabIndex; } set {
				if (_SelectedTabIndex != value) {
					_SelectedTabIndex = value;
					OnPropertyChanged("SelectedTabIndex");
				}
			} }
		private int _SelectedTabIndex;
		/// <summary>
		/// ブックマークツリーデータ
		/// </summary>
		public ObservableCollection<TreeDataViewModel> TreeViewData {
			get { return _TreeViewData; }
			set {
				_TreeViewData = value;
				OnPropertyChanged("TreeViewData");
			}
		}
		/// <summary>
		/// Starts as an empty collection, so the Count checks on it need no null test; index 0 is
		/// used as the root of the bookmark tree throughout.
		/// </summary>
		ObservableCollection<TreeDataViewModel> _TreeViewData = new ObservableCollection<TreeDataViewModel>();

		/// <summary>
		/// Children of the folder selected in the tree, shown in the list beside it and reordered
		/// by the arrow buttons.
		/// </summary>
		public ObservableCollection<TreeDataViewModel> SelectedBookmarkData {
			get { return _SelectedBookmarkData; }
			set {
				_SelectedBookmarkData = value;
				OnPropertyChanged("SelectedBookmarkData");
				// A non-empty list selects its first item, whose setter recomputes the arrow
				// buttons; with null or an empty list there is nothing to move, so both arrows are
				// disabled.
				if (_SelectedBookmarkData != null && _SelectedBookmarkData.Count > 0) {
					SelectedBookmarkItem = _SelectedBookmarkData[0];
				} else {
					UpButtonEnabled = false;
					DownButtonEnabled = false;
				}
			}
		}
		private ObservableCollection<TreeDataViewModel> _SelectedBookmarkData;
		/// <summary>
		/// Row index of the selected list entry; a negative value means no row is selected.
		/// </summary>
		public int SelectedBookmarkDataIndex {
			get { return _SelectedBookmarkDataIndex; }
			set {
				_SelectedBookmarkDataIndex = value;
				OnPropertyChanged("SelectedBookmarkDataIndex");
			}
		}
		private int _SelectedBookmarkDataIndex;
		/// <summary>
		/// The setter reads SelectedBookmarkDataIndex, so that index must already describe the new
		/// value when this property is assigned.
		/// </summary>
		public TreeDataViewModel SelectedBookmarkItem {
			get { return _SelectedBookmarkItem; }
			set {
				_SelectedBookmarkItem = value;
				OnPropertyChanged("SelectedBookmarkItem");
				// With no selected row, or for the item whose ItemUid equals QaBarGUID, both
				// arrows are disabled, so that item can never be moved.
				if (SelectedBookmarkDataIndex < 0 || value.ItemUid == GrobalInfo.QaBarGUID) {
					UpButtonEnabled = false;
					DownButtonEnabled = false;
				} else {
					// For items at level 1 the first movable row is index 1, so StartLevel shifts
					// the "first row" test by one.
					int StartLevel = 0;
					if (value.Level == 1) {
						StartLevel = 1;
					}
					//同じレベルの最初
					if (SelectedBookmarkDataIndex - StartLevel == 0) {
						UpButtonEnabled = false;
						if (SelectedBookmarkData.Count - StartLevel > 1) {
							DownButtonEnabled = true;
						} else {
							DownButtonEnabled = false;
						}
					}
					//同じレベルの最後
					else if (SelectedBookmarkDataIndex - StartLevel == SelectedBookmarkData.Count - 1 - StartLevel) {
						UpButtonEnabled = true;
						DownButtonEnabled = false;
					} else {
						UpButtonEnabled = true;
						DownButtonEnabled = true;
					}
				}
			}
		}
		private TreeDataViewModel _SelectedBookmarkItem;
		/// <summary>
		/// UpButton
		/// </summary>
		public bool UpButtonEnabled { get { return _UpButtonEnabled; } set { _UpButtonEnabled = value; OnPropertyChanged("UpButtonEnabled"); } }
		/// <summary>
		/// DownButton
		/// </summary>
		public bool DownButtonEnabled { get { return _DownButtonEnabled; } set { _DownButtonEnabled = value; OnPropertyChanged("DownButtonEnabled"); } }
		private bool _UpButtonEnabled = false;
		private bool _DownButtonEnabled = false;

		//contextmenuのコマンド
		DelegateCommand<DownloadItemViewModel> _DeleteMenuCommand;
		public DelegateCommand<DownloadItemViewModel> DeleteMenuCommand {
			get {
				// Each command is created on first read and the same instance is returned
				// afterwards.
				return _DeleteMenuCommand = _DeleteMenuCommand ?? new DelegateCommand<DownloadItemViewModel>(DeleteMenuCommandExec);
			}
		}
		DelegateCommand<DownloadItemViewModel> _ExtractMenuCommand;
		public DelegateCommand<DownloadItemViewModel> ExtractMenuCommand {
			get {
				return _ExtractMenuCommand = _ExtractMenuCommand ?? new DelegateCommand<DownloadItemViewModel>(ExtractMenuCommandExec);
			}
		}
		DelegateCommand<DownloadItemViewModel> _RenameMenuCommand;
		public DelegateCommand<DownloadItemViewModel> RenameMenuCommand {
			get {
				return _RenameMenuCommand = _RenameMenuCommand ?? new DelegateCommand<DownloadItemViewModel>(RenameMenuCommandExec);
			}
		}

		/// <summary>
		/// The same collection is stored as both root list and current list, so while the root is
		/// shown, changes to Files (cancel, delete, a new archive) change the root list as well.
		/// </summary>
		public DownloadedFileViewModel(ObservableCollection<DownloadItemViewModel> list) {
			CurrentFilePath = GrobalInfo.DownloadDir;
			_RootFiles = list;
			_Files = list;
		}

		/// <summary>
		/// When neither feature is enabled the combined title is used, the same as when both are.
		/// </summary>
		public void SetTitle() {
			if (DownloadEnabled && BookmarkEnabled) {
				Title = Resources.dlgBookmarkDlManager;
			} else if (DownloadEnabled) {
				Title = Resources.dlgFileManager;
			} else if (BookmarkEnabled) {
				Title = Resources.dlgBookmarkManager;
			} else {
				Title = Resources.dlgBookmarkDlManager;
			}
		}

		/// <summary>
		/// Selects the first root node and shows its children; with an empty tree nothing happens.
		/// </summary>
		public void SetTreeItemSelect() {
			if (TreeViewData != null && TreeViewData.Count > 0) {
				TreeViewData[0].IsSelected = true;
				SelectedBookmarkData = TreeViewData[0].Nodes;
			}
		}
		public void SetTreeItemSelect(TreeDataViewModel data) {
			// A folder is selected, its parent is expanded so it becomes visible, and its children
			// fill the list; any other node opens the edit dialog instead.
			if (data.IsDirectory) {
				data.IsSelected = true;
				if (data.Parent != null) { 
					data.Parent.ItemExpanded = true;
				}
				SelectedBookmarkData = data.Nodes;
			} else {
				EditBookmarkdata(data);
			}
		}

		//DataContextメソッド
		public void CancelExec(object obj) {
			DownloadItemViewModel item = obj as DownloadItemViewModel;
			if (item != null) {
				// Only items still in the current list are handled; the row is removed before the
				// download is cancelled, and exceptions from cancelling are ignored, so the row
				// disappears either way.
				if (Files.Contains(item)) {
					Files.Remove(item);
					try {
						item.CancelDownload();
					} catch { }
				}
			}
			item = null;
		}

		public void OpenExec(object obj) {
			DownloadItemViewModel item = obj as DownloadItemViewModel;
			if (item != null) {
				if (item.IsCompleted) {
					
					try {
						// The log line reads the item's flags; any exception while doing so is
						// treated as an item that cannot be opened, with "cannot extract" for
						// archive entries and "cannot open" for the rest.
						logger.WriteInfoLog("OpenExec:[{0}][{1}][{2}]", item.IsDirectory.ToString(), item.IsRootZipFile.ToString(), item.IsZip.ToString());
					} catch {
						if (item.IsZip) {
							MessageBox.Show(string.Format(Resources.msgNotExtract, item.FileName), Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
						} else {
							MessageBox.Show(string.Format(Resources.msgNotOpen, item.FileName), Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
						}
						return;
					}

					// Entries inside an archive are handled first: a folder entry is browsed in
					// place, a file entry goes through the extract dialog.
					if (item.IsZip) {
						// For archive entries SouceFilePath is the .zip on disk, so
						// CurrentFilePath keeps pointing at the archive while browsing inside it.
						CurrentFilePath = item.SouceFilePath;
						if (item.IsDirectory) {
							bool ret = GetZipSubDirectoryFileList(item);
							if (!ret) {
								//Zipが開けないためエラー
								MessageBox.Show(string.Format(Resources.msgNotOpen, item.FileName), Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
							}
						} else {
							//ファイルはExtractする
							ExtractMenuCommandExec(item);
						}
					} else {
						// Exportable items are not opened in place; they are copied to a location
						// the user picks and the manager stays open.
						if (item.AllowExport) {
							// The confirmation is skipped once the user has ticked its check box;
							// closing it without a positive result abandons the export, and
							// otherwise the check box state is written back to the shared flag.
							if (!GrobalInfo.DontShowMassage4Export) {
								//Noを選択したら何もしない
								CheckMessageBox dlg = new CheckMessageBox();
								dlg.Owner = View;
								dlg.ShowDialog();
								if (dlg.WindowResult == true) {
									if (dlg.chkShowAgain.IsChecked == true) {
										GrobalInfo.DontShowMassage4Export = true;
									} else {
										GrobalInfo.DontShowMassage4Export = false;
									}
								} else { 
									return;
								}
							}

							string exportPath = "";
							//保存モードでSaveダイアログ表示
							string ext = System.IO.Path.GetExtension(item.FilePath);
							if (string.IsNullOrEmpty(ext))
								ext = ".xdw";
							Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
							sfd.Filter = Resources.dlgDocuWorksDocument + "(*" + ext + ")|*" + ext + "||";
							bool? ret = sfd.ShowDialog();
							if (ret == true) {
								exportPath = sfd.FileName;
								//FileExport
								try {
									// Overwrites an existing target and leaves the source in
									// place; a failure is logged and shown without closing the
									// window.
									File.Copy(item.FilePath, exportPath, true);
								} catch (Exception ex) {
									logger.WriteErrorLog(ex.Message);
									logger.WriteErrorLog(ex.StackTrace);
									MessageBox.Show(View, ex.Message, Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
								}
							}
						} else {
							// Items on disk: folders are listed, .zip files are browsed as
							// folders, and anything else closes the manager with SelectedFile set.
							CurrentFilePath = item.FilePath;
							if (item.IsDirectory) {
								GetFileList(item.FilePath);
							} else {
								string ext = System.IO.Path.GetExtension(item.FileName);
								// The comparison is case-insensitive, so "PACK.ZIP" is browsed as
								// well.
								if (ext.ToLower() == ".zip") {
									//ZIPファイルなら/rootに表示フォルダとして展開
									bool ret = GetZipFileList(item.FilePath);
									if (!ret) {
										//Zipが開けないためエラー
										MessageBox.Show(string.Format(Resources.msgNotOpen, item.FileName), Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
										// After a failed open the view goes back to the root list
										// and the breadcrumb is cleared.
										Files = _RootFiles;

										FileOpenDialogEx dlg = View as FileOpenDialogEx;
										if (dlg != null) {
											dlg.ClearCurrentPath();
										}
									}
								} else {
									// SelectedFile and IsOpen are set before OnRequestClose so
									// they are already in place when the view closes.
									SelectedFile = item;
									IsOpen = true;
									OnRequestClose(true);
								}
							}
						}
					}
				}
			}
		}

		#region "ContextMenu操作"
		public void DeleteMenuCommandExec(DownloadItemViewModel item) {
			if (item != null) {
				// Nothing is deleted unless the user confirms with OK.
				MessageBoxResult result = MessageBox.Show(View, Resources.msgDelete, Resources.dlgComTitle, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
				if (result != MessageBoxResult.OK)
					return;
				if (Files.Contains(item)) {
					try {
						// Folders go through SysUtil.DeleteDirectory and are reported with a
						// DELETEDIRECTORY event carrying the process id, executable path and
						// folder path; a folder already gone is skipped, but its row is still
						// removed.
						if (item.IsDirectory) {
							if (Directory.Exists(item.FilePath)) {
								SysUtil.DeleteDirectory(item.FilePath);
								EventLogSender.Send((uint)EventLogSender.EventId.DELETEDIRECTORY,
									EventLogSender.EventGroup.WEB,
									(uint)Process.GetCurrentProcess().Id, 0,
									null, null, null,
									Process.GetCurrentProcess().MainModule.FileName,
									item.FilePath,
									null, null, null, null, null, null, null, null);
							}
						} else {
							if (File.Exists(item.FilePath)) {
								//ゴミ箱へ移動してから削除
								string uniquePath = Path.Combine(GrobalInfo.TrushDir, DateTime.Now.ToString(SysUtil.FORMAT_YEARtoMILISEC));
								File.Move(item.FilePath, uniquePath);
								SysUtil.DeleteFile(uniquePath);
							}
						}
						// The row is removed only after the disk operation succeeded; on an
						// exception it stays, and the error is logged and shown with the file
						// name.
						Files.Remove(item);
					} catch (Exception ex) {
						logger.WriteErrorLog(item.FileName);
						logger.WriteErrorLog(ex.Message);
						logger.WriteErrorLog(ex.StackTrace);
						MessageBox.Show(View, ex.Message + "[" + item.FileName + "]", Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
					}
				}
			}
		}
		/// <summary>
		/// Handles archive entries (IsZip) and whole .zip files listed as plain files
		/// (IsRootZipFile); an extraction that yields a path ends by listing the folder that now
		/// holds the data.
		/// </summary>
		public void ExtractMenuCommandExec(DownloadItemViewModel item) {
			if (item != null) {
				logger.WriteInfoLog("ExtractMenuCommandExec:[{0}][{1}][{2}]", item.IsDirectory.ToString(), item.IsRootZipFile.ToString(), item.IsZip.ToString());

				//フォルダとして認識していないため一時解凍しフォルダに解凍する
				if (!item.IsZip) {
					// A .zip shown as a plain file has no browsed entries, so all its top-level
					// entries are read and extracted together, which asks for a single target
					// folder and shares one password.
					if (item.IsRootZipFile) {
						List<DownloadItemViewModel> files = GetZipInnerFileList(item.FilePath);
						ExtracMultitMenuCommandExec(files);
					}
				}

				if (item.IsZip) {
					string path = "";
					// ExtractFile asks for the target folder itself; when a dialog is cancelled it
					// returns true with an empty path, which the check below turns into a silent
					// return.
					bool ret = ExtractFile(item, out path);
					if (!ret) {
						MessageBox.Show(string.Format(Resources.msgNotExtract, item.FileName), Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
					}

					if (string.IsNullOrEmpty(path))
						return;

					logger.WriteInfoLog("path:{0}", path);
					//Zipが解凍できた場合はダウンロード一覧に表示
					//zipパスから対象のディレクトリを作成
					string[] splitDir = path.Replace(GrobalInfo.DownloadDir, "").Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
					string dirName = splitDir[0];
					string dirPath = Path.Combine(GrobalInfo.DownloadDir, dirName);
					if (Directory.Exists(dirPath)) {
						//ダウンロード一覧に無ければ追加
						DownloadItemViewModel model = _RootFiles.FirstOrDefault(p => p.FileName == dirName);
						if (model == null) {
							DownloadItemViewModel mod = new DownloadItemViewModel();
							mod.IsDirectory = true;
							mod.FilePath = dirPath;
							mod.FileName = dirName;
							mod.Status = WebBrowserAPI.BINDSTATUS.ENDDOWNLOADDATA;
							mod.UpdateDate = DateTime.Now;
							mod.SetIcon();
							_RootFiles.Insert(0, mod);
						}
					}

					logger.WriteInfoLog("dirPath:{0}", dirPath);
					// For a folder entry path is the extracted folder and is listed directly; for
					// a file entry path is the file, so its containing folder is listed.
					if (item.IsDirectory) {
						CurrentFilePath = path;
						GetFileList(CurrentFilePath);
					} else {
						CurrentFilePath = Path.GetDirectoryName(path);
						GetFileList(CurrentFilePath);
					}
				}
			}
		}
		/// <summary>
		/// Opens the rename dialog for one item; if GetDirectoryName rejects the item's path, the
		/// error is logged and no dialog is shown.
		/// </summary>
		public void RenameMenuCommandExec(DownloadItemViewModel item) {
			if (item != null) {
				RenameDlg = new RenameDialog();
				RenameDialogViewModel vm = new RenameDialogViewModel();
				try {
					vm.DirPath = Path.GetDirectoryName(item.FilePath);
				} catch (Exception ex) {
					logger.WriteErrorLog(ex.Message);
					logger.WriteErrorLog(ex.StackTrace);
					return;
				}
				vm.FileName = item.FileName;
				vm.IsDirectory = item.IsDirectory;
				vm.CancelBtnVisible = Visibility.Collapsed;
				vm.View = RenameDlg;
				RenameDlg.DataContext = vm;
				RenameDlg.Owner = View;
				RenameDlg.ShowDialog();
				// CloseChildWindow can clear RenameDlg while the dialog is open, so the field is
				// checked again after ShowDialog returns.
				if (RenameDlg != null) {
					if (RenameDlg.WindowResult == true) {
						if (vm.FileName != item.FileName) {
							//リネーム
							string dir = Path.GetDirectoryName(item.FilePath);
							string renamePath = Path.Combine(dir, vm.FileName);
							try {
								//大文字小文字だけの変更時はファイル削除不要
								//ファイル：ファイル名による判定
								//フォルダ：フォルダパスによる判定
								if (string.Compare(item.FilePath, renamePath, true) == 0 && string.Compare(item.FilePath, renamePath, false) != 0) {
									//大文字小文字だけの変更のため、ディレクトリ削除しない
									logger.WriteInfoLog("{0} : {1}", item.FileName, vm.FileName);
								} else {
									//存在すれば削除
									DownloadItemViewModel existsDirModel = Files.FirstOrDefault(p => string.Compare(p.FilePath, renamePath, true) == 0);
									if (existsDirModel != null) {
										Files.Remove(existsDirModel);
									}
								}

								// Folders go through SysUtil.RenameDirectory and are reported with
								// a RENAMEDIRECTORY event holding old and new paths; files go
								// through SysUtil.RenameFile. On an exception the method returns
								// and the item keeps its old path and name.
								if (item.IsDirectory) {
									SysUtil.RenameDirectory(item.FilePath, renamePath);
									EventLogSender.Send((uint)EventLogSender.EventId.RENAMEDIRECTORY,
										EventLogSender.EventGroup.WEB,
										(uint)Process.GetCurrentProcess().Id, 0,
										null, null, null,
										Process.GetCurrentProcess().MainModule.FileName,
										item.FilePath,
										renamePath,
										null, null, null, null, null, null, null
									);
								} else {
									SysUtil.RenameFile(item.FilePath, renamePath);
								}
							} catch (Exception ex) {
								logger.WriteErrorLog(ex.Message);
								logger.WriteErrorLog(ex.StackTrace);
								return;
							}

							// The row is updated in place, and SetIcon is called again after the
							// name and path change.
							item.FilePath = renamePath;
							item.FileName = vm.FileName;
							item.SetIcon();
						}
					}
					RenameDlg = null;
				}
			}
		}

		/// <summary>
		/// One confirmation covers the whole selection; each item is then deleted as in
		/// DeleteMenuCommandExec, and a failure on one item is shown without stopping the others.
		/// </summary>
		public void DeleteMultiMenuCommandExec(System.Collections.IList items) {
			MessageBoxResult result = MessageBox.Show(View, Resources.msgMultiDelete, Resources.dlgComTitle, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
			if (result != MessageBoxResult.OK)
				return;

			// Walking from the last index keeps the indices still to be visited valid if removing
			// an item from Files also removes it from items.
			for (int i = items.Count - 1; i >= 0; i--) {
				DownloadItemViewModel item = items[i] as DownloadItemViewModel;
				if (item != null) {
					if (Files.Contains(item)) {
						try {
							if (item.IsDirectory) {
								if (Directory.Exists(item.FilePath)) {
									SysUtil.DeleteDirectory(item.FilePath);
									EventLogSender.Send((uint)EventLogSender.EventId.DELETEDIRECTORY,
										EventLogSender.EventGroup.WEB,
										(uint)Process.GetCurrentProcess().Id, 0,
										null, null, null,
										Process.GetCurrentProcess().MainModule.FileName,
										item.FilePath,
										null, null, null, null, null, null, null, null);
								}
							} else {
								if (File.Exists(item.FilePath)) {
									//ゴミ箱へ移動してから削除
									string uniquePath = Path.Combine(GrobalInfo.TrushDir, DateTime.Now.ToString(SysUtil.FORMAT_YEARtoMILISEC));
									File.Move(item.FilePath, uniquePath);
									SysUtil.DeleteFile(uniquePath);
								}
							}
							Files.Remove(item);
						} catch (Exception ex) {
							logger.WriteErrorLog(item.FileName);
							logger.WriteErrorLog(ex.Message);
							logger.WriteErrorLog(ex.StackTrace);
							MessageBox.Show(View, ex.Message + "[" + item.FileName + "]", Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
						}
					}
				}
			}
		}

		/// <summary>
		/// Extracts several archive entries into one folder the user names, carrying a working
		/// password from one item to the next; an empty list, or a first element that is not a
		/// DownloadItemViewModel, ends the method at once.
		/// </summary>
		public void ExtracMultitMenuCommandExec(System.Collections.IList items) {
			if (items == null || items.Count == 0)
				return;

			DownloadItemViewModel item = items[0] as DownloadItemViewModel;
			if (item == null)
				return;

			RenameDlg = new RenameDialog();
			RenameDlg.SetTitle(Resources.lblExtract);
			// The archive name of the first item, without extension, is proposed as the folder
			// name for all items.
			RenameDialogViewModel vm = new RenameDialogViewModel(Path.GetFileNameWithoutExtension(item.SouceFilePath), true);
			vm.DirPath = GrobalInfo.DownloadDir;
			vm.CancelBtnVisible = Visibility.Collapsed;
			vm.View = RenameDlg;
			RenameDlg.Owner = View;
			RenameDlg.DataContext = vm;
			RenameDlg.ShowDialog();
			if (RenameDlg.WindowResult != true)
				return;
			RenameDlg = null;

			//ダイアログでOKした場合
			if (Directory.Exists(Path.Combine(GrobalInfo.DownloadDir, vm.FileName))) {
				try {
					Directory.Delete(Path.Combine(GrobalInfo.DownloadDir, vm.FileName), true);
				} catch {
				}
			}

			bool allExtracted = true;
			string fname = vm.FileName;
			string path = "";
			string pass = "";
			string inputPass = "";
			StringBuilder sbFile = new StringBuilder();
			foreach (var obj in items) {
				DownloadItemViewModel model = obj as DownloadItemViewModel;
				if (model != null) {
					// ExtractFile reports through pass: null means the user cancelled a password
					// prompt and the loop stops, a non-empty value is the password that worked and
					// is offered to the next item, and an empty value keeps the previous one.
					if (!ExtractFile(model, fname, out path, out pass, inputPass)) {
						sbFile.AppendLine(model.FileName);
						allExtracted = false;
					}

					if (pass == null)
						break;

					if (!string.IsNullOrEmpty(pass))
						inputPass = pass;
				}
				// ExtractFile returns the extraction folder joined with the item name, so for a
				// folder item the parent is taken to get back to the extraction folder.
				if (model.IsDirectory && !string.IsNullOrEmpty(path)) {
					path = Path.GetDirectoryName(path);
				}
			}

			if (!allExtracted) {
				// Names of the items that failed are joined one per line for the warning.
				string msg = sbFile.ToString();
				if (string.IsNullOrEmpty(fname))
					msg = fname;
				MessageBox.Show(string.Format(Resources.msgNotExtract, msg), Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
			}

			if (string.IsNullOrEmpty(path))
				return;

			//Zipが解凍できた場合はダウンロード一覧に表示
			//zipパスから対象のディレクトリを作成
			string[] splitDir = path.Replace(GrobalInfo.DownloadDir, "").Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
			string dirName = "";
			if (splitDir == null || splitDir.Length == 0) {
				dirName = Path.Combine(GrobalInfo.DownloadDir, fname);
			} else {
				dirName = splitDir[0];
			}
			string dirPath = Path.Combine(GrobalInfo.DownloadDir, dirName);
			if (Directory.Exists(dirPath)) {
				//ダウンロード一覧に無ければ追加
				DownloadItemViewModel model = _RootFiles.FirstOrDefault(p => p.FileName == dirName);
				if (model == null) {
					DownloadItemViewModel mod = new DownloadItemViewModel();
					mod.IsDirectory = true;
					mod.FilePath = dirPath;
					mod.FileName = dirName;
					mod.Status = WebBrowserAPI.BINDSTATUS.ENDDOWNLOADDATA;
					mod.UpdateDate = DateTime.Now;
					mod.SetIcon();
					_RootFiles.Insert(0, mod);
				}
			}

			// The listing goes to the file's folder, to the extracted folder itself, or, when path
			// does not exist, to the top folder.
			if (File.Exists(path)) {
				CurrentFilePath = Path.GetDirectoryName(path);
				GetFileList(CurrentFilePath);
			} else if (Directory.Exists(path)) {
				CurrentFilePath = path;
				GetFileList(CurrentFilePath);
			} else {
				CurrentFilePath = dirPath;
				GetFileList(CurrentFilePath);
			}
		}
		/// <summary>
		/// Builds a .zip from the selected items in the folder of the first one, optionally with a
		/// password, and runs the save inside a cancellable progress dialog; on success the new
		/// archive is appended to Files.
		/// </summary>
		public void ArchiveMenuCommandExec(System.Collections.IList items) {
			CancelArchive = false;
			if (items == null || items.Count == 0)
				return;

			DownloadItemViewModel item = items[0] as DownloadItemViewModel;
			if (item == null)
				return;

			RenameDlg = new RenameDialog();
			RenameDlg.SetTitle(Resources.lblArchive);
			// The first item's name without extension is proposed; DuplicateValidate is switched
			// off, and cancelling the dialog ends the method with nothing written.
			RenameDialogViewModel vm = new RenameDialogViewModel(Path.GetFileNameWithoutExtension(item.FilePath), false);
			vm.DirPath = GrobalInfo.DownloadDir;
			vm.DuplicateValidate = false;
			vm.CancelBtnVisible = Visibility.Visible;
			vm.UsePassVisible = Visibility.Visible;
			vm.PassVisible = Visibility.Visible;
			vm.View = RenameDlg;
			RenameDlg.Owner = View;
			RenameDlg.DataContext = vm;
			RenameDlg.ShowDialog();
			if (RenameDlg.WindowResult != true)
				return;

			bool useZip20 = false;
			if (vm.UseZip20Checked == true) {
				useZip20 = true;
			}

			//Zip生成
			string fileName = Path.Combine(Path.GetDirectoryName(item.FilePath), vm.FileName + ".zip");
			vm = new RenameDialogViewModel(fileName, false);
			fileName = Path.Combine(Path.GetDirectoryName(item.FilePath), vm.FileName);

			List<Tuple<Delegate, object[], string>> taskList = new List<Tuple<Delegate, object[], string>>();
			ProgressDialog = new CommonProgressDialog();
			// The password is read from RenameDlg here, before the field is cleared on the next
			// line; ArchiveExcec and its four arguments are handed to the progress dialog as its
			// only task.
			taskList.Add(Tuple.Create<Delegate, object[], string>(new Func<IList, string, string, bool, int>((p, q, r, s) => { return ArchiveExcec(p, q, r, s); }), new object[] { items, fileName, RenameDlg.GetPassword(), useZip20 }, null));
			RenameDlg = null;
			ProgressDialog.FuncList = taskList;
			ProgressDialog.CancelEnable = true;
			ProgressDialog.LabelContent = Resources.msgArchiveExec;
			ProgressDialog.Owner = View;
			ProgressDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			// The cancel button only sets the flag; Zip_SaveProgress checks it while the archive
			// is being written.
			ProgressDialog.CancelClicked += (s, e) => {
				CancelArchive = true;
			};
			ProgressDialog.ShowDialog();

			// A non-zero result means the save did not succeed; a partly written archive is
			// deleted, and the message says "cancelled" only when the flag was set.
			if (ProgressDialog.Result != 0) {
				//ファイルの削除を試す
				try {
					if (File.Exists(fileName)) {
						File.Delete(fileName);
					}
				} catch (Exception ex) {
					logger.WriteErrorLog(ex.Message);
					logger.WriteErrorLog(ex.StackTrace);
				}

				string msg = Resources.msgArchiveFailed;
				if (CancelArchive) {
					msg = Resources.msgArchiveCanceled;
				}
				MessageBox.Show(msg, Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
				ProgressDialog = null;
				CancelArchive = false;
				return;
			} else {
				//ファイルの削除を試す
				if (CancelArchive) {
					try {
						if (File.Exists(fileName)) {
							File.Delete(fileName);
						}
					} catch (Exception ex) {
						logger.WriteErrorLog(ex.Message);
						logger.WriteErrorLog(ex.StackTrace);
					}
					MessageBox.Show(Resources.msgArchiveCanceled, Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
				} else {
					//リストへ追加
					DownloadItemViewModel downloadFile = new DownloadItemViewModel();
					FileInfo finfo = new FileInfo(fileName);

					downloadFile.FilePath = fileName;
					downloadFile.FileName = Path.GetFileName(fileName);
					downloadFile.Status = WebBrowserAPI.BINDSTATUS.ENDDOWNLOADDATA;
					// Length is cast to uint, so for archives of 4 GiB or more only the low 32
					// bits are kept.
					downloadFile.MaxProgress = (uint)finfo.Length;
					downloadFile.CuurentProgress = (uint)finfo.Length;
					downloadFile.UpdateDate = finfo.CreationTime;
					downloadFile.SetIcon();
					// Appended to Files, which is the root list itself while the view is at the
					// root.
					Files.Add(downloadFile);
				}
			}
			ProgressDialog = null;
			CancelArchive = false;
		}

		/// <summary>
		/// Returns 0 when the archive was saved and 1 when it could not be created or when adding
		/// or saving threw.
		/// </summary>
		private int ArchiveExcec(IList items, string zipPath, string pass, bool useZip20) {
			logger.WriteInfoLog("Archive start. path:{0} count:{1}", zipPath, items.Count);
			Ionic.Zip.ZipFile zip = null;
			try {
				zip = new Ionic.Zip.ZipFile(zipPath);
			} catch (Exception ex) {
				logger.WriteErrorLog(ex.Message);
				logger.WriteErrorLog(ex.StackTrace);
			}

			if (zip == null)
				return 1;

			zip.SaveProgress += Zip_SaveProgress;
			// Zip64 is used only when sizes need it, and entry names are stored in UTF-8 only when
			// needed; the Windows and Unix extra time fields are not written.
			zip.UseZip64WhenSaving = Ionic.Zip.Zip64Option.AsNecessary;
			zip.CompressionLevel = Ionic.Zlib.CompressionLevel.Default;
			zip.AlternateEncodingUsage = Ionic.Zip.ZipOption.AsNecessary;
			zip.EmitTimesInWindowsFormatWhenSaving = false;
			zip.EmitTimesInUnixFormatWhenSaving = false;
			zip.AlternateEncoding = System.Text.Encoding.GetEncoding("utf-8");
			// Encryption applies only with a non-empty password: PkzipWeak, the classic ZIP 2.0
			// scheme, when the check box asked for it, otherwise WinZip AES-256.
			if (!string.IsNullOrEmpty(pass)) {
				if (useZip20) {
					zip.Encryption = Ionic.Zip.EncryptionAlgorithm.PkzipWeak;
					logger.WriteInfoLog("EncryptionAlgorithm:{0}", zip.Encryption.ToString());
				} else {
					zip.Encryption = Ionic.Zip.EncryptionAlgorithm.WinZipAes256;
					logger.WriteInfoLog("EncryptionAlgorithm:{0}", zip.Encryption.ToString());
				}
				zip.Password = pass;
			}

			try {
				foreach (var obj in items) {
					DownloadItemViewModel item = obj as DownloadItemViewModel;
					if (item != null) {
						if (item.IsDirectory) {
							//開放フォルダはフォルダパスから中身まで取得する
							zip.AddDirectory(item.FilePath, item.FilePath.Replace(GrobalInfo.DownloadDir, ""));
						} else {
							//空フォルダの場合はディレクトリ名を作成しない
							zip.AddFile(item.FilePath, "");
						}
					}
				}
				// All entries are written in this one call, so Zip_SaveProgress fires only while
				// it runs.
				zip.Save(zipPath);
			} catch (Exception ex) {
				logger.WriteErrorLog(ex.Message);
				logger.WriteErrorLog(ex.StackTrace);
				return 1;
			}
			return 0;
		}

		/// <summary>
		/// Logs each save stage; on every block of entry bytes it sets e.Cancel when CancelArchive
		/// is set, which is how the cancel button stops the save.
		/// </summary>
		private void Zip_SaveProgress(object sender, Ionic.Zip.SaveProgressEventArgs e) {
			if (e.EventType == Ionic.Zip.ZipProgressEventType.Saving_Started) {
				logger.WriteInfoLog("create archive:{0}", e.ArchiveName);
			} else if (e.EventType == Ionic.Zip.ZipProgressEventType.Saving_BeforeWriteEntry) {
				logger.WriteInfoLog("write archive:{0}", e.CurrentEntry.FileName);
			} else if (e.EventType == Ionic.Zip.ZipProgressEventType.Saving_EntryBytesRead) {
				if (CancelArchive) {
					e.Cancel = true;
				}
				logger.WriteInfoLog("{0}/{1} byte writing", e.BytesTransferred, e.TotalBytesToTransfer);
			} else if (e.EventType == Ionic.Zip.ZipProgressEventType.Saving_AfterWriteEntry) {
				logger.WriteInfoLog("complete writing:{0} {1}/{2}", e.CurrentEntry.FileName, e.EntriesSaved, e.EntriesTotal);
			} else if (e.EventType == Ionic.Zip.ZipProgressEventType.Saving_Completed) {
				logger.WriteInfoLog("complete archive:{0}", e.ArchiveName);
			}
		}


		#endregion
		#region "コマンド"
		//キャンセルボタンクリック
		public void CancelButtonClick(object sender, RoutedEventArgs e) {
			// Passes the DataContext of the clicked element, the list row's item, to CancelExec.
			CancelExec(((FrameworkElement)sender).DataContext);
		}

		//ファイルオープンボタンクリック
		public void OpenButtonClick(object sender, RoutedEventArgs e) {
			// Passes the clicked row's item to OpenExec.
			OpenExec(((FrameworkElement)sender).DataContext);
		}

		//TreeViewSelectedItemChangedメソッド
		public void BookmarkSelectedItemChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<object> e) {
			// A null new value empties the list, which also disables both arrows.
			if (e.NewValue == null) {
				SelectedBookmarkData = null;
				return;
			}
			TreeDataViewModel model = e.NewValue as TreeDataViewModel;
			if (model != null) {
				SelectedBookmarkData = model.Nodes;
			}
		}

		//「↑」ボタンクリック
		public void UpButtonClick(object sender, RoutedEventArgs e) {
			// Row 0 cannot move up; otherwise Remove and Insert at index - 1 swap the item with
			// the row above, and the move is reported with IsSaveAsync set to false.
			if (SelectedBookmarkDataIndex > 0) {
				//ソートを行うとクリアされるため事前にbuffer
				int index = SelectedBookmarkDataIndex;
				TreeDataViewModel item = SelectedBookmarkData[index];
				SelectedBookmarkData.Remove(item);
				SelectedBookmarkData.Insert(index - 1, item);
				SelectedBookmarkDataIndex = index - 1;

				BookmarkDataChanedEventArgs args = new BookmarkDataChanedEventArgs(BookmarkChangedST.MOVED, item);
				args.IsSaveAsync = false;
				OnBookmarkChanged(args);
			}
		}

		//「↓」ボタンクリック
		public void DownButtonClick(object sender, RoutedEventArgs e) {
			// The last row cannot move down; otherwise the item is swapped with the row below and
			// reported the same way.
			if (SelectedBookmarkDataIndex < SelectedBookmarkData.Count - 1) {
				//ソートを行うとクリアされるため事前にbuffer
				int index = SelectedBookmarkDataIndex;
				TreeDataViewModel item = SelectedBookmarkData[index];
				SelectedBookmarkData.Remove(item);
				SelectedBookmarkData.Insert(index + 1, item);
				SelectedBookmarkDataIndex = index + 1;

				BookmarkDataChanedEventArgs args = new BookmarkDataChanedEventArgs(BookmarkChangedST.MOVED, item);
				args.IsSaveAsync = false;
				OnBookmarkChanged(args);
			}
		}
		#endregion

		/// <summary>
		/// /downloadの現在のパスに表示するデータを取得する
		/// </summary>
		public void SetCurrentView(string path) {
			// The path comes from the breadcrumb: the first segment stands for the download root,
			// the second for a folder or archive, and any further ones for folders below it.
			string[] splitPath = path.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
			if (splitPath.Length == 0)
				return;

			//downloadを選択した場合
			if (splitPath.Length == 1) {
				//一覧を再表示
				Files = _RootFiles;

				FileOpenDialogEx dlg = View as FileOpenDialogEx;
				if (dlg != null) {
					dlg.ClearCurrentPath();
				}
			} else {
				// Whether the view is inside an archive is decided by CurrentFilePath, not by the
				// clicked path; with a .zip there, the extra segments are read as folders inside
				// that archive.
				string ext = System.IO.Path.GetExtension(CurrentFilePath);
				if (!string.IsNullOrEmpty(ext) && ext.ToLower() == ".zip") {
					if (splitPath.Length == 2) {
						//zip一覧を再表示
						bool ret = GetZipFileList(CurrentFilePath);
						if (!ret) {
							//Zipが開けない場合はdownloadに戻る
							MessageBox.Show(string.Format(Resources.msgNotOpen, Path.GetFileNameWithoutExtension(CurrentFilePath)), Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
							Files = _RootFiles;

							FileOpenDialogEx dlg = View as FileOpenDialogEx;
							if (dlg != null) {
								dlg.ClearCurrentPath();
							}
						}
					} else {
						//zipフォルダ一覧を再表示
						ZipFile zip = null;
						try {
							try {
								zip = new ZipFile(CurrentFilePath, System.Text.Encoding.GetEncoding("shift_jis"));
							} catch (Exception ex) {
								logger.WriteErrorLog(ex.Message);
								logger.WriteErrorLog(ex.StackTrace);
							}
							if (zip == null) {
								MessageBox.Show(string.Format(Resources.msgNotOpen, Path.GetFileNameWithoutExtension(CurrentFilePath)), Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
								return;
							}
							DownloadItemViewModel src = null;
							// Segments after the archive name form the entry prefix; for segments
							// [d, pack, a, b] this gives "a/b/", the name form of a folder entry.
							string srcPath = string.Join("/", splitPath, 2, splitPath.Length - 2) + "/";
							foreach (ZipEntry item in zip.Entries) {
								if (item.FileName == srcPath) {
									src = new DownloadItemViewModel();
									src.IsDirectory = true;
									src.IsZip = true;
									src.SouceFilePath = CurrentFilePath;
									src.FilePath = item.FileName;
									src.FileName = splitPath[splitPath.Length - 1];
									src.Status = WebBrowserAPI.BINDSTATUS.ENDDOWNLOADDATA;
									src.UpdateDate = item.LastModified;
									src.SetIcon();
								}
							}
							// Archives need not contain explicit folder entries, so when none
							// matches, the folder item is built from the breadcrumb path alone.
							if (src == null) {
								src = new DownloadItemViewModel();
								src.IsDirectory = true;
								src.IsZip = true;
								src.SouceFilePath = CurrentFilePath;
								src.FilePath = srcPath;
								src.FileName = splitPath[splitPath.Length - 1];
								src.Status = WebBrowserAPI.BINDSTATUS.ENDDOWNLOADDATA;
								src.UpdateDate = DateTime.Now;
								src.SetIcon();
							}

							if (src != null) {
								GetZipSubDirectoryFileList(src);
							}
						} finally {
							if (zip != null) {
								zip.Dispose();
							}
						}
					}
				} else {
					//存在しないフォルダを選択しても動かない仕様とする
					string dirPath = GrobalInfo.DownloadDir;
					// Segments after the first are appended to DownloadDir, so [d, x, y] becomes
					// DownloadDir\x\y; a folder that cannot be read leaves the list as it was.
					for (int i = 1; i < splitPath.Length; i++) {
						dirPath = System.IO.Path.Combine(dirPath, splitPath[i]);
					}
					GetFileList(dirPath);
				}
			}
		}

		//指定したパスに存在するファイルをリストに設定するメソッド
		public void GetFileList(string path) {
			logger.WriteInfoLog("GetFileList:{0}", path);
			List<DownloadItemViewModel> list = new List<DownloadItemViewModel>();

			// Lists subfolders and then files of path; any exception is caught, so for a missing
			// or unreadable folder Files and the breadcrumb stay as they were.
			DirectoryInfo dirinfo = new DirectoryInfo(path);
			try {
				foreach (DirectoryInfo item in dirinfo.GetDirectories()) {
					DownloadItemViewModel downloadFile = new DownloadItemViewModel();
					downloadFile.IsDirectory = true;
					downloadFile.FilePath = item.FullName;
					downloadFile.FileName = item.Name;
					downloadFile.Status = WebBrowserAPI.BINDSTATUS.ENDDOWNLOADDATA;
					// Folders are dated by creation time and files by last write time; both feed
					// the sort below.
					downloadFile.UpdateDate = item.CreationTime;
					downloadFile.SetIcon();
					list.Add(downloadFile);
				}
				foreach (FileInfo item in dirinfo.GetFiles()) {
					DownloadItemViewModel downloadFile = new DownloadItemViewModel();

					downloadFile.FilePath = item.FullName;
					downloadFile.FileName = item.Name;
					downloadFile.Status = WebBrowserAPI.BINDSTATUS.ENDDOWNLOADDATA;
					// Length is cast to uint, keeping only the low 32 bits for files of 4 GiB or
					// more.
					downloadFile.MaxProgress = (uint)item.Length;
					downloadFile.CuurentProgress = (uint)item.Length;
					downloadFile.UpdateDate = item.LastWriteTime;
					downloadFile.SetIcon();
					list.Add(downloadFile);
				}

				// Folders come first, and within each group the newest UpdateDate comes first.
				Files = new ObservableCollection<DownloadItemViewModel>(list.OrderByDescending(p => p.IsDirectory).ThenByDescending(p => p.UpdateDate).ToList());

				FileOpenDialogEx dlg = View as FileOpenDialogEx;
				if (dlg != null) {
					// The breadcrumb shows the path relative to DownloadDir.
					dlg.CreateCurrentPath(path.Replace(GrobalInfo.DownloadDir, ""));
				}}
			catch (Exception ex) {
				logger.WriteErrorLog(ex.Message);
				logger.WriteErrorLog(ex.StackTrace);
			}
		}

		//zipファイルの中身をリストに設定するメソッド
		public bool GetZipFileList(string path) {
			// Shows the top level of an archive as a folder view, decoding entry names as
			// Shift_JIS; returns false when the archive cannot be opened or reading it throws.
			ZipFile zip = null;
			try {
				try {
					zip = new ZipFile(path, System.Text.Encoding.GetEncoding("shift_jis"));
				} catch (Exception ex) {
					logger.WriteErrorLog(ex.Message);
					logger.WriteErrorLog(ex.StackTrace);
				}
				if (zip == null)
					return false;
				List<DownloadItemViewModel> list = new List<DownloadItemViewModel>();
				foreach (ZipEntry item in zip.Entries) {
					// Example: entries "a/", "a/x.txt" and "b.txt" give one folder "a" (the deeper
					// entry finds "a" already listed) and one file "b.txt".
					string[] split = item.FileName.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
					if (split.Length >= 1) {
						if (split.Length == 1) {
							if (item.IsDirectory) {
								//既に同じフォルダがないか
								DownloadItemViewModel model1 = list.FirstOrDefault(p =>  p.FileName == split[0]);
								if (model1 == null) {
									DownloadItemViewModel downloadFile = new DownloadItemViewModel();
									downloadFile.IsZip = true;
									downloadFile.SouceFilePath = path;
									downloadFile.IsDirectory = true;
									downloadFile.FilePath = item.FileName;
									downloadFile.FileName = split[0];
									downloadFile.Status = WebBrowserAPI.BINDSTATUS.ENDDOWNLOADDATA;
									downloadFile.UpdateDate = item.LastModified;
									downloadFile.SetIcon();
									list.Add(downloadFile);
								}
							} else {
								DownloadItemViewModel downloadFile = new DownloadItemViewModel();
								downloadFile.IsZip = true;
								downloadFile.SouceFilePath = path;
								downloadFile.IsDirectory = false;
								downloadFile.FilePath = item.FileName;
								downloadFile.FileName = split[split.Length - 1];
								downloadFile.Status = WebBrowserAPI.BINDSTATUS.ENDDOWNLOADDATA;
								downloadFile.MaxProgress = (uint)item.UncompressedSize;
								downloadFile.CuurentProgress = (uint)item.UncompressedSize;
								downloadFile.UpdateDate = item.LastModified;
								downloadFile.SetIcon();
								list.Add(downloadFile);
							}
						} else {
							// A deeper entry stands for its top folder even when the archive has
							// no entry for that folder; FilePath is then the bare segment without
							// a trailing "/".
							DownloadItemViewModel model1 = list.FirstOrDefault(p => p.FileName == split[0]);
							if (model1 == null) {
								DownloadItemViewModel downloadFile = new DownloadItemViewModel();
								downloadFile.IsZip = true;
								downloadFile.SouceFilePath = path;
								downloadFile.IsDirectory = true;
								downloadFile.FilePath = split[0];
								downloadFile.FileName = split[0];
								downloadFile.Status = WebBrowserAPI.BINDSTATUS.ENDDOWNLOADDATA;
								downloadFile.UpdateDate = item.LastModified;
								downloadFile.SetIcon();
								list.Add(downloadFile);
							}
						}
					}
				}
				Files = new ObservableCollection<DownloadItemViewModel>(list.OrderByDescending(p => p.IsDirectory).ThenByDescending(p => p.UpdateDate).ToList());

				FileOpenDialogEx dlg = View as FileOpenDialogEx;
				if (dlg != null) {
					// The breadcrumb shows the archive name without extension.
					dlg.CreateCurrentPath(Path.GetFileNameWithoutExtension(path));
				}
			} catch (Exception ex) {
				logger.WriteErrorLog(ex.Message);
				logger.WriteErrorLog(ex.StackTrace);
				return false;
			} finally {
				if (zip != null) {
					zip.Dispose();
				}
			}
			return true;
		}

		//zipファイルの中身をリストに設定するメソッド
		public List<DownloadItemViewModel> GetZipInnerFileList(string path) {
			// Same top-level scan as GetZipFileList, but the items are returned instead of shown;
			// null is returned when the archive cannot be read, which makes
			// ExtracMultitMenuCommandExec return at once.
			ZipFile zip = null;
			List<DownloadItemViewModel> zipEntries = new List<DownloadItemViewModel>();
			try {
				try {
					zip = new ZipFile(path, System.Text.Encoding.GetEncoding("shift_jis"));
				} catch (Exception ex) {
					logger.WriteErrorLog(ex.Message);
					logger.WriteErrorLog(ex.StackTrace);
				}
				if (zip == null)
					return null;
				foreach (ZipEntry item in zip.Entries) {
					string[] split = item.FileName.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
					if (split.Length >= 1) {
						if (split.Length == 1) {
							if (item.IsDirectory) {
								//既に同じフォルダがないか
								DownloadItemViewModel model1 = zipEntries.FirstOrDefault(p => p.FileName == split[0]);
								if (model1 == null) {
									DownloadItemViewModel downloadFile = new DownloadItemViewModel();
									downloadFile.IsZip = true;
									downloadFile.SouceFilePath = path;
									downloadFile.IsDirectory = true;
									downloadFile.FilePath = item.FileName;
									downloadFile.FileName = split[0];
									downloadFile.Status = WebBrowserAPI.BINDSTATUS.ENDDOWNLOADDATA;
									downloadFile.UpdateDate = item.LastModified;
									downloadFile.SetIcon();
									zipEntries.Add(downloadFile);
								}
							} else {
								DownloadItemViewModel downloadFile = new DownloadItemViewModel();
								downloadFile.IsZip = true;
								downloadFile.SouceFilePath = path;
								downloadFile.IsDirectory = false;
								downloadFile.FilePath = item.FileName;
								downloadFile.FileName = split[split.Length - 1];
								downloadFile.Status = WebBrowserAPI.BINDSTATUS.ENDDOWNLOADDATA;
								downloadFile.MaxProgress = (uint)item.UncompressedSize;
								downloadFile.CuurentProgress = (uint)item.UncompressedSize;
								downloadFile.UpdateDate = item.LastModified;
								downloadFile.SetIcon();
								zipEntries.Add(downloadFile);
							}
						} else {
							DownloadItemViewModel model1 = zipEntries.FirstOrDefault(p => p.FileName == split[0]);
							if (model1 == null) {
								DownloadItemViewModel downloadFile = new DownloadItemViewModel();
								downloadFile.IsZip = true;
								downloadFile.SouceFilePath = path;
								downloadFile.IsDirectory = true;
								downloadFile.FilePath = split[0];
								downloadFile.FileName = split[0];
								downloadFile.Status = WebBrowserAPI.BINDSTATUS.ENDDOWNLOADDATA;
								downloadFile.UpdateDate = item.LastModified;
								downloadFile.SetIcon();
								zipEntries.Add(downloadFile);
							}
						}
					}
				}
			} catch (Exception ex) {
				logger.WriteErrorLog(ex.Message);
				logger.WriteErrorLog(ex.StackTrace);
				return null;
			} finally {
				if (zip != null) {
					zip.Dispose();
				}
			}
			return zipEntries;
		}

		//zipファイルのサブフォルダをリストに設定するメソッド
		private bool GetZipSubDirectoryFileList(DownloadItemViewModel src) {
			// Lists one level inside an archive folder, with src.FilePath as the entry prefix and
			// src.SouceFilePath as the archive; returns false when the archive path is empty,
			// missing or cannot be opened, and other exceptions reach the caller.
			if (string.IsNullOrEmpty(src.SouceFilePath))
				return false;
			if (!File.Exists(src.SouceFilePath))
				return false;

			ZipFile zip = null;
			try {
				try {
					zip = new ZipFile(src.SouceFilePath, System.Text.Encoding.GetEncoding("shift_jis"));
				} catch (Exception ex) {
					logger.WriteErrorLog(ex.Message);
					logger.WriteErrorLog(ex.StackTrace);
				}
				if (zip == null)
					return false;

				string zipDir = Path.GetFileNameWithoutExtension(src.SouceFilePath);
				List<DownloadItemViewModel> list = new List<DownloadItemViewModel>();
				string[] srcSplit = src.FilePath.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);

				//2回目以降
				foreach (ZipEntry item in zip.Entries) {
					// Entries are matched against the prefix in both slash styles, since names may
					// use either.
					if (item.FileName.StartsWith(src.FilePath) || item.FileName.StartsWith(src.FilePath.Replace("/", "\\"))) {
						string[] split = item.FileName.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
						//フォルダを解凍しているため
						if (split.Length > srcSplit.Length) {
							// Example: with src.FilePath "a/" (srcSplit ["a"]), entry "a/d.txt"
							// becomes file "d.txt", while "a/b/c.txt" has three segments and
							// becomes folder "b" with FilePath "a/b" in the branch for deeper
							// entries.
							if (split.Length == srcSplit.Length + 1) {
								if (item.IsDirectory) {
									//ソースファイルのディレクトリ配下の直下
									DownloadItemViewModel model1 = list.FirstOrDefault(p => p.FileName == split[0]);
									if (model1 == null) {
										DownloadItemViewModel downloadFile = new DownloadItemViewModel();
										downloadFile.IsZip = true;
										downloadFile.SouceFilePath = src.SouceFilePath;
										downloadFile.IsDirectory = true;
										downloadFile.FilePath = item.FileName;
										downloadFile.FileName = split[srcSplit.Length];
										downloadFile.Status = WebBrowserAPI.BINDSTATUS.ENDDOWNLOADDATA;
										downloadFile.UpdateDate = item.LastModified;
										downloadFile.SetIcon();
										list.Add(downloadFile);
									}
								} else {
									DownloadItemViewModel downloadFile = new DownloadItemViewModel();
									downloadFile.IsZip = true;
									downloadFile.SouceFilePath = src.SouceFilePath;
									downloadFile.IsDirectory = false;
									downloadFile.FilePath = item.FileName;
									downloadFile.FileName = split[srcSplit.Length];
									downloadFile.Status = WebBrowserAPI.BINDSTATUS.ENDDOWNLOADDATA;
									downloadFile.MaxProgress = (uint)item.UncompressedSize;
									downloadFile.CuurentProgress = (uint)item.UncompressedSize;
									downloadFile.UpdateDate = item.LastModified;
									downloadFile.SetIcon();
									list.Add(downloadFile);
								}
							} else {
								//ソースファイルのディレクトリの配下より深い階層
								DownloadItemViewModel model1 = list.FirstOrDefault(p => p.FileName == split[srcSplit.Length]);
								if (model1 == null) {
									DownloadItemViewModel downloadFile = new DownloadItemViewModel();
									downloadFile.IsZip = true;
									downloadFile.SouceFilePath = src.SouceFilePath;
									downloadFile.IsDirectory = true;
									if (item.IsDirectory) {
										downloadFile.FilePath = string.Join("/", split, 0, split.Length);
									} else {
										// For a file two or more levels down, FilePath keeps only
										// the segments up to the child folder being listed.
										downloadFile.FilePath = string.Join("/", split, 0, srcSplit.Length + 1);
									}
									downloadFile.FileName = split[srcSplit.Length];
									downloadFile.Status = WebBrowserAPI.BINDSTATUS.ENDDOWNLOADDATA;
									downloadFile.UpdateDate = item.LastModified;
									downloadFile.SetIcon();
									list.Add(downloadFile);
								}
							}
						}
					}
				}
				Files = new ObservableCollection<DownloadItemViewModel>(list.OrderByDescending(p => p.IsDirectory).ThenByDescending(p => p.UpdateDate).ToList());

				FileOpenDialogEx dlg = View as FileOpenDialogEx;
				if (dlg != null) {
					// The breadcrumb shows the archive name followed by the entry path.
					dlg.CreateCurrentPath(zipDir + "/" + src.FilePath);
				}
			} finally {
				if (zip != null) {
					zip.Dispose();
				}
			}
			return true;
		}

		//zipファイルの中身を解凍するメソッド
		private bool ExtractFile(DownloadItemViewModel item, out string path) {
			// Extracts one archive entry, or a folder entry with everything under it, into a
			// DownloadDir subfolder named in a dialog; on success path is that folder joined with
			// item.FileName. Returns false on failure, and true with an empty path when a dialog
			// is cancelled.
			path = "";
			if (string.IsNullOrEmpty(item.SouceFilePath))
				return false;
			if (!File.Exists(item.SouceFilePath))
				return false;

			// A colon in the item name fails the extraction before the archive is opened.
			if (item.FileName.Contains(":")) {
				logger.WriteErrorLog("Extract failed.[{0}]", item.FileName);
				return false;
			}

			ZipFile zip = null;
			string extractFile = "";
			try {
				try {
					zip = new ZipFile(item.SouceFilePath, System.Text.Encoding.GetEncoding("shift_jis"));
				} catch (Exception ex) {
					logger.WriteErrorLog(ex.Message);
					logger.WriteErrorLog(ex.StackTrace);
				}
				if (zip == null)
					return false;

				// item.FilePath is matched exactly against the entry names.
				ZipEntry first = zip.Entries.FirstOrDefault(p => p.FileName == item.FilePath);
				if (first == null) {
					//ルートからの解凍である可能性　フォルダの可能性があるため
					if (item.IsDirectory) {
						// A directory entry named after item.FilePath is created in a separate
						// archive that is disposed at once; only its IsDirectory and FileName are
						// read below.
						using (ZipFile newZip = new ZipFile(System.Text.Encoding.GetEncoding("shift_jis"))) {
							first = newZip.AddDirectory(GrobalInfo.DownloadDir, item.FilePath);
						}
					} else {
						return false;
					}
				}

				RenameDlg = new RenameDialog();
				RenameDlg.SetTitle(Resources.lblExtract);
				RenameDialogViewModel vm = new RenameDialogViewModel(Path.GetFileNameWithoutExtension(item.SouceFilePath), true);
				vm.DirPath = GrobalInfo.DownloadDir;
				vm.CancelBtnVisible = Visibility.Collapsed;
				vm.View = RenameDlg;
				RenameDlg.Owner = View;
				RenameDlg.DataContext = vm;
				RenameDlg.ShowDialog();
				if (RenameDlg.WindowResult != true)
					return true;
				RenameDlg = null;

				//ダイアログでOKした場合
				if (Directory.Exists(Path.Combine(GrobalInfo.DownloadDir, vm.FileName))) {
					try {
						Directory.Delete(Path.Combine(GrobalInfo.DownloadDir, vm.FileName), true);
					} catch {
					}
				}
				string newFileName = vm.FileName;
				path = Path.Combine(GrobalInfo.DownloadDir, newFileName);
				bool isDir = first.IsDirectory;
				string baseCompareDirName = first.FileName;
				// A folder prefix loses its trailing "/", so "docs/" becomes "docs" and matches
				// "docs/x.txt" and "docs\x.txt" in the StartsWith tests; a file must equal its
				// entry name in either slash style.
				if (isDir) {
					if (baseCompareDirName.EndsWith("/")) {
						baseCompareDirName = baseCompareDirName.Substring(0, baseCompareDirName.Length - 1);
					}
				}

				string fpass = "";
				bool passwordAccepted = true;
				for (int i = 0; i < zip.Entries.Count; i++) {
					//解凍先の外へ出るエントリは中止
					if (!SysUtil.CheckCVE202448510(path, zip[i].FileName, zip.FlattenFoldersOnExtract)) {
						logger.WriteErrorLog("invalid entry.[{0}]", zip[i].FileName);
						throw new NotSupportedException("invalid entry.");
					}
					if (isDir) {
						if (!zip[i].FileName.StartsWith(baseCompareDirName) && !zip[i].FileName.StartsWith(baseCompareDirName.Replace("/", "\\")))
							continue;
					} else {
						if (zip[i].FileName != baseCompareDirName && zip[i].FileName != baseCompareDirName.Replace("/", "\\"))
							continue;
					}

					// Retries the same entry until it extracts or the user cancels: a bad password
					// clears fpass so the next pass prompts again, and a password that worked
					// stays in fpass for later encrypted entries.
					do {
						passwordAccepted = true;
						if (zip[i].UsesEncryption) {
							if (string.IsNullOrEmpty(fpass)) {
								//パスワード入力ダイアログ表示
								PasswordInputDialog dlg = new PasswordInputDialog();
								dlg.Owner = View;
								dlg.Password = fpass;
								dlg.ShowDialog();
								if (dlg.WindowResult != true) {
									path = "";
									return true;
								}
								fpass = dlg.Password;
							}
							zip[i].Password = fpass;
						}
						try {
							int startIndex = 0;
							string[] splitPath = zip[i].FileName.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
							// The first segment equal to the item name marks where the kept path
							// starts. Example: item "b" and entry "a/b/c.txt" give startIndex 1,
							// the entry is renamed "b/c.txt" and lands in path\b\c.txt; a match at
							// index 0 needs no rename.
							for (int j = 0; j < splitPath.Length; j++) {
								if (item.FileName == splitPath[j]) {
									startIndex = j;
									break;
								}
							}

							if (startIndex > 0) {
								string extPath = string.Join("/", splitPath, startIndex, splitPath.Length - startIndex);
								//同じデータが存在したらrename
								ZipEntry e = zip.Entries.FirstOrDefault(p => p.FileName == extPath);
								// When another entry already has the new name, its name is
								// replaced with a value from SysUtil.EncryptString of that name
								// and the current time, so zip[i] can take extPath.
								if (e != null) {
									e.FileName = SysUtil.EncryptString(e.FileName, DateTime.Now.ToString("yyyyMMddHHmmssddd"));
								}

								zip[i].FileName = extPath;
								extractFile = zip[i].FileName;
							}
							// Timestamps are repaired before extracting, and an existing file at
							// the target is overwritten without asking.
							CheckZipEntryTimestamp(zip[i]);
							zip[i].Extract(path, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
						} catch (Ionic.Zip.BadPasswordException) {
							passwordAccepted = false;
							fpass = "";
						}
					} while (passwordAccepted == false);
				}
			} catch (Exception ex) {
				// Any exception, including the rejected-entry one, is logged with the last renamed
				// entry name and makes the method return false.
				logger.WriteErrorLog("Extract failed.[{0}]", extractFile);
				logger.WriteErrorLog(ex.Message);
				return false;
			} finally {
				if (zip != null) {
					zip.Dispose();
				}
			}
			//ファイルパスに選択したファイルの解凍先のパスを設定する
			path = Path.Combine(path, item.FileName);
			return true;
		}

		//zipファイルの中身を解凍するメソッド
		private bool ExtractFile(DownloadItemViewModel item, string name, out string path, out string pass, string inputPass) {
			// Variant used by ExtracMultitMenuCommandExec: the folder comes from name without a
			// dialog, inputPass is tried before prompting, and pass returns the working password,
			// or null when the user cancelled the password prompt.
			path = "";
			pass = "";
			if (string.IsNullOrEmpty(item.SouceFilePath))
				return false;
			if (!File.Exists(item.SouceFilePath))
				return false;
			if (item.FileName.Contains(":")) {
				logger.WriteErrorLog("Extract failed.[{0}]", item.FileName);
				return false;
			}
			ZipFile zip = null;
			string extractFile = "";
			try {
				try {
					zip = new ZipFile(item.SouceFilePath, System.Text.Encoding.GetEncoding("shift_jis"));
				} catch (Exception ex) {
					logger.WriteErrorLog(ex.Message);
					logger.WriteErrorLog(ex.StackTrace);
				}
				if (zip == null)
					return false;

				ZipEntry first = zip.Entries.FirstOrDefault(p => p.FileName == item.FilePath);
				if (first == null) {
					//ルートからの解凍である可能性　フォルダの可能性があるため
					if (item.IsDirectory) {
						using (ZipFile newZip = new ZipFile(System.Text.Encoding.GetEncoding("shift_jis"))) {
							first = newZip.AddDirectory(GrobalInfo.DownloadDir, item.FilePath);
						}
					} else {
						return false;
					}
				}

				path = Path.Combine(GrobalInfo.DownloadDir, name);
				bool isDir = first.IsDirectory;
				string baseCompareDirName = first.FileName;
				if (isDir) {
					if (baseCompareDirName.EndsWith("/")) {
						baseCompareDirName = baseCompareDirName.Substring(0, baseCompareDirName.Length - 1);
					}
				}

				string fpass = "";
				bool passwordAccepted = true;
				for (int i = 0; i < zip.Entries.Count; i++) {
					//解凍先の外へ出るエントリは中止
					if (!SysUtil.CheckCVE202448510(path, zip[i].FileName, zip.FlattenFoldersOnExtract)) {
						logger.WriteErrorLog("invalid entry.[{0}]", zip[i].FileName);
						throw new NotSupportedException("invalid entry.");
					}
					if (isDir) {
						if (!zip[i].FileName.StartsWith(baseCompareDirName) && !zip[i].FileName.StartsWith(baseCompareDirName.Replace("/", "\\")))
							continue;
					} else {
						if (zip[i].FileName != baseCompareDirName && zip[i].FileName != baseCompareDirName.Replace("/", "\\"))
							continue;
					}

					do {
						passwordAccepted = true;
						if (zip[i].UsesEncryption) {
							//入力されたパスワードがない時のみ設定する
							if (string.IsNullOrEmpty(inputPass) && string.IsNullOrEmpty(fpass)) {
								//パスワード入力ダイアログ表示
								PasswordInputDialog dlg = new PasswordInputDialog();
								dlg.Owner = View;
								dlg.Password = fpass;
								dlg.ShowDialog();
								if (dlg.WindowResult != true) {
									path = "";
									pass = null;
									return true;
								}
								fpass = dlg.Password;
								zip[i].Password = fpass;
							} else {
								//前回分を使用してみる
								zip[i].Password = inputPass;
								fpass = inputPass;
							}
						}
						try {
							int startIndex = 0;
							string[] splitPath = zip[i].FileName.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
							for (int j = 0; j < splitPath.Length; j++) {
								if (item.FileName == splitPath[j]) {
									startIndex = j;
									break;
								}
							}

							if (startIndex > 0) {
								string extPath = string.Join("/", splitPath, startIndex, splitPath.Length - startIndex);
								//同じデータが存在したらrename
								ZipEntry e = zip.Entries.FirstOrDefault(p => p.FileName == extPath);
								if (e != null) {
									e.FileName = SysUtil.EncryptString(e.FileName, DateTime.Now.ToString("yyyyMMddHHmmssddd"));
								}

								zip[i].FileName = extPath;
								extractFile = zip[i].FileName;
							}
							CheckZipEntryTimestamp(zip[i]);
							zip[i].Extract(path, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
							// A password that worked is kept in inputPass for the following
							// entries and returned through pass at the end.
							if (!string.IsNullOrEmpty(fpass))
								inputPass = fpass;
						} catch (Ionic.Zip.BadPasswordException) {
							passwordAccepted = false;
							fpass = "";
							inputPass = "";
						}
					} while (passwordAccepted == false);
				}
				pass = inputPass;
			} catch (Exception ex) {
				// pass is empty on failure, so the caller keeps the password it already had.
				pass = "";
				logger.WriteErrorLog("Extract failed.[{0}]", extractFile);
				logger.WriteErrorLog(ex.Message);
				return false;
			} finally {
				if (zip != null) {
					zip.Dispose();
				}
			}
			path = Path.Combine(path, item.FileName);
			return true;
		}
		//zip解凍時、zipファイルのタイムスタンプが不正な場合補正する
		private void CheckZipEntryTimestamp(ZipEntry entry) {
			// DateTime.ToFileTimeUtc throws ArgumentOutOfRangeException for dates before 1601 UTC;
			// each probe here detects such a value, and a bad AccessedTime or CreationTime is set
			// to the current time.
			try {
				long val = entry.AccessedTime.ToFileTimeUtc();
			} catch (ArgumentOutOfRangeException ex) {
				logger.WriteWarnLog("AccessedTime is invalid.");
				entry.AccessedTime = DateTime.Now;
			}
			try {
				long val = entry.CreationTime.ToFileTimeUtc();
			} catch (ArgumentOutOfRangeException ex) {
				logger.WriteWarnLog("CreationTime is invalid.");
				entry.CreationTime = DateTime.Now;
			}
			try {
				// A bad LastModified is replaced from ModifiedTime, and a bad ModifiedTime below
				// is replaced from LastModified.
				long val1 = entry.LastModified.ToFileTimeUtc();
			} catch (ArgumentOutOfRangeException ex) {
				logger.WriteWarnLog("LastModified is invalid.");
				try {
					long val2 = entry.ModifiedTime.ToFileTimeUtc();
				} catch (ArgumentOutOfRangeException ex2) {
					entry.LastModified = DateTime.Now;
				}
				logger.WriteWarnLog("Set ModifiedTime to LastModified.");
				entry.LastModified = entry.ModifiedTime;
			}
			try {
				long val1 = entry.ModifiedTime.ToFileTimeUtc();
			} catch (ArgumentOutOfRangeException ex) {
				logger.WriteWarnLog("ModifiedTime is invalid.");
				try {
					long val2 = entry.LastModified.ToFileTimeUtc();
				} catch (ArgumentOutOfRangeException ex2) {
					entry.ModifiedTime = DateTime.Now;
				}
				logger.WriteWarnLog("Set LastModified to ModifiedTime.");
				entry.ModifiedTime = entry.LastModified;
			}
		}

		/// <summary>
		/// ブックマークデータの選択状態をクリアするメソッド
		/// </summary>
		public void ClearBookmarkDataState() {
			// Clears selection and expansion from the root down; an empty tree is left alone.
			if (TreeViewData.Count > 0) {
				ClearBookmarkDataState(TreeViewData[0]);
			}
		}

		/// <summary>
		/// ブックマークデータの選択状態をクリアするメソッド
		/// </summary>
		private void ClearBookmarkDataState(TreeDataViewModel data) {
			// Recurses only into folder nodes, since bookmarks have no children to clear.
			data.ItemExpanded = false;
			data.IsSelected = false;
			if (data.IsDirectory) {
				foreach (TreeDataViewModel item in data.Nodes) {
					item.ItemExpanded = false;
					item.IsSelected = false;
					if (item.IsDirectory) {
						ClearBookmarkDataState(item);
					}
				}
			}
		}

		public void CreateNewDirectory(TreeDataViewModel selectedDir) {
			// Creates a folder node with a new GUID as ItemUid and adds it under the folder picked
			// in the dialog, which starts at selectedDir, its parent, or the root.
			TreeDataViewModel newDir = new TreeDataViewModel();
			newDir.ItemTitle = Resources.lblNewDirectory;
			newDir.ItemIcon = (BitmapImage)View.TryFindResource("DafaultDirImage");
			newDir.IsDirectory = true;
			newDir.TooltipEnabled = false;
			newDir.IsEditable = true;
			newDir.ItemUid = System.Guid.NewGuid().ToString("");
			AddBookmarkDlg = new AddBookmarkDialog();
			AddBookmarkDialogViewModel vm = new AddBookmarkDialogViewModel(TreeViewData[0], newDir.ItemTitle, newDir.ItemUrl, newDir.ItemIcon, newDir);
			if (selectedDir.IsDirectory) {
				vm.SelectedData = selectedDir;
			} else {
				if (selectedDir.Parent != null) {
					vm.SelectedData = selectedDir.Parent;
				} else {
					vm.SelectedData = TreeViewData[0];
				}
			}
			vm.WindowTitle = Resources.titleAddDir;
			vm.IsBookmark = false;
			vm.IsShowQuickAccess = false;
			vm.View = AddBookmarkDlg;
			AddBookmarkDlg.DataContext = vm;
			AddBookmarkDlg.Owner = View;
			AddBookmarkDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			AddBookmarkDlg.ShowDialog();
			// CloseChildWindow can clear AddBookmarkDlg while the dialog is open, so the field is
			// checked again here.
			if (AddBookmarkDlg != null) {
				if (AddBookmarkDlg.WindowResult == true) {
					//ダイアログでOKした場合
					if (vm.SelectedData.Nodes.Count == 1) {
						if (!vm.SelectedData.Nodes[0].IsEnabled) {
							vm.SelectedData.Nodes.RemoveAt(0);
						}
					}
					newDir.IsShowQuickAccess = vm.IsShowQuickAccess;
					newDir.ItemTitle = vm.Title;
					newDir.Parent = vm.SelectedData;
					// The new folder starts with its own disabled placeholder, keeping the rule
					// that a folder without real children holds exactly one.
					TreeDataViewModel model = new TreeDataViewModel(Resources.miEmpty, "", false, null);
					model.IsEnabled = false;
					newDir.Nodes.Add(model);
					newDir.Parent.Nodes.Add(newDir);
					OnPropertyChanged("TreeViewData");
					newDir.Parent.ChangeHasChiledProperty();
					// The parent's child flag is refreshed before the ADD change is reported.
					OnBookmarkChanged(new BookmarkDataChanedEventArgs(BookmarkChangedST.ADD, newDir));
				}
				AddBookmarkDlg = null;
			}
		}

		/// <summary>
		/// 対象ブックマークを直接編集するメソッド
		/// </summary>
		/// <param name="data"></param>
		/// <param name="newValue"></param>
		public void EditBookmarkNameDirect(TreeDataViewModel data, string newValue) {
			// Renames the node in place and reports it as EDIT.
			data.ItemTitle = newValue;
			OnPropertyChanged("TreeViewData");
			OnBookmarkChanged(new BookmarkDataChanedEventArgs(BookmarkChangedST.EDIT, data));
		}

		/// <summary>
		/// 対象ブックマークを編集するメソッド
		/// </summary>
		/// <param name="data"></param>
		public void EditBookmarkdata(TreeDataViewModel data) {
			// Opens the edit dialog for a folder or bookmark and, on OK, applies title, URL,
			// quick-access flag, icon and parent, refusing moves into the node's own subtree or
			// past the nesting limit.
			BitmapSource image = null;
			bool isTouchIcon = true;
			string imagePath = "";
			if (data.IsDirectory) {
				image = (BitmapImage)View.TryFindResource("DafaultDirImage");
				isTouchIcon = false;
			} else {
				try {
					// Bookmark icons are looked up in the touch icon folder first and then in the
					// favicon folder; IsTouchIcon tells the dialog whether the first lookup found
					// one.
					if (!SysUtil.IsExistsUrlIconFile(GrobalInfo.TouchIconDirPath, data.ItemUrl, out imagePath, true)) {
						SysUtil.IsExistsUrlIconFile(GrobalInfo.FaviconDirPath, data.ItemUrl, out imagePath, true);
						isTouchIcon = false;
					}
					//ブックマークのファイルパスを取得
					if (!string.IsNullOrEmpty(imagePath)) {
						FileStream fsImg = null;
						try {
							// Reading the file into memory and loading it with OnLoad lets the
							// file stream close at once; Freeze makes the bitmap read-only so it
							// can be used across threads.
							using (fsImg = new FileStream(imagePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read)) {
								byte[] bytes = new byte[fsImg.Length];
								fsImg.Read(bytes, 0, bytes.Length);
								fsImg.Close();

								MemoryStream ms = new MemoryStream(bytes);
								BitmapImage bmp = new BitmapImage();
								bmp.BeginInit();
								bmp.CacheOption = BitmapCacheOption.OnLoad;
								bmp.CreateOptions = BitmapCreateOptions.None;
								bmp.StreamSource = ms;
								bmp.EndInit();
								bmp.Freeze();
								ms = null;
								image = bmp;
							}
						} catch {
							image = (BitmapImage)View.TryFindResource("DafaultDirImage");
							isTouchIcon = false;
						}
					}
				} catch {
				}
			}
			AddBookmarkDlg = new AddBookmarkDialog();
			AddBookmarkDialogViewModel vm = new AddBookmarkDialogViewModel(TreeViewData[0], data.ItemTitle, data.ItemUrl, image, data);
			vm.SelectedData = data.Parent;
			if (data.IsDirectory) {
				vm.WindowTitle = Resources.titleEditDir;
			} else {
				vm.WindowTitle = Resources.titleEditBookmark;
			}
			vm.IsBookmark = !data.IsDirectory;
			vm.IsShowQuickAccess = data.IsShowQuickAccess;
			vm.IsTouchIcon = isTouchIcon;
			vm.View = AddBookmarkDlg;
			AddBookmarkDlg.DataContext = vm;
			AddBookmarkDlg.Owner = View;
			AddBookmarkDlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			AddBookmarkDlg.ShowDialog();
			if (AddBookmarkDlg != null) {
				if (AddBookmarkDlg.WindowResult == true) {
					// The placeholder of the chosen parent is removed before the move checks
					// below.
					if (vm.SelectedData.Nodes.Count == 1) {
						if (!vm.SelectedData.Nodes[0].IsEnabled) {
							vm.SelectedData.Nodes.RemoveAt(0);
						}
					}
					if (vm.SelectedData != null) {
						if (data.IsDirectory) {
							//配下に移動不可
							if (IsSubFolder(data, vm.SelectedData)) {
								MessageBox.Show(Resources.msgDistSubDirectory, Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
								return;
							}
							// Moving to the current parent or to one of data's ancestors cannot
							// deepen the tree, so only other targets are checked against the
							// limit.
							if (!(data.Parent == vm.SelectedData || IsChildFolder(data, vm.SelectedData))) {
								//移動した際最深部との相対的な階層を保つように計算を行う
								int maxLevel = GetMaxNodeLevel(data, 1);
								int rLevel = maxLevel - data.Level;
								if ((rLevel + vm.SelectedData.Level) > 9) {
									MessageBox.Show(Resources.msgMaxNest, Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
									return;
								}
							}
						}
						data.ItemTitle = vm.Title;
						data.ItemUrl = vm.Url;
						data.IsShowQuickAccess = vm.IsShowQuickAccess;
						if (!data.IsDirectory) {
							// The icon is reloaded from the favicon folder only, since the URL may
							// have changed; without a file the default bookmark image stays and
							// IsGetFavion is cleared.
							image = (BitmapImage)View.TryFindResource("DafaultBookmarkImage");
							try {
								if (SysUtil.IsExistsUrlIconFile(GrobalInfo.FaviconDirPath, data.ItemUrl, out imagePath, true)) {
									FileStream fsImg = null;
									try {
										using (fsImg = new FileStream(imagePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read)) {
											byte[] bytes = new byte[fsImg.Length];
											fsImg.Read(bytes, 0, bytes.Length);
											fsImg.Close();

											MemoryStream ms = new MemoryStream(bytes);
											BitmapImage bmp = new BitmapImage();
											bmp.BeginInit();
											bmp.CacheOption = BitmapCacheOption.OnLoad;
											bmp.CreateOptions = BitmapCreateOptions.None;
											bmp.StreamSource = ms;
											bmp.EndInit();
											bmp.Freeze();
											ms = null;
											image = bmp;
										}
									} catch {
										image = (BitmapImage)View.TryFindResource("DafaultBookmarkImage");
									}
								} else {
									//取得済みかもしれないが、画像が見つからなかった場合のみフラグを変更
									data.IsGetFavion = false;
								}
								data.ItemIcon = (BitmapImage)image;
							} catch {
							}
						}
						// A move removes the node from its old parent, gives an emptied folder a
						// placeholder again, then appends the node to the new parent and refreshes
						// both parents' child flags.
						if (data.Parent != vm.SelectedData) {
							//親から削除
							if (data.Parent.Nodes.Contains(data)) {
								data.Parent.Nodes.Remove(data);
								data.Parent.ChangeHasChiledProperty();
							}

							if (data.Parent.IsDirectory) {
								if (data.Parent.Nodes.Count == 0) {
									TreeDataViewModel model = new TreeDataViewModel(Resources.miEmpty, "", false, null);
									model.IsEnabled = false;
									data.Parent.Nodes.Add(model);
								}
							}

							//親の変更
							data.Parent = vm.SelectedData;
							data.Parent.Nodes.Add(data);
							data.Parent.ChangeHasChiledProperty();
						}

						if (data.IsDirectory) {
							//レベルを設定
							SetItemLevel(data);
						}
					}
					OnPropertyChanged("TreeViewData");
					OnBookmarkChanged(new BookmarkDataChanedEventArgs(BookmarkChangedST.EDIT, data));
				}
			}
		}
		/// <summary>
		/// 対象ブックマークを削除するメソッド
		/// </summary>
		/// <param name="data"></param>
		public void DeleteBookmarkdata(TreeDataViewModel data) {
			// Only a node whose parent still lists it can be deleted, and only after OK.
			if (data.Parent != null) {
				if (data.Parent.Nodes.Contains(data)) {
					MessageBoxResult result = MessageBox.Show(View, Resources.msgDelete, Resources.dlgComTitle, MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
					if (result != MessageBoxResult.OK)
						return;

					data.Parent.Nodes.Remove(data);
					OnPropertyChanged("TreeViewData");
					data.Parent.ChangeHasChiledProperty();
					//子がゼロの場合はダミーを挿入する
					if (data.Parent.Nodes.Count == 0) {
						//フォルダ内に、ブックマークはありません。
						TreeDataViewModel model = new TreeDataViewModel(Resources.miEmpty, "", false, null);
						model.IsEnabled = false;
						data.Parent.Nodes.Add(model);
					}
					// The DELETE change is reported after the tree is already updated.
					OnBookmarkChanged(new BookmarkDataChanedEventArgs(BookmarkChangedST.DELETE, data));
				}
			}
		}
		/// <summary>
		/// 対象ブックマークを移動するメソッド
		/// </summary>
		/// <param name="data"></param>
		/// <param name="dir"></param>
		public void InsertBookmark(TreeDataViewModel data, TreeDataViewModel dir) {
			//フォルダ内への移動の場合
			if (dir.IsDirectory) {
				// Moves data into the folder dir at its end; a target that is not a folder is
				// ignored. A lone disabled placeholder in dir is removed first.
				if (dir.Nodes != null) {
					if (dir.Nodes.Count == 1) {
						if (!dir.Nodes[0].IsEnabled) {
							dir.Nodes.RemoveAt(0);
						}
					}
				}

				// Folder moves get the same subtree and depth checks as EditBookmarkdata.
				if (data.IsDirectory) {
					//配下に移動不可
					if (IsSubFolder(data, dir)) {
						MessageBox.Show(Resources.msgDistSubDirectory, Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
						return;
					}
					if (!(data.Parent == dir || IsChildFolder(data, dir))) {
						//移動した際最深部との相対的な階層を保つように計算を行う
						int maxLevel = GetMaxNodeLevel(data, 1);
						int rLevel = maxLevel - data.Level;
						if ((rLevel + dir.Level) > 9) {
							MessageBox.Show(Resources.msgMaxNest, Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
							return;
						}
					}
				}
				//親フォルダ内から要素削除
				if (data.Parent != null) {
					if (data.Parent.Nodes.Contains(data)) {
						data.Parent.Nodes.Remove(data);
					}
				}
				// An old parent left empty by the move gets a placeholder.
				if (data.Parent.IsDirectory) {
					if (data.Parent.Nodes.Count == 0) {
						TreeDataViewModel model = new TreeDataViewModel(Resources.miEmpty, "", false, null);
						model.IsEnabled = false;
						data.Parent.Nodes.Add(model);
					}
				}
				data.Parent = dir;
				dir.Nodes.Add(data);
				if (data.IsDirectory) {
					//レベルを設定
					SetItemLevel(data);
				}
				OnPropertyChanged("TreeViewData");
				dir.ChangeHasChiledProperty();
				OnBookmarkChanged(new BookmarkDataChanedEventArgs(BookmarkChangedST.EDIT, data));
			}
		}

		/// <summary>
		/// 対象ブックマークをフォルダ内で移動するメソッド
		/// </summary>
		/// <param name="data"></param>
		/// <param name="index"></param>
		public void MoveBookmark(TreeDataViewModel data, int index) {
			// index is applied after the node is removed, so it counts among the remaining
			// siblings: moving the first of [A, B, C] to index 2 gives [B, C, A].
			if (data.Parent != null) {
				if (data.Parent.Nodes.Contains(data)) {
					data.Parent.Nodes.Remove(data);
					data.Parent.Nodes.Insert(index, data);

					OnPropertyChanged("TreeViewData");
					OnBookmarkChanged(new BookmarkDataChanedEventArgs(BookmarkChangedST.EDIT, data));
				}
			}
		}

		/// <summary>
		/// 開いている子画面を閉じる
		/// </summary>
		public void CloseChildWindow() {
			// The fields are cleared after closing, which the null checks after each ShowDialog
			// call rely on.
			if (RenameDlg != null) {
				RenameDlg.Close();
				RenameDlg = null;
			}
			if (AddBookmarkDlg != null) {
				AddBookmarkDlg.Close();
				AddBookmarkDlg = null;
			}
			if (ProgressDialog != null) {
				// The flag is set before the dialog closes so a running save stops at its next
				// progress event.
				CancelArchive = true;
				try {
					//Zipは閉じない
					ProgressDialog.Close();
				} catch {
				}
				ProgressDialog = null;
			}
		}

		/// <summary>
		/// フォルダ配下のレベルの設定
		/// </summary>
		/// <param name="parent"></param>
		private void SetItemLevel(TreeDataViewModel parent) {
			foreach (TreeDataViewModel model in parent.Nodes) {
				if (model.IsDirectory) {
					SetItemLevel(model);
				}
			}
		}

		/// <summary>
		/// 対象のノードから最深のノードの階層を計算
		/// </summary>
		/// <param name="node"></param>
		/// <param name="level"></param>
		/// <returns></returns>
		private int GetMaxNodeLevel(TreeDataViewModel node, int level) {
			// Returns the deepest Level below node, or node.Level + 1 for a node with no children;
			// bookmarks count with their own Level, folders recursively.
			int maxLevel = node.Level;
			int tmp = node.Level;
			if (node.Nodes.Count == 0) {
				maxLevel = node.Level + 1;
			} else {
				foreach (TreeDataViewModel item in node.Nodes) {
					//フォルダの場合再帰処理
					tmp = item.Level;
					if (item.IsDirectory) {
						tmp = GetMaxNodeLevel(item, 0);
					}
					if (tmp > maxLevel) {
						maxLevel = tmp;
					}
				}
			}
			return maxLevel;
		}

		//引数のノードの指定のノードの子フォルダかどうか
		private bool IsSubFolder(TreeDataViewModel source, TreeDataViewModel dist) {
			// True when source is an ancestor of dist, found by walking up dist's parents to the
			// root.
			bool ret = false;
			if (dist.Parent == source) {
				return true;
			} else {
				if (dist.Parent != null) {
					ret = IsSubFolder(source, dist.Parent);
				}
			}
			return ret;
		}

		//引数のノードの指定のノードの親フォルダかどうか
		private bool IsChildFolder(TreeDataViewModel source, TreeDataViewModel target) {
			// True when target is an ancestor of source, found by walking up source's parents.
			bool ret = false;
			if (source.Parent == target) {
				return true;
			} else {
				if (source.Parent != null) {
					ret = IsChildFolder(source.Parent, target);
				}
			}
			return ret;
		}

		//フォルダ内のファイル削除
		private void DeleteFileDeep(DirectoryInfo info) {
			foreach (DirectoryInfo dir in info.GetDirectories()) {
				DeleteFileDeep(dir);
				try {
					Directory.Delete(dir.FullName, true);
				} catch (Exception ex) {
					logger.WriteErrorLog("delete dir failed.[{0}]", dir.Name);
					logger.WriteErrorLog(ex.Message);
					logger.WriteErrorLog(ex.StackTrace);
					MessageBox.Show(View, ex.Message, Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
				}
			}
			foreach (FileInfo file in info.GetFiles()) {
				try {
					string uniquePath = Path.Combine(GrobalInfo.TrushDir, DateTime.Now.ToString(SysUtil.FORMAT_YEARtoMILISEC));
					File.Move(file.FullName, uniquePath);
					File.Delete(uniquePath);
				} catch (Exception ex) {
					logger.WriteErrorLog("delete dir failed.[{0}]", file.Name);
					logger.WriteErrorLog(ex.Message);
					logger.WriteErrorLog(ex.StackTrace);
					MessageBox.Show(View, ex.Message, Resources.dlgComTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
				}
			}
		}

		protected virtual void OnBookmarkChanged(BookmarkDataChanedEventArgs e) {
			// The delegate is copied to a local so an unsubscribe between the null test and the
			// call cannot leave it null.
			EventHandler<BookmarkDataChanedEventArgs> handler = BookmarkChanged;
			if (handler != null) {
				handler(this, e);
			}
		}

		/// <summary>
		/// Raised after each bookmark add, edit, move and delete, carrying the changed node and the
		/// kind of change.
		/// </summary>
		public event EventHandler<BookmarkDataChanedEventArgs> BookmarkChanged;
	}
}
