/*
 * Builds a fresh local bookmark file when the bookmark data is initialised: an XML document with a
 * UTF-8 declaration and one empty root element, stamped with a display name, an identifier and the
 * current local time. Nothing is read back or merged. Any existing file at LocalBookmarkFilePath
 * is overwritten by the save, and a failed save is logged rather than thrown, so the caller
 * continues either way.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SecureBrowserUserControl;
using WpfCommonLib;
using static WpfCommonLib.SSGPolicy;
using System.Web.Configuration;
using System.Xml;
using System.Windows.Controls;
using System.Web;
using System.Runtime.InteropServices;
using System.Windows.Controls.Primitives;
using System.Web.UI;
using System.Windows.Interop;
using Microsoft.Win32;

namespace FenvaNia
{
    #region MainWindviewModel

    /// <summary>
    /// メインウィンドウのビューモデル定義クラス
    /// </summary>
    public partial class MainWindowViewModel : ViewModelBase, IRequestTabStateChangeViewModel, IRequestControlFocusViewModel, IRequestLocationChangedViewModel, IRequestStatusTextChangedViewModel, IRequestSecurityStateChangeViewModel
    {
        #region Local Bookmark Method

        /// <summary>
        /// ブックマークデータ初期化時に新規でブックマークデータファイルを作成する
        /// </summary>
        private void CreateInitBookmarkData()
        {
            XmlDocument xDoc = new XmlDocument();
            XmlDeclaration acceptDec = xDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xDoc.AppendChild(acceptDec);
            // The root element carries no child nodes; its three attributes are the whole initial
            // content, so later bookmark entries have to be added beneath this element.
            XmlElement rootAccept = xDoc.CreateElement("root");
            rootAccept.SetAttribute("name", FenvaNia.Properties.Resources.sideBookmark);
            rootAccept.SetAttribute("uid", GrobalInfo.QaPsBkGUID);
            // The update stamp has 14 digits, from year down to second, in local time.
            rootAccept.SetAttribute("update", DateTime.Now.ToString("yyyyMMddHHmmss"));
            xDoc.AppendChild(rootAccept);

            try
            {
                // XmlDocument.Save writes to the path, replacing any file already there; if the
                // directory is missing or the file is locked it throws, and the catch below
                // handles that.
                xDoc.Save(LocalBookmarkFilePath);
            }
            catch (Exception ex)
            {
                // The stack trace and message are logged as two separate entries, and the
                // exception is not rethrown, so a failed save leaves no file and the caller is not
                // told.
                logger.WriteErrorLog(ex.StackTrace);
                logger.WriteErrorLog(ex.Message);
            }
        }

        #endregion

        #region Server by Location ModuleCheck Method

        #endregion

        #region Local Method

        #endregion

    }
    #endregion
}
