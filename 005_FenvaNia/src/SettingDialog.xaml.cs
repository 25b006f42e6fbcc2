/*
 * Dialog window holding one checkbox setting that the caller reads and writes through a getter and
 * setter; in trace mode its title gets a debug suffix.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

using WpfCommonLib;

namespace FenvaNia
{
    /// <summary>
    /// Interaction logic for SettingDialog.xaml
    /// </summary>
    public partial class SSBProSettingDialog : WindowBase
    {

        WpfCommonLib.GrobalSettingInfo GrobalInfo = WpfCommonLib.GrobalSettingInfo.GetInstance();


        public SSBProSettingDialog()
        {
            // Runs first so the XAML title exists before any suffix is appended.
            InitializeComponent();

            // デバッグモードだった場合は、(Debug) と表示する
           if (GrobalInfo.IsTraceMode) { Title = Title + " (Debug)"; }
        }

        public Boolean GetIgnoreScaleout() {

            // IsChecked is a nullable bool, so an indeterminate (null) state also returns false.
            if (chkScaleout.IsChecked == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        public void SetIgnoreScaleout(Boolean isChecked)
        {
            chkScaleout.IsChecked = isChecked;
        }
    }
}
