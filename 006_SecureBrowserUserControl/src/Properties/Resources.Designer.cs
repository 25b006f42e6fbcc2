namespace SecureBrowserUserControl.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SecureBrowserUserControl.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string btnAddNewTab
        {
            get
            {
                return ResourceManager.GetString("btnAddNewTab", resourceCulture);
            }
        }

        public static string btnCancel
        {
            get
            {
                return ResourceManager.GetString("btnCancel", resourceCulture);
            }
        }

        public static string btnClearAuthInfo
        {
            get
            {
                return ResourceManager.GetString("btnClearAuthInfo", resourceCulture);
            }
        }

        public static string btnClose
        {
            get
            {
                return ResourceManager.GetString("btnClose", resourceCulture);
            }
        }

        public static string btnDown
        {
            get
            {
                return ResourceManager.GetString("btnDown", resourceCulture);
            }
        }

        public static string btnOpen
        {
            get
            {
                return ResourceManager.GetString("btnOpen", resourceCulture);
            }
        }

        public static string btnOpen2
        {
            get
            {
                return ResourceManager.GetString("btnOpen2", resourceCulture);
            }
        }

        public static string btnReset
        {
            get
            {
                return ResourceManager.GetString("btnReset", resourceCulture);
            }
        }

        public static string btnTabClose
        {
            get
            {
                return ResourceManager.GetString("btnTabClose", resourceCulture);
            }
        }

        public static string btnUp
        {
            get
            {
                return ResourceManager.GetString("btnUp", resourceCulture);
            }
        }

        public static string btnUpload
        {
            get
            {
                return ResourceManager.GetString("btnUpload", resourceCulture);
            }
        }

        public static string btnViewAddDel
        {
            get
            {
                return ResourceManager.GetString("btnViewAddDel", resourceCulture);
            }
        }

        public static string clmAccount
        {
            get
            {
                return ResourceManager.GetString("clmAccount", resourceCulture);
            }
        }

        public static string clmAction
        {
            get
            {
                return ResourceManager.GetString("clmAction", resourceCulture);
            }
        }

        public static string clmFile
        {
            get
            {
                return ResourceManager.GetString("clmFile", resourceCulture);
            }
        }

        public static string clmName
        {
            get
            {
                return ResourceManager.GetString("clmName", resourceCulture);
            }
        }

        public static string clmSize
        {
            get
            {
                return ResourceManager.GetString("clmSize", resourceCulture);
            }
        }

        public static string clmTitle
        {
            get
            {
                return ResourceManager.GetString("clmTitle", resourceCulture);
            }
        }

        public static string clmUpdate
        {
            get
            {
                return ResourceManager.GetString("clmUpdate", resourceCulture);
            }
        }

        public static string clmUpdateDate
        {
            get
            {
                return ResourceManager.GetString("clmUpdateDate", resourceCulture);
            }
        }

        public static string clmUrl
        {
            get
            {
                return ResourceManager.GetString("clmUrl", resourceCulture);
            }
        }

        public static string ctxCopyUrl
        {
            get
            {
                return ResourceManager.GetString("ctxCopyUrl", resourceCulture);
            }
        }

        public static string ctxOpenInNewWindow
        {
            get
            {
                return ResourceManager.GetString("ctxOpenInNewWindow", resourceCulture);
            }
        }

        public static string ctxOpenNewTab
        {
            get
            {
                return ResourceManager.GetString("ctxOpenNewTab", resourceCulture);
            }
        }

        public static string ctxSavetoImg
        {
            get
            {
                return ResourceManager.GetString("ctxSavetoImg", resourceCulture);
            }
        }

        public static string dlgAuthInput
        {
            get
            {
                return ResourceManager.GetString("dlgAuthInput", resourceCulture);
            }
        }

        public static string dlgBookmarkDlManager
        {
            get
            {
                return ResourceManager.GetString("dlgBookmarkDlManager", resourceCulture);
            }
        }

        public static string dlgBookmarkManager
        {
            get
            {
                return ResourceManager.GetString("dlgBookmarkManager", resourceCulture);
            }
        }

        public static string dlgComTitle
        {
            get
            {
                return ResourceManager.GetString("dlgComTitle", resourceCulture);
            }
        }

        public static string dlgDocuWorksDocument
        {
            get
            {
                return ResourceManager.GetString("dlgDocuWorksDocument", resourceCulture);
            }
        }

        public static string dlgExportTitle
        {
            get
            {
                return ResourceManager.GetString("dlgExportTitle", resourceCulture);
            }
        }

        public static string dlgFileDownload
        {
            get
            {
                return ResourceManager.GetString("dlgFileDownload", resourceCulture);
            }
        }

        public static string dlgFileManager
        {
            get
            {
                return ResourceManager.GetString("dlgFileManager", resourceCulture);
            }
        }

        public static string dlgPasswordInput
        {
            get
            {
                return ResourceManager.GetString("dlgPasswordInput", resourceCulture);
            }
        }

        public static string dlgProxyAuthInput
        {
            get
            {
                return ResourceManager.GetString("dlgProxyAuthInput", resourceCulture);
            }
        }

        public static string dlgRename
        {
            get
            {
                return ResourceManager.GetString("dlgRename", resourceCulture);
            }
        }

        public static string dlgSelectFile
        {
            get
            {
                return ResourceManager.GetString("dlgSelectFile", resourceCulture);
            }
        }

        public static string dlgUpdateSelect
        {
            get
            {
                return ResourceManager.GetString("dlgUpdateSelect", resourceCulture);
            }
        }

        public static string lblAccountElem
        {
            get
            {
                return ResourceManager.GetString("lblAccountElem", resourceCulture);
            }
        }

        public static string lblArchive
        {
            get
            {
                return ResourceManager.GetString("lblArchive", resourceCulture);
            }
        }

        public static string lblAttribute
        {
            get
            {
                return ResourceManager.GetString("lblAttribute", resourceCulture);
            }
        }

        public static string lblAttributeValue
        {
            get
            {
                return ResourceManager.GetString("lblAttributeValue", resourceCulture);
            }
        }

        public static string lblCancelSearch
        {
            get
            {
                return ResourceManager.GetString("lblCancelSearch", resourceCulture);
            }
        }

        public static string lblComfirmError
        {
            get
            {
                return ResourceManager.GetString("lblComfirmError", resourceCulture);
            }
        }

        public static string lblComfirmMaster
        {
            get
            {
                return ResourceManager.GetString("lblComfirmMaster", resourceCulture);
            }
        }

        public static string lblComplete
        {
            get
            {
                return ResourceManager.GetString("lblComplete", resourceCulture);
            }
        }

        public static string lblDescription
        {
            get
            {
                return ResourceManager.GetString("lblDescription", resourceCulture);
            }
        }

        public static string lblDirectory
        {
            get
            {
                return ResourceManager.GetString("lblDirectory", resourceCulture);
            }
        }

        public static string lblDownload
        {
            get
            {
                return ResourceManager.GetString("lblDownload", resourceCulture);
            }
        }

        public static string lblDownloadFolder
        {
            get
            {
                return ResourceManager.GetString("lblDownloadFolder", resourceCulture);
            }
        }

        public static string lblExtract
        {
            get
            {
                return ResourceManager.GetString("lblExtract", resourceCulture);
            }
        }

        public static string lblFileName
        {
            get
            {
                return ResourceManager.GetString("lblFileName", resourceCulture);
            }
        }

        public static string lblFitPage
        {
            get
            {
                return ResourceManager.GetString("lblFitPage", resourceCulture);
            }
        }

        public static string lblFitWidth
        {
            get
            {
                return ResourceManager.GetString("lblFitWidth", resourceCulture);
            }
        }

        public static string lblFolder
        {
            get
            {
                return ResourceManager.GetString("lblFolder", resourceCulture);
            }
        }

        public static string lblInputMaster
        {
            get
            {
                return ResourceManager.GetString("lblInputMaster", resourceCulture);
            }
        }

        public static string lblInputPassword
        {
            get
            {
                return ResourceManager.GetString("lblInputPassword", resourceCulture);
            }
        }

        public static string lblInputValue
        {
            get
            {
                return ResourceManager.GetString("lblInputValue", resourceCulture);
            }
        }

        public static string lblLocalComputer
        {
            get
            {
                return ResourceManager.GetString("lblLocalComputer", resourceCulture);
            }
        }

        public static string lblLoginElem
        {
            get
            {
                return ResourceManager.GetString("lblLoginElem", resourceCulture);
            }
        }

        public static string lblNewDirectory
        {
            get
            {
                return ResourceManager.GetString("lblNewDirectory", resourceCulture);
            }
        }

        public static string lblNewMaster
        {
            get
            {
                return ResourceManager.GetString("lblNewMaster", resourceCulture);
            }
        }

        public static string lblNextPage
        {
            get
            {
                return ResourceManager.GetString("lblNextPage", resourceCulture);
            }
        }

        public static string lblNextSearch
        {
            get
            {
                return ResourceManager.GetString("lblNextSearch", resourceCulture);
            }
        }

        public static string lblOperation
        {
            get
            {
                return ResourceManager.GetString("lblOperation", resourceCulture);
            }
        }

        public static string lblOutline
        {
            get
            {
                return ResourceManager.GetString("lblOutline", resourceCulture);
            }
        }

        public static string lblPasswordElem
        {
            get
            {
                return ResourceManager.GetString("lblPasswordElem", resourceCulture);
            }
        }

        public static string lblPrevPage
        {
            get
            {
                return ResourceManager.GetString("lblPrevPage", resourceCulture);
            }
        }

        public static string lblPrevSearch
        {
            get
            {
                return ResourceManager.GetString("lblPrevSearch", resourceCulture);
            }
        }

        public static string lblPrint
        {
            get
            {
                return ResourceManager.GetString("lblPrint", resourceCulture);
            }
        }

        public static string lblSearch
        {
            get
            {
                return ResourceManager.GetString("lblSearch", resourceCulture);
            }
        }

        public static string lblSelectMessage
        {
            get
            {
                return ResourceManager.GetString("lblSelectMessage", resourceCulture);
            }
        }

        public static string lblSetPassword
        {
            get
            {
                return ResourceManager.GetString("lblSetPassword", resourceCulture);
            }
        }

        public static string lblShowQuickAccess
        {
            get
            {
                return ResourceManager.GetString("lblShowQuickAccess", resourceCulture);
            }
        }

        public static string lblUseZip20
        {
            get
            {
                return ResourceManager.GetString("lblUseZip20", resourceCulture);
            }
        }

        public static string lblZoomIn
        {
            get
            {
                return ResourceManager.GetString("lblZoomIn", resourceCulture);
            }
        }

        public static string lblZoomOut
        {
            get
            {
                return ResourceManager.GetString("lblZoomOut", resourceCulture);
            }
        }

        public static string liFile
        {
            get
            {
                return ResourceManager.GetString("liFile", resourceCulture);
            }
        }

        public static string liPass
        {
            get
            {
                return ResourceManager.GetString("liPass", resourceCulture);
            }
        }

        public static string liUser
        {
            get
            {
                return ResourceManager.GetString("liUser", resourceCulture);
            }
        }

        public static string miArchive
        {
            get
            {
                return ResourceManager.GetString("miArchive", resourceCulture);
            }
        }

        public static string miCancel
        {
            get
            {
                return ResourceManager.GetString("miCancel", resourceCulture);
            }
        }

        public static string miCretateDir
        {
            get
            {
                return ResourceManager.GetString("miCretateDir", resourceCulture);
            }
        }

        public static string miDelete
        {
            get
            {
                return ResourceManager.GetString("miDelete", resourceCulture);
            }
        }

        public static string miDetail
        {
            get
            {
                return ResourceManager.GetString("miDetail", resourceCulture);
            }
        }

        public static string miEdit
        {
            get
            {
                return ResourceManager.GetString("miEdit", resourceCulture);
            }
        }

        public static string miEmpty
        {
            get
            {
                return ResourceManager.GetString("miEmpty", resourceCulture);
            }
        }

        public static string miExtract
        {
            get
            {
                return ResourceManager.GetString("miExtract", resourceCulture);
            }
        }

        public static string miFilezen
        {
            get
            {
                return ResourceManager.GetString("miFilezen", resourceCulture);
            }
        }

        public static string miFilezenS
        {
            get
            {
                return ResourceManager.GetString("miFilezenS", resourceCulture);
            }
        }

        public static string miMenu
        {
            get
            {
                return ResourceManager.GetString("miMenu", resourceCulture);
            }
        }

        public static string miRename
        {
            get
            {
                return ResourceManager.GetString("miRename", resourceCulture);
            }
        }

        public static string msgAlreadyExistsFileOrDir
        {
            get
            {
                return ResourceManager.GetString("msgAlreadyExistsFileOrDir", resourceCulture);
            }
        }

        public static string msgAlreadyUploading
        {
            get
            {
                return ResourceManager.GetString("msgAlreadyUploading", resourceCulture);
            }
        }

        public static string msgArchiveCanceled
        {
            get
            {
                return ResourceManager.GetString("msgArchiveCanceled", resourceCulture);
            }
        }

        public static string msgArchiveExec
        {
            get
            {
                return ResourceManager.GetString("msgArchiveExec", resourceCulture);
            }
        }

        public static string msgArchiveFailed
        {
            get
            {
                return ResourceManager.GetString("msgArchiveFailed", resourceCulture);
            }
        }

        public static string msgCanceled
        {
            get
            {
                return ResourceManager.GetString("msgCanceled", resourceCulture);
            }
        }

        public static string msgClearAuthInfo
        {
            get
            {
                return ResourceManager.GetString("msgClearAuthInfo", resourceCulture);
            }
        }

        public static string msgComplete
        {
            get
            {
                return ResourceManager.GetString("msgComplete", resourceCulture);
            }
        }

        public static string msgDefApprovalCommnet
        {
            get
            {
                return ResourceManager.GetString("msgDefApprovalCommnet", resourceCulture);
            }
        }

        public static string msgDelete
        {
            get
            {
                return ResourceManager.GetString("msgDelete", resourceCulture);
            }
        }

        public static string msgDeleteAuthData
        {
            get
            {
                return ResourceManager.GetString("msgDeleteAuthData", resourceCulture);
            }
        }

        public static string msgDistSubDirectory
        {
            get
            {
                return ResourceManager.GetString("msgDistSubDirectory", resourceCulture);
            }
        }

        public static string msgDontShowAgain
        {
            get
            {
                return ResourceManager.GetString("msgDontShowAgain", resourceCulture);
            }
        }

        public static string msgDownload
        {
            get
            {
                return ResourceManager.GetString("msgDownload", resourceCulture);
            }
        }

        public static string msgEmptyDirName
        {
            get
            {
                return ResourceManager.GetString("msgEmptyDirName", resourceCulture);
            }
        }

        public static string msgEmptyFileName
        {
            get
            {
                return ResourceManager.GetString("msgEmptyFileName", resourceCulture);
            }
        }

        public static string msgFileZenLoginFailed
        {
            get
            {
                return ResourceManager.GetString("msgFileZenLoginFailed", resourceCulture);
            }
        }

        public static string msgFileZenSCannotUpload
        {
            get
            {
                return ResourceManager.GetString("msgFileZenSCannotUpload", resourceCulture);
            }
        }

        public static string msgFileZenSCreateFolderFailed
        {
            get
            {
                return ResourceManager.GetString("msgFileZenSCreateFolderFailed", resourceCulture);
            }
        }

        public static string msgFileZenSExtEmpty
        {
            get
            {
                return ResourceManager.GetString("msgFileZenSExtEmpty", resourceCulture);
            }
        }

        public static string msgFileZenSExtErr
        {
            get
            {
                return ResourceManager.GetString("msgFileZenSExtErr", resourceCulture);
            }
        }

        public static string msgFileZenSForceLogin
        {
            get
            {
                return ResourceManager.GetString("msgFileZenSForceLogin", resourceCulture);
            }
        }

        public static string msgFileZenSLoginFailed
        {
            get
            {
                return ResourceManager.GetString("msgFileZenSLoginFailed", resourceCulture);
            }
        }

        public static string msgFileZenSMissionCompFailed
        {
            get
            {
                return ResourceManager.GetString("msgFileZenSMissionCompFailed", resourceCulture);
            }
        }

        public static string msgFileZenSNoApproval
        {
            get
            {
                return ResourceManager.GetString("msgFileZenSNoApproval", resourceCulture);
            }
        }

        public static string msgFileZenSOutOfSpace
        {
            get
            {
                return ResourceManager.GetString("msgFileZenSOutOfSpace", resourceCulture);
            }
        }

        public static string msgFileZenSTooLarge
        {
            get
            {
                return ResourceManager.GetString("msgFileZenSTooLarge", resourceCulture);
            }
        }

        public static string msgFileZenSUploadDisAllow
        {
            get
            {
                return ResourceManager.GetString("msgFileZenSUploadDisAllow", resourceCulture);
            }
        }

        public static string msgFileZenSUploadFailed
        {
            get
            {
                return ResourceManager.GetString("msgFileZenSUploadFailed", resourceCulture);
            }
        }

        public static string msgIntegrate
        {
            get
            {
                return ResourceManager.GetString("msgIntegrate", resourceCulture);
            }
        }

        public static string msgInvalidChar
        {
            get
            {
                return ResourceManager.GetString("msgInvalidChar", resourceCulture);
            }
        }

        public static string msgInvalidCharDir
        {
            get
            {
                return ResourceManager.GetString("msgInvalidCharDir", resourceCulture);
            }
        }

        public static string msgMaxNest
        {
            get
            {
                return ResourceManager.GetString("msgMaxNest", resourceCulture);
            }
        }

        public static string msgMultiDelete
        {
            get
            {
                return ResourceManager.GetString("msgMultiDelete", resourceCulture);
            }
        }

        public static string msgNotDownload
        {
            get
            {
                return ResourceManager.GetString("msgNotDownload", resourceCulture);
            }
        }

        public static string msgNotDownloadLarge
        {
            get
            {
                return ResourceManager.GetString("msgNotDownloadLarge", resourceCulture);
            }
        }

        public static string msgNotExtract
        {
            get
            {
                return ResourceManager.GetString("msgNotExtract", resourceCulture);
            }
        }

        public static string msgNotOpen
        {
            get
            {
                return ResourceManager.GetString("msgNotOpen", resourceCulture);
            }
        }

        public static string msgOverwrite
        {
            get
            {
                return ResourceManager.GetString("msgOverwrite", resourceCulture);
            }
        }

        public static string msgResetComfirm
        {
            get
            {
                return ResourceManager.GetString("msgResetComfirm", resourceCulture);
            }
        }

        public static string msgResetOrder
        {
            get
            {
                return ResourceManager.GetString("msgResetOrder", resourceCulture);
            }
        }

        public static string msgSkipSanitize
        {
            get
            {
                return ResourceManager.GetString("msgSkipSanitize", resourceCulture);
            }
        }

        public static string msgUpload
        {
            get
            {
                return ResourceManager.GetString("msgUpload", resourceCulture);
            }
        }

        public static string msgWaiting
        {
            get
            {
                return ResourceManager.GetString("msgWaiting", resourceCulture);
            }
        }

        public static string msgWarnExport
        {
            get
            {
                return ResourceManager.GetString("msgWarnExport", resourceCulture);
            }
        }

        public static string OpenInNewTab
        {
            get
            {
                return ResourceManager.GetString("OpenInNewTab", resourceCulture);
            }
        }

        public static string OpenInNewWindow
        {
            get
            {
                return ResourceManager.GetString("OpenInNewWindow", resourceCulture);
            }
        }

        public static string permissionRequest
        {
            get
            {
                return ResourceManager.GetString("permissionRequest", resourceCulture);
            }
        }

        public static string permissionRequestCamera
        {
            get
            {
                return ResourceManager.GetString("permissionRequestCamera", resourceCulture);
            }
        }

        public static string permissionRequestClipboardRead
        {
            get
            {
                return ResourceManager.GetString("permissionRequestClipboardRead", resourceCulture);
            }
        }

        public static string permissionRequestGeolocation
        {
            get
            {
                return ResourceManager.GetString("permissionRequestGeolocation", resourceCulture);
            }
        }

        public static string permissionRequestMicrophone
        {
            get
            {
                return ResourceManager.GetString("permissionRequestMicrophone", resourceCulture);
            }
        }

        public static string permissionRequestNotifications
        {
            get
            {
                return ResourceManager.GetString("permissionRequestNotifications", resourceCulture);
            }
        }

        public static string permissionRequestOtherSensors
        {
            get
            {
                return ResourceManager.GetString("permissionRequestOtherSensors", resourceCulture);
            }
        }

        public static string permissionRequestThisFile
        {
            get
            {
                return ResourceManager.GetString("permissionRequestThisFile", resourceCulture);
            }
        }

        public static string rbDownload
        {
            get
            {
                return ResourceManager.GetString("rbDownload", resourceCulture);
            }
        }

        public static string rbIntegrate
        {
            get
            {
                return ResourceManager.GetString("rbIntegrate", resourceCulture);
            }
        }

        public static string rbUpload
        {
            get
            {
                return ResourceManager.GetString("rbUpload", resourceCulture);
            }
        }

        public static string tabBookmark
        {
            get
            {
                return ResourceManager.GetString("tabBookmark", resourceCulture);
            }
        }

        public static string tabBookmarkBar
        {
            get
            {
                return ResourceManager.GetString("tabBookmarkBar", resourceCulture);
            }
        }

        public static string tabCommonBookmark
        {
            get
            {
                return ResourceManager.GetString("tabCommonBookmark", resourceCulture);
            }
        }

        public static string tabDownload
        {
            get
            {
                return ResourceManager.GetString("tabDownload", resourceCulture);
            }
        }

        public static string tabHome
        {
            get
            {
                return ResourceManager.GetString("tabHome", resourceCulture);
            }
        }

        public static string tabQuickAccess
        {
            get
            {
                return ResourceManager.GetString("tabQuickAccess", resourceCulture);
            }
        }

        public static string tipTitle
        {
            get
            {
                return ResourceManager.GetString("tipTitle", resourceCulture);
            }
        }

        public static string titleAddBookmark
        {
            get
            {
                return ResourceManager.GetString("titleAddBookmark", resourceCulture);
            }
        }

        public static string titleAddDir
        {
            get
            {
                return ResourceManager.GetString("titleAddDir", resourceCulture);
            }
        }

        public static string titleEditBookmark
        {
            get
            {
                return ResourceManager.GetString("titleEditBookmark", resourceCulture);
            }
        }

        public static string titleEditDir
        {
            get
            {
                return ResourceManager.GetString("titleEditDir", resourceCulture);
            }
        }

        public static string titleExtract
        {
            get
            {
                return ResourceManager.GetString("titleExtract", resourceCulture);
            }
        }

        public static string titleInputMaster
        {
            get
            {
                return ResourceManager.GetString("titleInputMaster", resourceCulture);
            }
        }

        public static string titleNewMaster
        {
            get
            {
                return ResourceManager.GetString("titleNewMaster", resourceCulture);
            }
        }

        public static string titleQaCustom
        {
            get
            {
                return ResourceManager.GetString("titleQaCustom", resourceCulture);
            }
        }

        public static string titleSelectFile
        {
            get
            {
                return ResourceManager.GetString("titleSelectFile", resourceCulture);
            }
        }
    }
}
