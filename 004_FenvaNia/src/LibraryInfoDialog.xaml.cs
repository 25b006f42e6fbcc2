/*
 * Lists, sorted by name, each assembly loaded from the application's folder with its version, and
 * closes on OK, Enter or Escape.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace FenvaNia
{
    /// <summary>
    /// 同梱ライブラリ（アプリケーションのフォルダから読み込んだアセンブリ）の名前とバージョンを表示する
    /// </summary>
    public partial class LibraryInfoDialog : Window
    {
        public LibraryInfoDialog()
        {
            InitializeComponent();
            this.Title = Properties.Resources.dlgLibraryTitle;

            // GetFullPath on both sides normalizes the base folder and each location, so the
            // prefix test compares paths of the same form.
            string baseDir = Path.GetFullPath(AppDomain.CurrentDomain.BaseDirectory);
            lstLibrary.ItemsSource = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && !string.IsNullOrEmpty(a.Location)
                    && Path.GetFullPath(a.Location).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase))
                .Select(a => a.GetName())
                .OrderBy(n => n.Name, StringComparer.OrdinalIgnoreCase)
                .Select(n => n.Name + " " + n.Version)
                .ToList();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return || e.Key == Key.Escape)
            {
                this.Close();
            }
        }
    }
}
