/*
 * Wraps a FileSystemInfo for display in a file list, exposing its name, last write time, a size
 * string and a bindable icon. Name, UpdateDate and Length read Info on every access, so Info must
 * be set before the item is bound.
 */
using WpfCommonLib;
using System;
using System.IO;
using System.Windows.Media.Imaging;

/*
*	FileListBox に表示するアイテムリストのモデル
*/
namespace SecureBrowserUserControl
{
    public class FileItemViewModel : ViewModelBase
    {
        private const long SIZE_KB = 1024;
        private const long SIZE_MB = 1024 * 1024;
        private const long SIZE_GB = 1024 * 1024 * 1024;

        private BitmapSource bitmap_ = null;

        public System.IO.FileSystemInfo Info { get; set; }

        public String Name
        {
            get
            {
                return Info.Name;
            }
        }

        public System.String UpdateDate
        {
            get
            {
                return Info.LastWriteTime.ToString("yyyy/MM/dd HH:mm");
            }
        }

        /// <summary>
        /// Directories, or any Info that is not a FileInfo, show an empty size. A file is scaled to
        /// the largest unit it reaches and rounded to a whole number with thousands separators. For
        /// example, 3,000 bytes is 2.93 KB and displays as 3 KB.
        /// </summary>
        public String Length
        {
            get
            {
                FileInfo fi = Info as FileInfo;

                if (fi == null)
                {
                    return "";
                }

                // A file's length is never negative, so this branch catches an empty file, which
                // shows 0 B.
                if (fi.Length <= 0)
                {
                    return "0 B";
                }
                else if (fi.Length < SIZE_KB)
                {
                    return String.Format("{0:#,0} B", fi.Length);
                }
                else if (fi.Length >= SIZE_KB & fi.Length < SIZE_MB)
                {
                    double size = (double)(fi.Length) / SIZE_KB;
                    return String.Format("{0:#,0} KB", size);
                }
                else if (fi.Length >= SIZE_MB & fi.Length < SIZE_GB)
                {
                    double size = (double)(fi.Length) / SIZE_MB;
                    return String.Format("{0:#,0} MB", size);
                }
                else
                {
                    double size = (double)(fi.Length) / SIZE_GB;
                    return String.Format("{0:#,0} GB", size);
                }
            }
        }


        /// <summary>
        /// ファイルアイテムアイコン
        /// </summary>
        public BitmapSource Bitmap
        {
            get
            {
                return this.bitmap_;
            }
            set
            {
                this.bitmap_ = value;
                this.OnPropertyChanged("Bitmap");
            }
        }
    }
}
