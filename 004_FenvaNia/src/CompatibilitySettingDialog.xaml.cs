/*
 * Edits a list of site names for compatibility display. The constructor copies the given
 * StringCollection into an observable list bound to lstSite, the add and delete handlers change
 * only that copy, and ViewSiteList builds a new StringCollection from it whenever the caller reads
 * it, typically after the window closes.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Input;

namespace FenvaNia
{
    /// <summary>
    /// 互換表示するサイトの一覧を編集する
    /// </summary>
    public partial class CompatibilitySettingDialog : Window
    {
        /// <summary>
        /// Working copy bound to lstSite; being an ObservableCollection, adds and removes show in
        /// the list box without rebinding.
        /// </summary>
        private readonly ObservableCollection<string> sites = new ObservableCollection<string>();

        /// <param name="siteList">編集前の一覧（nullは空）</param>
        public CompatibilitySettingDialog(StringCollection siteList)
        {
            InitializeComponent();
            this.Title = Properties.Resources.cmpTitle;
            tbHeader.Text = Properties.Resources.cmpHeader;
            lblAdd.Content = Properties.Resources.cmpAddLabel;
            btnAdd.Content = Properties.Resources.cmpAddBtn;
            lblSiteList.Content = Properties.Resources.cmpSiteList;
            btnDel.Content = Properties.Resources.cmpDelBtn;
            btnClose.Content = Properties.Resources.cmpCloseBtn;

            if (siteList != null)
            {
                foreach (string site in siteList)
                {
                    sites.Add(site);
                }
            }
            lstSite.ItemsSource = sites;
        }

        /// <summary>
        /// 編集後の一覧
        /// </summary>
        public StringCollection ViewSiteList
        {
            get
            {
                // A new collection on every read, so the list passed to the constructor is never
                // changed by this dialog.
                var list = new StringCollection();
                foreach (string site in sites)
                {
                    list.Add(site);
                }
                return list;
            }
        }

        private void AddSite()
        {
            // 前後の空白を除き、空や登録済み（大文字小文字を区別しない）のサイトは追加しない
            string site = txtSite.Text.Trim();
            if (site.Length == 0)
            {
                return;
            }
            foreach (string item in sites)
            {
                // Compare with ignoreCase true: typing "Example.com" while "example.com" is listed
                // returns here, adding nothing and leaving the text box as typed.
                if (string.Compare(item, site, true) == 0)
                {
                    return;
                }
            }
            sites.Add(site);
            txtSite.Text = "";
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            AddSite();
        }

        private void txtSite_KeyDown(object sender, KeyEventArgs e)
        {
            // Return adds the site like the Add button; marking the key handled stops it from
            // being processed further.
            if (e.Key == Key.Return)
            {
                AddSite();
                e.Handled = true;
            }
        }

        private void btnDel_Click(object sender, RoutedEventArgs e)
        {
            var site = lstSite.SelectedItem as string;
            // With nothing selected, or a selected item that is not a string, the list stays
            // unchanged; Remove drops the first equal entry.
            if (site != null)
            {
                sites.Remove(site);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
