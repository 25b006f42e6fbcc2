/*
 * Backs a dialog that picks a file from the download folder or, optionally, from the local drives.
 * At construction the download folder is scanned recursively into a tree of DownloadItemViewModel
 * nodes, with files optionally limited to given extensions. The local tree gets only the drives at
 * first and fills each folder when it is selected. Tree selection handlers point SelectedFileData
 * at the chosen node's own Children collection and preselect its first entry. Open closes with
 * true only when a file is selected; Cancel closes with false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using WpfCommonLib;
using static WpfCommonLib.WebBrowserAPI;


namespace SecureBrowserUserControl
{
    /// <summary>
    /// The dialog's outcome is the bool passed to OnRequestClose; the picked entry is whatever
    /// SelectedFile holds at that moment.
    /// </summary>
    public class UploadFileSelectDialogViewModel: ViewModelBase
    {
        GrobalSettingInfo GrobalInfo = GrobalSettingInfo.GetInstance();
        Logger logger = Logger.Instance;

        /// <summary>
        /// Null means every file is listed and an empty list lists none. Entries are compared with
        /// FileInfo.Extension, which includes the leading dot. Only the download tree uses it.
        /// </summary>
        List<string> ExtentionFilter;
        private DownloadItemViewModel _SelectedFile;
        private ObservableCollection<DownloadItemViewModel> _SelectedFiles = new ObservableCollection<DownloadItemViewModel>();
        /// <summary>
        /// Not created up front. The constructors and selection handlers point it at a node's
        /// Children rather than a copy, and it is set to null when a tree reports no selection.
        /// </summary>
        private ObservableCollection<DownloadItemViewModel> _SelectedFileData;
        private bool _IsSelected;
        private ObservableCollection<DownloadItemViewModel> _DwonloadFileList = new ObservableCollection<DownloadItemViewModel>();
        private ObservableCollection<DownloadItemViewModel> _LocalFileList = new ObservableCollection<DownloadItemViewModel>();
        private bool _LocalFileVisible;

        public DownloadItemViewModel SelectedFile
        {
            get { return _SelectedFile; }
            // IsSelected is derived from this value, so its change is raised here as well;
            // assigning the same item raises nothing.
            set
            {
                if (_SelectedFile != value)
                {
                    _SelectedFile = value;
                    OnPropertyChanged("SelectedFile");
                    OnPropertyChanged("IsSelected");
                }

            }
        }
        private ObservableCollection<DownloadItemViewModel> SelectedFiles
        {
            get
            {
                return _SelectedFiles;
            }
        }

        public ObservableCollection<DownloadItemViewModel> DwonloadFileList
        {
            get { return _DwonloadFileList; }
            set
            {
                _DwonloadFileList = value;
                OnPropertyChanged("DwonloadFileList");
            }
        }
        public ObservableCollection<DownloadItemViewModel> LocalFileList
        {
            get { return _LocalFileList; }
            set
            {
                _LocalFileList = value;
                OnPropertyChanged("LocalFileList");
            }
        }
        public ObservableCollection<DownloadItemViewModel> SelectedFileData
        {
            get { return _SelectedFileData; }
            set
            {
                _SelectedFileData = value;
                OnPropertyChanged("SelectedFileData");
            }
        }
        public bool IsSelected
        {
            get
            {
                return SelectedFile != null;
            }
        }

        public bool LocalFileVisible
        {
            get
            {
                return _LocalFileVisible;
            }
            set
            {
                _LocalFileVisible = value;
                OnPropertyChanged("LocalFileVisible");
            }
        }
        public void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.OnRequestClose(false);
        }
        /// <summary>
        /// A folder in the list is not returned: its IsSelected is set and the dialog stays open.
        /// Only a file closes with true, and with nothing selected the click does nothing.
        /// </summary>
        public void OpenButtonClick(object sender, RoutedEventArgs e)
        {

            if (SelectedFile != null)
            {
                if (SelectedFile.IsDirectory)
                    SelectedFile.IsSelected = true;
                else
                    this.OnRequestClose(true);
            }
        }

        /// <summary>
        /// Lists every file in the download tree, since ExtentionFilter stays null here.
        /// </summary>
        public UploadFileSelectDialogViewModel(bool isBoth)
        {
            DwonloadFileList = new ObservableCollection<DownloadItemViewModel>();
            // The download folder becomes the single top node of the download tree.
            DownloadItemViewModel DownLoadRootItem = new DownloadItemViewModel();
            DownLoadRootItem.IsDirectory = true;
            DownLoadRootItem.FileName = Properties.Resources.lblDownload; 
            DownLoadRootItem.FilePath = GrobalInfo.DownloadDir;
            DownLoadRootItem.Status = BINDSTATUS.BINDSTATUS_ENDDOWNLOADDATA;
            DownLoadRootItem.UpdateDate = DateTime.Now;
            DownLoadRootItem.SetIcon();
            DwonloadFileList.Add(DownLoadRootItem);
            // Scans the whole subtree now, with no catch around it, so an I/O error while reading
            // the download folder propagates out of the constructor.
            GetDownloadFileList(DownLoadRootItem);
            LocalFileVisible = isBoth;
            if (isBoth)
            {
                // The local tree starts with the computer's drives; a drive's folders load when it
                // is selected.
                DownloadItemViewModel LocalRootItem = new DownloadItemViewModel();
                GetLocalDriveList(LocalRootItem);
                LocalFileList = LocalRootItem.Children;
            }

            // HasDirItem can only be computed after the scan, because it depends on whether any
            // child is a folder.
            DownloadItemViewModel item = DownLoadRootItem.Children.FirstOrDefault(p => p.IsDirectory == true);
            if (item != null)
                DownLoadRootItem.HasDirItem = true;
            else
                DownLoadRootItem.HasDirItem = false;
            DownLoadRootItem.ItemExpanded = true;
            DownLoadRootItem.IsSelected = true;

            // Folders are added before files, so the preselected first entry is the first
            // subfolder when there is one, else the first listed file. An empty download folder
            // leaves SelectedFile null and IsSelected false.
            SelectedFileData = DownLoadRootItem.Children;
            if (SelectedFileData.Count > 0)
            {
                SelectedFile = SelectedFileData[0];
            }

        }
        /// <summary>
        /// Same setup as the other constructor, except that the filter is stored first. It must
        /// precede GetDownloadFileList, which reads it while adding files.
        /// </summary>
        public UploadFileSelectDialogViewModel(bool isBoth, List<string> filter)
        {
            DwonloadFileList = new ObservableCollection<DownloadItemViewModel>();
            ExtentionFilter = filter;
            DownloadItemViewModel DownLoadRootItem = new DownloadItemViewModel();
            DownLoadRootItem.IsDirectory = true;
            DownLoadRootItem.FileName = Properties.Resources.lblDownload;
            DownLoadRootItem.FilePath = GrobalInfo.DownloadDir;
            DownLoadRootItem.Status = BINDSTATUS.BINDSTATUS_ENDDOWNLOADDATA;
            DownLoadRootItem.UpdateDate = DateTime.Now;
            DownLoadRootItem.SetIcon();
            DwonloadFileList.Add(DownLoadRootItem);
            GetDownloadFileList(DownLoadRootItem);
            LocalFileVisible = isBoth;
            if (isBoth)
            {
                DownloadItemViewModel LocalRootItem = new DownloadItemViewModel();
                GetLocalDriveList(LocalRootItem);
                LocalFileList = LocalRootItem.Children;
            }

            DownloadItemViewModel item = DownLoadRootItem.Children.FirstOrDefault(p => p.IsDirectory == true);
            if (item != null)
                DownLoadRootItem.HasDirItem = true;
            else
                DownLoadRootItem.HasDirItem = false;
            DownLoadRootItem.ItemExpanded = true;
            DownLoadRootItem.IsSelected = true;

            SelectedFileData = DownLoadRootItem.Children;
            if (SelectedFileData.Count > 0)
            {
                SelectedFile = SelectedFileData[0];
            }

        }

        /// <summary>
        /// Shows the selected download node's Children, which were all loaded at construction. An
        /// empty folder keeps the previous SelectedFile, so IsSelected can stay true while the list
        /// is empty; a NewValue of another type changes nothing.
        /// </summary>
        public void DownloadFileSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue == null)
            {
                SelectedFileData = null;
                return;
            }
            DownloadItemViewModel item = e.NewValue as DownloadItemViewModel;
            if (item != null)
            {
                SelectedFileData = item.Children;
                if (SelectedFileData.Count > 0)
                {
                    SelectedFile = SelectedFileData[0];
                }
            }

        }
        /// <summary>
        /// Local folders are re-read from disk on every selection, so the list reflects the
        /// folder's contents at that moment.
        /// </summary>
        public void LocalFileSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (e.NewValue == null)
            {
                SelectedFileData = null;
                return;
            }
            DownloadItemViewModel item = e.NewValue as DownloadItemViewModel;
            if (item != null)
            {
                Task.Factory.StartNew(() =>
                {
                    Action action = new Action(() =>
                   {
                       // Children is bound to the tree, so it is cleared on the UI thread too.
                       item.Children.Clear();
                       // Folders are added before files, so they head the list.
                       GetLocalDirList(item);
                       GetLocalFileList(item);
                   });
                    Application.Current.Dispatcher.Invoke(action);

                    // Runs after Invoke returns, so Children is already filled when its count
                    // decides whether the first entry gets selected. As in the download handler,
                    // an empty folder keeps the previous SelectedFile.
                    SelectedFileData = item.Children;
                    if (SelectedFileData.Count > 0)
                    {
                        SelectedFile = SelectedFileData[0];
                    }


                });
                // Not waited for: the task's Dispatcher.Invoke needs the UI thread this handler
                // runs on, so waiting here would deadlock.
            }

        }

        /// <summary>
        /// Recursive: each subfolder is added and then scanned before the next one, so the tree is
        /// complete once the top call returns. Folders are never filtered; files pass when
        /// ExtentionFilter is null or holds their extension, ignoring case.
        /// </summary>
        void GetDownloadFileList(DownloadItemViewModel parent)
        {
            DirectoryInfo DRInfo = new DirectoryInfo(parent.FilePath);
            if (DRInfo != null)
            {
                foreach (var item in DRInfo.GetDirectories())
                {
                    DownloadItemViewModel download = new DownloadItemViewModel();
                    download.IsDirectory = true;
                    download.FilePath = item.FullName;
                    download.FileName = item.Name;
                    download.Status = BINDSTATUS.BINDSTATUS_ENDDOWNLOADDATA;
                    download.UpdateDate = item.CreationTime;
                    download.SetIcon();
                    parent.Children.Add(download);
                    GetDownloadFileList(download);

                    // A folder holding only files gets HasDirItem false, for example a subfolder
                    // containing just two .png files.
                    DownloadItemViewModel item2 = download.Children.FirstOrDefault(p => p.IsDirectory == true);
                    if (item2 != null)
                        download.HasDirItem = true;
                    else
                        download.HasDirItem = false;
                }
                            

                FileInfo[] fInfoArry = DRInfo.GetFiles();
                foreach(FileInfo fileInfo in fInfoArry)
                {
                    // Example: for Report.PDF, Extension is ".PDF", lowered to ".pdf", which
                    // matches a filter entry of ".pdf" or ".PDF" but not "pdf".
                    if (ExtentionFilter == null || ExtentionFilter.FirstOrDefault(p => p.ToLower() == fileInfo.Extension.ToLower()) != null)
                    {
                        DownloadItemViewModel download = new DownloadItemViewModel();
                        download.FilePath = fileInfo.FullName;
                        download.FileName = fileInfo.Name;
                        download.Status = BINDSTATUS.BINDSTATUS_ENDDOWNLOADDATA;
                        download.MaxProgress = (uint)fileInfo.Length;
                        download.CuurentProgress = (uint)fileInfo.Length;
                        download.UpdateDate = fileInfo.LastWriteTime;
                        download.SetIcon();
                        parent.Children.Add(download);
                    }
                }
                
            }
        }
        /// <summary>
        /// Adds one node per drive and probes only its root for subfolders, so no folder nodes are
        /// built yet. The node is added before the probe. If listing the root throws, for example
        /// on a drive that is not ready, the catch keeps the drive in the tree without HasDirItem
        /// being set here.
        /// </summary>
        void GetLocalDriveList(DownloadItemViewModel parent)
        {
            var Drives = DriveInfo.GetDrives();
            foreach (var item in Drives)
            {
                try
                {
                    DownloadItemViewModel download = new DownloadItemViewModel();
                    download.IsDirectory = true;
                    download.ShowUpdateDate = false;
                    download.FilePath = item.RootDirectory.FullName;
                    download.FileName = item.Name;
                    download.Status = BINDSTATUS.BINDSTATUS_ENDDOWNLOADDATA;
                    download.UpdateDate = DateTime.Now;
                    download.SetIcon();
                    parent.Children.Add(download);

                    DirectoryInfo dirInfo = new DirectoryInfo(download.FilePath);
                    var dirs = dirInfo.GetDirectories();
                    if (dirs != null)
                    {
                        // Attributes is compared for equality, so only entries whose attributes
                        // are exactly Hidden or exactly System are skipped; an entry marked Hidden
                        // and System together passes.
                        var target = dirs.FirstOrDefault(p => (p.Attributes != FileAttributes.Hidden && p.Attributes != FileAttributes.System));
                        if (target != null)
                            download.HasDirItem = true;
                    }

                    if (download.Children.Count > 0)
                    {
                        download.HasDirItem = true;
                    }
                }
                catch { }
            }
            // The parent is marked as having folders and expanded once at least one drive was
            // added; its Children becomes LocalFileList.
            if (parent.Children.Count > 0)
            {
                parent.HasDirItem = true;
                parent.ItemExpanded = true;
            }

        }

        /// <summary>
        /// Adds the immediate subfolders of parent and looks one level deeper in each only to set
        /// HasDirItem, keeping the load lazy. If the parent itself can't be listed, the outer catch
        /// leaves it without children.
        /// </summary>
        void GetLocalDirList(DownloadItemViewModel parent)
        {
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(parent.FilePath);
                var dirs = dirInfo.GetDirectories();
                if (dirs != null)
                {
                    foreach (var dir in dirs)
                    {
                        try
                        {
                            if (dir.Attributes != FileAttributes.Hidden && dir.Attributes != FileAttributes.System)
                            {
                                DownloadItemViewModel dir2 = new DownloadItemViewModel();
                                dir2.IsDirectory = true;
                                dir2.ShowUpdateDate = false;
                                dir2.FilePath = dir.FullName;
                                dir2.FileName = dir.Name;
                                dir2.Status = BINDSTATUS.BINDSTATUS_ENDDOWNLOADDATA;
                                dir2.UpdateDate = DateTime.Now;
                                dir2.SetIcon();

                                // The probe runs before Add, so a subfolder whose own listing
                                // throws, such as one without read access, is dropped from the
                                // list entirely by the inner catch.
                                DirectoryInfo dirInfo2 = new DirectoryInfo(dir.FullName);
                                var dirs2 = dirInfo2.GetDirectories();
                                if (dirs2 != null)
                                {
                                    var target = dirs2.FirstOrDefault(p => (p.Attributes != FileAttributes.Hidden && p.Attributes != FileAttributes.System));
                                    if (target != null)
                                        dir2.HasDirItem = true;
                                }
                                parent.Children.Add(dir2);
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Adds the parent's files using the same exact Hidden or System test; ExtentionFilter is
        /// not applied to local files. A file that throws is skipped on its own, while a parent
        /// that can't be listed adds no files.
        /// </summary>
        void GetLocalFileList(DownloadItemViewModel parent)
        {
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(parent.FilePath);
                var files = dirInfo.GetFiles();
                if (files != null)
                {
                    foreach (var fileInfo in files)
                    {
                        try
                        {
                            if (fileInfo.Attributes != FileAttributes.Hidden && fileInfo.Attributes != FileAttributes.System)
                            {
                                DownloadItemViewModel file = new DownloadItemViewModel();
                                file.IsDirectory = false;
                                file.ShowUpdateDate = false;                               
                                file.FilePath = fileInfo.FullName;
                                file.FileName = fileInfo.Name;
                                file.Status = BINDSTATUS.BINDSTATUS_ENDDOWNLOADDATA;
                                file.UpdateDate = fileInfo.LastWriteTime;
                                file.SetIcon();
                                parent.Children.Add(file);
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }

        }
    }
}
