using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using WpfCommonLib;
using System.Windows.Markup;

namespace FenvaNia
{
    /// <summary>
    /// settingdialog.xaml の相互作用ロジック
    /// </summary>
    public partial class SSBProSettingDialog : WindowBase
    {
        WpfCommonLib.GrobalSettingInfo GrobalInfo = WpfCommonLib.GrobalSettingInfo.GetInstance();

        public SSBProSettingDialog()
        {
            InitializeComponent();
            // The title is changed after InitializeComponent, so the suffix is appended to the
            // title set in the XAML.
            if (GrobalInfo.IsTraceMode)
            {
                Title += " (Debug)";
            }
        }

        public bool GetIgnoreScaleout()
        {
            // IsChecked is a nullable bool, so an indeterminate (null) state reads as false, the
            // same as unchecked.
            if (chkScaleout.IsChecked.GetValueOrDefault())
            { return (true); }
            else
            { return (false); }
        }

        public void SetIgnoreScaleout(bool isChecked)
        {
            chkScaleout.IsChecked = isChecked;
        }
    }
}
