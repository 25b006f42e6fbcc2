namespace FenvaNia.Properties {
    /// <summary>
    ///   強く型付けされたリソース クラスです。 ローカライズされた文字列を検索するなどのためのものです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが
    // ResGen または Visual Studio のようなツールを使って自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に ResGen
    // を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FenvaNia.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   厳密に型指定されたこのリソース クラスを使用して、すべての検索リソースの
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AppAccessDenied {
            get {
                return ResourceManager.GetString("AppAccessDenied", resourceCulture);
            }
        }
        
        public static string Application {
            get {
                return ResourceManager.GetString("Application", resourceCulture);
            }
        }
        
        public static System.Drawing.Bitmap btn_back {
            get {
                object obj = ResourceManager.GetObject("btn_back", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string btnAddNewTab {
            get {
                return ResourceManager.GetString("btnAddNewTab", resourceCulture);
            }
        }
        
        public static string btnDelete {
            get {
                return ResourceManager.GetString("btnDelete", resourceCulture);
            }
        }
        
        public static string btnExport {
            get {
                return ResourceManager.GetString("btnExport", resourceCulture);
            }
        }
        
        public static string btnInport {
            get {
                return ResourceManager.GetString("btnInport", resourceCulture);
            }
        }
        
        public static string btnOpen {
            get {
                return ResourceManager.GetString("btnOpen", resourceCulture);
            }
        }
        
        public static string btnOpenApp {
            get {
                return ResourceManager.GetString("btnOpenApp", resourceCulture);
            }
        }
        
        public static string btnOpenViewer {
            get {
                return ResourceManager.GetString("btnOpenViewer", resourceCulture);
            }
        }
        
        public static string btnTabClose {
            get {
                return ResourceManager.GetString("btnTabClose", resourceCulture);
            }
        }
        
        public static string chkCookie {
            get {
                return ResourceManager.GetString("chkCookie", resourceCulture);
            }
        }
        
        public static string chkHistory {
            get {
                return ResourceManager.GetString("chkHistory", resourceCulture);
            }
        }
        
        public static string chkProxyAuth {
            get {
                return ResourceManager.GetString("chkProxyAuth", resourceCulture);
            }
        }
        
        public static string ciAll {
            get {
                return ResourceManager.GetString("ciAll", resourceCulture);
            }
        }
        
        public static string ciArchiveMes {
            get {
                return ResourceManager.GetString("ciArchiveMes", resourceCulture);
            }
        }
        
        public static string ciCancel {
            get {
                return ResourceManager.GetString("ciCancel", resourceCulture);
            }
        }
        
        public static string ciCopyLogMes {
            get {
                return ResourceManager.GetString("ciCopyLogMes", resourceCulture);
            }
        }
        
        public static string ciCopySettingMes {
            get {
                return ResourceManager.GetString("ciCopySettingMes", resourceCulture);
            }
        }
        
        public static string ciExport {
            get {
                return ResourceManager.GetString("ciExport", resourceCulture);
            }
        }
        
        public static string ciGetAppVersionMes {
            get {
                return ResourceManager.GetString("ciGetAppVersionMes", resourceCulture);
            }
        }
        
        public static string ciGetErrorLog {
            get {
                return ResourceManager.GetString("ciGetErrorLog", resourceCulture);
            }
        }
        
        public static string ciGetLinkAppInfo {
            get {
                return ResourceManager.GetString("ciGetLinkAppInfo", resourceCulture);
            }
        }
        
        public static string ciGetSysInfoMes {
            get {
                return ResourceManager.GetString("ciGetSysInfoMes", resourceCulture);
            }
        }
        
        public static string ciKind {
            get {
                return ResourceManager.GetString("ciKind", resourceCulture);
            }
        }
        
        public static string ciStartMes {
            get {
                return ResourceManager.GetString("ciStartMes", resourceCulture);
            }
        }
        
        public static string ciTitle {
            get {
                return ResourceManager.GetString("ciTitle", resourceCulture);
            }
        }
        
        public static string cmpAddBtn {
            get {
                return ResourceManager.GetString("cmpAddBtn", resourceCulture);
            }
        }
        
        public static string cmpAddLabel {
            get {
                return ResourceManager.GetString("cmpAddLabel", resourceCulture);
            }
        }
        
        public static string cmpCloseBtn {
            get {
                return ResourceManager.GetString("cmpCloseBtn", resourceCulture);
            }
        }
        
        public static string cmpDelBtn {
            get {
                return ResourceManager.GetString("cmpDelBtn", resourceCulture);
            }
        }
        
        public static string cmpHeader {
            get {
                return ResourceManager.GetString("cmpHeader", resourceCulture);
            }
        }
        
        public static string cmpSiteList {
            get {
                return ResourceManager.GetString("cmpSiteList", resourceCulture);
            }
        }
        
        public static string cmpTitle {
            get {
                return ResourceManager.GetString("cmpTitle", resourceCulture);
            }
        }
        
        public static string ctxAlldelete {
            get {
                return ResourceManager.GetString("ctxAlldelete", resourceCulture);
            }
        }
        
        public static string ctxCopy {
            get {
                return ResourceManager.GetString("ctxCopy", resourceCulture);
            }
        }
        
        public static string ctxCopy2 {
            get {
                return ResourceManager.GetString("ctxCopy2", resourceCulture);
            }
        }
        
        public static string ctxCopyUrl {
            get {
                return ResourceManager.GetString("ctxCopyUrl", resourceCulture);
            }
        }
        
        public static string ctxCut {
            get {
                return ResourceManager.GetString("ctxCut", resourceCulture);
            }
        }
        
        public static string ctxCut2 {
            get {
                return ResourceManager.GetString("ctxCut2", resourceCulture);
            }
        }
        
        public static string ctxGoBack {
            get {
                return ResourceManager.GetString("ctxGoBack", resourceCulture);
            }
        }
        
        public static string ctxGoForword {
            get {
                return ResourceManager.GetString("ctxGoForword", resourceCulture);
            }
        }
        
        public static string ctxOpenInNewWindow {
            get {
                return ResourceManager.GetString("ctxOpenInNewWindow", resourceCulture);
            }
        }
        
        public static string ctxOpenNewTab {
            get {
                return ResourceManager.GetString("ctxOpenNewTab", resourceCulture);
            }
        }
        
        public static string ctxPaste {
            get {
                return ResourceManager.GetString("ctxPaste", resourceCulture);
            }
        }
        
        public static string ctxPaste2 {
            get {
                return ResourceManager.GetString("ctxPaste2", resourceCulture);
            }
        }
        
        public static string ctxReload {
            get {
                return ResourceManager.GetString("ctxReload", resourceCulture);
            }
        }
        
        public static string ctxRemoveQA {
            get {
                return ResourceManager.GetString("ctxRemoveQA", resourceCulture);
            }
        }
        
        public static string ctxSaveToFile {
            get {
                return ResourceManager.GetString("ctxSaveToFile", resourceCulture);
            }
        }
        
        public static string ctxSelectAll {
            get {
                return ResourceManager.GetString("ctxSelectAll", resourceCulture);
            }
        }
        
        public static string delAllHistory {
            get {
                return ResourceManager.GetString("delAllHistory", resourceCulture);
            }
        }
        
        public static string delConfirmMes {
            get {
                return ResourceManager.GetString("delConfirmMes", resourceCulture);
            }
        }
        
        public static string delTitle {
            get {
                return ResourceManager.GetString("delTitle", resourceCulture);
            }
        }
        
        public static string dirPast {
            get {
                return ResourceManager.GetString("dirPast", resourceCulture);
            }
        }
        
        public static string dirToday {
            get {
                return ResourceManager.GetString("dirToday", resourceCulture);
            }
        }
        
        public static string dirYesterday {
            get {
                return ResourceManager.GetString("dirYesterday", resourceCulture);
            }
        }
        
        public static string dlgAccessPointError {
            get {
                return ResourceManager.GetString("dlgAccessPointError", resourceCulture);
            }
        }
        
        public static string dlgAccessPointTooLong {
            get {
                return ResourceManager.GetString("dlgAccessPointTooLong", resourceCulture);
            }
        }
        
        public static string dlgAppError {
            get {
                return ResourceManager.GetString("dlgAppError", resourceCulture);
            }
        }
        
        public static string dlgAuthCancel {
            get {
                return ResourceManager.GetString("dlgAuthCancel", resourceCulture);
            }
        }
        
        public static string dlgAuthCertComfirmError {
            get {
                return ResourceManager.GetString("dlgAuthCertComfirmError", resourceCulture);
            }
        }
        
        public static string dlgAuthClientCertError {
            get {
                return ResourceManager.GetString("dlgAuthClientCertError", resourceCulture);
            }
        }
        
        public static string dlgAuthComfirmWarn {
            get {
                return ResourceManager.GetString("dlgAuthComfirmWarn", resourceCulture);
            }
        }
        
        public static string dlgAuthDiffSetting {
            get {
                return ResourceManager.GetString("dlgAuthDiffSetting", resourceCulture);
            }
        }
        
        public static string dlgAuthError {
            get {
                return ResourceManager.GetString("dlgAuthError", resourceCulture);
            }
        }
        
        public static string dlgAuthErrTitle {
            get {
                return ResourceManager.GetString("dlgAuthErrTitle", resourceCulture);
            }
        }
        
        public static string dlgAuthExpireError {
            get {
                return ResourceManager.GetString("dlgAuthExpireError", resourceCulture);
            }
        }
        
        public static string dlgAuthSettingError {
            get {
                return ResourceManager.GetString("dlgAuthSettingError", resourceCulture);
            }
        }
        
        public static string dlgAuthSmartonError {
            get {
                return ResourceManager.GetString("dlgAuthSmartonError", resourceCulture);
            }
        }
        
        public static string dlgCancelBtn {
            get {
                return ResourceManager.GetString("dlgCancelBtn", resourceCulture);
            }
        }
        
        public static string dlgCertSelectedError {
            get {
                return ResourceManager.GetString("dlgCertSelectedError", resourceCulture);
            }
        }
        
        public static string dlgClientCertExpired {
            get {
                return ResourceManager.GetString("dlgClientCertExpired", resourceCulture);
            }
        }
        
        public static string dlgCloseComfirm {
            get {
                return ResourceManager.GetString("dlgCloseComfirm", resourceCulture);
            }
        }
        
        public static string dlgCloseOffline {
            get {
                return ResourceManager.GetString("dlgCloseOffline", resourceCulture);
            }
        }
        
        public static string dlgCloseTitle {
            get {
                return ResourceManager.GetString("dlgCloseTitle", resourceCulture);
            }
        }
        
        public static string dlgComTitle {
            get {
                return ResourceManager.GetString("dlgComTitle", resourceCulture);
            }
        }

        public static string dlgDlComplete {
            get {
                return ResourceManager.GetString("dlgDlComplete", resourceCulture);
            }
        }
        
        public static string dlgFileUpError {
            get {
                return ResourceManager.GetString("dlgFileUpError", resourceCulture);
            }
        }
        
        public static string dlgLaunchSkm {
            get {
                return ResourceManager.GetString("dlgLaunchSkm", resourceCulture);
            }
        }
        
        public static string dlgLibraryTitle {
            get {
                return ResourceManager.GetString("dlgLibraryTitle", resourceCulture);
            }
        }
        
        public static string dlgMakeInfoCancel {
            get {
                return ResourceManager.GetString("dlgMakeInfoCancel", resourceCulture);
            }
        }
        
        public static string dlgMakeInfoComplete {
            get {
                return ResourceManager.GetString("dlgMakeInfoComplete", resourceCulture);
            }
        }
        
        public static string dlgMakeInfoError {
            get {
                return ResourceManager.GetString("dlgMakeInfoError", resourceCulture);
            }
        }
        
        public static string dlgNotAvailableTime {
            get {
                return ResourceManager.GetString("dlgNotAvailableTime", resourceCulture);
            }
        }
        
        public static string dlgNotAvailableTime2 {
            get {
                return ResourceManager.GetString("dlgNotAvailableTime2", resourceCulture);
            }
        }
        
        public static string dlgNotAvailableTime3 {
            get {
                return ResourceManager.GetString("dlgNotAvailableTime3", resourceCulture);
            }
        }
        
        public static string dlgNotDLError {
            get {
                return ResourceManager.GetString("dlgNotDLError", resourceCulture);
            }
        }
        
        public static string dlgNotOpen {
            get {
                return ResourceManager.GetString("dlgNotOpen", resourceCulture);
            }
        }
        
        public static string dlgNotSupported {
            get {
                return ResourceManager.GetString("dlgNotSupported", resourceCulture);
            }
        }
        
        public static string dlgOpenFileError {
            get {
                return ResourceManager.GetString("dlgOpenFileError", resourceCulture);
            }
        }
        
        public static string dlgPassError {
            get {
                return ResourceManager.GetString("dlgPassError", resourceCulture);
            }
        }
        
        public static string dlgPortErr {
            get {
                return ResourceManager.GetString("dlgPortErr", resourceCulture);
            }
        }
        
        public static string dlgPortError {
            get {
                return ResourceManager.GetString("dlgPortError", resourceCulture);
            }
        }
        
        public static string dlgPrintError {
            get {
                return ResourceManager.GetString("dlgPrintError", resourceCulture);
            }
        }
        
        public static string dlgReAuthError {
            get {
                return ResourceManager.GetString("dlgReAuthError", resourceCulture);
            }
        }
        
        public static string dlgServerError {
            get {
                return ResourceManager.GetString("dlgServerError", resourceCulture);
            }
        }
        
        public static string dlgSysInfoWinOpen {
            get {
                return ResourceManager.GetString("dlgSysInfoWinOpen", resourceCulture);
            }
        }
        
        public static string dlgTitleErr {
            get {
                return ResourceManager.GetString("dlgTitleErr", resourceCulture);
            }
        }
        
        public static string dlgUpdateComBookSuccess {
            get {
                return ResourceManager.GetString("dlgUpdateComBookSuccess", resourceCulture);
            }
        }
        
        public static string dlgUpdateError {
            get {
                return ResourceManager.GetString("dlgUpdateError", resourceCulture);
            }
        }
        
        public static string dlgUpdateOnerWrite {
            get {
                return ResourceManager.GetString("dlgUpdateOnerWrite", resourceCulture);
            }
        }
        
        public static string dlgUpdateRetry {
            get {
                return ResourceManager.GetString("dlgUpdateRetry", resourceCulture);
            }
        }
        
        public static string dlgUpdateSelect {
            get {
                return ResourceManager.GetString("dlgUpdateSelect", resourceCulture);
            }
        }
        
        public static string dlgUpdateSmartonError {
            get {
                return ResourceManager.GetString("dlgUpdateSmartonError", resourceCulture);
            }
        }
        
        public static string dlgUpdateSmartonSuccess {
            get {
                return ResourceManager.GetString("dlgUpdateSmartonSuccess", resourceCulture);
            }
        }
        
        public static string dlgUpdateSuccess {
            get {
                return ResourceManager.GetString("dlgUpdateSuccess", resourceCulture);
            }
        }
        
        public static string dlgUserAccountError {
            get {
                return ResourceManager.GetString("dlgUserAccountError", resourceCulture);
            }
        }
        
        public static string dlgUserError {
            get {
                return ResourceManager.GetString("dlgUserError", resourceCulture);
            }
        }
        
        public static string draggable_grid_debug {
            get {
                return ResourceManager.GetString("draggable_grid_debug", resourceCulture);
            }
        }
        
        public static string envAccessPointAlreadyExixts {
            get {
                return ResourceManager.GetString("envAccessPointAlreadyExixts", resourceCulture);
            }
        }
        
        public static string envAccessPointInfo {
            get {
                return ResourceManager.GetString("envAccessPointInfo", resourceCulture);
            }
        }
        
        public static string envAddServer {
            get {
                return ResourceManager.GetString("envAddServer", resourceCulture);
            }
        }
        
        public static string envAlias {
            get {
                return ResourceManager.GetString("envAlias", resourceCulture);
            }
        }
        
        public static string envAppSetting {
            get {
                return ResourceManager.GetString("envAppSetting", resourceCulture);
            }
        }
        
        public static string envAuthInfo {
            get {
                return ResourceManager.GetString("envAuthInfo", resourceCulture);
            }
        }
        
        public static string envAuthInfoClearBtn {
            get {
                return ResourceManager.GetString("envAuthInfoClearBtn", resourceCulture);
            }
        }
        
        public static string envAuthSetting {
            get {
                return ResourceManager.GetString("envAuthSetting", resourceCulture);
            }
        }
        
        public static string envAutoSecure {
            get {
                return ResourceManager.GetString("envAutoSecure", resourceCulture);
            }
        }
        
        public static string envClientAuth {
            get {
                return ResourceManager.GetString("envClientAuth", resourceCulture);
            }
        }
        
        public static string envClientCert {
            get {
                return ResourceManager.GetString("envClientCert", resourceCulture);
            }
        }
        
        public static string envCompati {
            get {
                return ResourceManager.GetString("envCompati", resourceCulture);
            }
        }
        
        public static string envCompatiBtn {
            get {
                return ResourceManager.GetString("envCompatiBtn", resourceCulture);
            }
        }
        
        public static string envContentsSetting {
            get {
                return ResourceManager.GetString("envContentsSetting", resourceCulture);
            }
        }
        
        public static string envDelHistory {
            get {
                return ResourceManager.GetString("envDelHistory", resourceCulture);
            }
        }
        
        public static string envDelHistoryBtn {
            get {
                return ResourceManager.GetString("envDelHistoryBtn", resourceCulture);
            }
        }
        
        public static string envDelServer {
            get {
                return ResourceManager.GetString("envDelServer", resourceCulture);
            }
        }
        
        public static string envDisableAutoSecure {
            get {
                return ResourceManager.GetString("envDisableAutoSecure", resourceCulture);
            }
        }
        
        public static string envEditBtn {
            get {
                return ResourceManager.GetString("envEditBtn", resourceCulture);
            }
        }
        
        public static string envGeneral {
            get {
                return ResourceManager.GetString("envGeneral", resourceCulture);
            }
        }
        
        public static string envHost {
            get {
                return ResourceManager.GetString("envHost", resourceCulture);
            }
        }
        
        public static string envLibrary {
            get {
                return ResourceManager.GetString("envLibrary", resourceCulture);
            }
        }
        
        public static string envMake {
            get {
                return ResourceManager.GetString("envMake", resourceCulture);
            }
        }
        
        public static string envMimeSetting {
            get {
                return ResourceManager.GetString("envMimeSetting", resourceCulture);
            }
        }
        
        public static string envMouseMiddle {
            get {
                return ResourceManager.GetString("envMouseMiddle", resourceCulture);
            }
        }
        
        public static string envOpenSSWApp {
            get {
                return ResourceManager.GetString("envOpenSSWApp", resourceCulture);
            }
        }
        
        public static string envPort {
            get {
                return ResourceManager.GetString("envPort", resourceCulture);
            }
        }
        
        public static string envPrivacy {
            get {
                return ResourceManager.GetString("envPrivacy", resourceCulture);
            }
        }
        
        public static string envSearchSite {
            get {
                return ResourceManager.GetString("envSearchSite", resourceCulture);
            }
        }
        
        public static string envSetting {
            get {
                return ResourceManager.GetString("envSetting", resourceCulture);
            }
        }
        
        public static string envSsgConSetting {
            get {
                return ResourceManager.GetString("envSsgConSetting", resourceCulture);
            }
        }
        
        public static string envSysInfo {
            get {
                return ResourceManager.GetString("envSysInfo", resourceCulture);
            }
        }
        
        public static string envTitle {
            get {
                return ResourceManager.GetString("envTitle", resourceCulture);
            }
        }
        
        public static string envUseDlFIle {
            get {
                return ResourceManager.GetString("envUseDlFIle", resourceCulture);
            }
        }
        
        public static string envUserAuth {
            get {
                return ResourceManager.GetString("envUserAuth", resourceCulture);
            }
        }
        
        public static string envUserId {
            get {
                return ResourceManager.GetString("envUserId", resourceCulture);
            }
        }
        
        public static string envVersion {
            get {
                return ResourceManager.GetString("envVersion", resourceCulture);
            }
        }
        
        public static string evvSupport {
            get {
                return ResourceManager.GetString("evvSupport", resourceCulture);
            }
        }
        
        public static string FileAccessDenied {
            get {
                return ResourceManager.GetString("FileAccessDenied", resourceCulture);
            }
        }
        
        public static System.Drawing.Bitmap flag_256px {
            get {
                object obj = ResourceManager.GetObject("flag_256px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string index {
            get {
                return ResourceManager.GetString("index", resourceCulture);
            }
        }
        
        public static string lblAddresbar {
            get {
                return ResourceManager.GetString("lblAddresbar", resourceCulture);
            }
        }
        
        public static string lblBookmarkBar {
            get {
                return ResourceManager.GetString("lblBookmarkBar", resourceCulture);
            }
        }
        
        public static string lblCustom {
            get {
                return ResourceManager.GetString("lblCustom", resourceCulture);
            }
        }
        
        public static string lblDirectory {
            get {
                return ResourceManager.GetString("lblDirectory", resourceCulture);
            }
        }
        
        public static string lblDownload {
            get {
                return ResourceManager.GetString("lblDownload", resourceCulture);
            }
        }
        
        public static string lblHome {
            get {
                return ResourceManager.GetString("lblHome", resourceCulture);
            }
        }
        
        public static string lblImportSourceSelect {
            get {
                return ResourceManager.GetString("lblImportSourceSelect", resourceCulture);
            }
        }
        
        public static string lblMimeUsed {
            get {
                return ResourceManager.GetString("lblMimeUsed", resourceCulture);
            }
        }
        
        public static string lblMouseMiddle {
            get {
                return ResourceManager.GetString("lblMouseMiddle", resourceCulture);
            }
        }
        
        public static string lblNone {
            get {
                return ResourceManager.GetString("lblNone", resourceCulture);
            }
        }
        
        public static string lblOfficeFile {
            get {
                return ResourceManager.GetString("lblOfficeFile", resourceCulture);
            }
        }
        
        public static string lblOpenNow {
            get {
                return ResourceManager.GetString("lblOpenNow", resourceCulture);
            }
        }
        
        public static string lblPDFFile {
            get {
                return ResourceManager.GetString("lblPDFFile", resourceCulture);
            }
        }
        
        public static string lblRebootComfirm {
            get {
                return ResourceManager.GetString("lblRebootComfirm", resourceCulture);
            }
        }
        
        public static string lblShowQuickAccess {
            get {
                return ResourceManager.GetString("lblShowQuickAccess", resourceCulture);
            }
        }
        
        public static string lblUpload {
            get {
                return ResourceManager.GetString("lblUpload", resourceCulture);
            }
        }
        
        public static string lblWinNegogiateSet {
            get {
                return ResourceManager.GetString("lblWinNegogiateSet", resourceCulture);
            }
        }
        
        public static string liAccessPoint {
            get {
                return ResourceManager.GetString("liAccessPoint", resourceCulture);
            }
        }
        
        public static string liAddServerTitle {
            get {
                return ResourceManager.GetString("liAddServerTitle", resourceCulture);
            }
        }
        
        public static string liAlias {
            get {
                return ResourceManager.GetString("liAlias", resourceCulture);
            }
        }
        
        public static string liAlias2 {
            get {
                return ResourceManager.GetString("liAlias2", resourceCulture);
            }
        }
        
        public static string liAliasHint {
            get {
                return ResourceManager.GetString("liAliasHint", resourceCulture);
            }
        }
        
        public static string liCertCN {
            get {
                return ResourceManager.GetString("liCertCN", resourceCulture);
            }
        }
        
        public static string liCertificate {
            get {
                return ResourceManager.GetString("liCertificate", resourceCulture);
            }
        }
        
        public static string liExpireDate {
            get {
                return ResourceManager.GetString("liExpireDate", resourceCulture);
            }
        }
        
        public static string liNextUseCheck {
            get {
                return ResourceManager.GetString("liNextUseCheck", resourceCulture);
            }
        }
        
        public static string liPass {
            get {
                return ResourceManager.GetString("liPass", resourceCulture);
            }
        }
        
        public static string liSelectCertTitle {
            get {
                return ResourceManager.GetString("liSelectCertTitle", resourceCulture);
            }
        }
        
        public static string liSelectCertTitleError {
            get {
                return ResourceManager.GetString("liSelectCertTitleError", resourceCulture);
            }
        }
        
        public static string liSerialNo {
            get {
                return ResourceManager.GetString("liSerialNo", resourceCulture);
            }
        }
        
        public static string liServerAddress {
            get {
                return ResourceManager.GetString("liServerAddress", resourceCulture);
            }
        }
        
        public static string liServerAddressHint {
            get {
                return ResourceManager.GetString("liServerAddressHint", resourceCulture);
            }
        }
        
        public static string liServerPort {
            get {
                return ResourceManager.GetString("liServerPort", resourceCulture);
            }
        }
        
        public static string liServerPortHint {
            get {
                return ResourceManager.GetString("liServerPortHint", resourceCulture);
            }
        }
        
        public static string liSetting {
            get {
                return ResourceManager.GetString("liSetting", resourceCulture);
            }
        }
        
        public static string liTitle {
            get {
                return ResourceManager.GetString("liTitle", resourceCulture);
            }
        }
        
        public static string liTitle2 {
            get {
                return ResourceManager.GetString("liTitle2", resourceCulture);
            }
        }
        
        public static string liTitleError {
            get {
                return ResourceManager.GetString("liTitleError", resourceCulture);
            }
        }
        
        public static string liUser {
            get {
                return ResourceManager.GetString("liUser", resourceCulture);
            }
        }
        
        public static string liUserAcountTitle {
            get {
                return ResourceManager.GetString("liUserAcountTitle", resourceCulture);
            }
        }
        
        public static string loMess {
            get {
                return ResourceManager.GetString("loMess", resourceCulture);
            }
        }
        
        public static string loTitle {
            get {
                return ResourceManager.GetString("loTitle", resourceCulture);
            }
        }
        
        public static string miAccessPointInfo {
            get {
                return ResourceManager.GetString("miAccessPointInfo", resourceCulture);
            }
        }
        
        public static string miAddBookmark {
            get {
                return ResourceManager.GetString("miAddBookmark", resourceCulture);
            }
        }
        
        public static string miAddBookmarkShort {
            get {
                return ResourceManager.GetString("miAddBookmarkShort", resourceCulture);
            }
        }
        
        public static string miApp {
            get {
                return ResourceManager.GetString("miApp", resourceCulture);
            }
        }
        
        public static string miAuthFailed {
            get {
                return ResourceManager.GetString("miAuthFailed", resourceCulture);
            }
        }
        
        public static string miBack {
            get {
                return ResourceManager.GetString("miBack", resourceCulture);
            }
        }
        
        public static string miBookmark {
            get {
                return ResourceManager.GetString("miBookmark", resourceCulture);
            }
        }
        
        public static string miBookmarkBar {
            get {
                return ResourceManager.GetString("miBookmarkBar", resourceCulture);
            }
        }
        
        public static string miBookmarkMgr {
            get {
                return ResourceManager.GetString("miBookmarkMgr", resourceCulture);
            }
        }
        
        public static string miBrowserAuth {
            get {
                return ResourceManager.GetString("miBrowserAuth", resourceCulture);
            }
        }
        
        public static string miCommonBkRefresh {
            get {
                return ResourceManager.GetString("miCommonBkRefresh", resourceCulture);
            }
        }
        
        public static string miDelHist {
            get {
                return ResourceManager.GetString("miDelHist", resourceCulture);
            }
        }
        
        public static string miDownload {
            get {
                return ResourceManager.GetString("miDownload", resourceCulture);
            }
        }
        
        public static string miEmpty {
            get {
                return ResourceManager.GetString("miEmpty", resourceCulture);
            }
        }
        
        public static string miExit {
            get {
                return ResourceManager.GetString("miExit", resourceCulture);
            }
        }
        
        public static string miExportBookmark {
            get {
                return ResourceManager.GetString("miExportBookmark", resourceCulture);
            }
        }
        
        public static string miFilezenS {
            get {
                return ResourceManager.GetString("miFilezenS", resourceCulture);
            }
        }
        
        public static string miFind {
            get {
                return ResourceManager.GetString("miFind", resourceCulture);
            }
        }
        
        public static string miForward {
            get {
                return ResourceManager.GetString("miForward", resourceCulture);
            }
        }
        
        public static string miHistory {
            get {
                return ResourceManager.GetString("miHistory", resourceCulture);
            }
        }
        
        public static string miHome {
            get {
                return ResourceManager.GetString("miHome", resourceCulture);
            }
        }
        
        public static string miImportBookmark {
            get {
                return ResourceManager.GetString("miImportBookmark", resourceCulture);
            }
        }
        
        public static string miLaunchExcel {
            get {
                return ResourceManager.GetString("miLaunchExcel", resourceCulture);
            }
        }
        
        public static string miLaunchPowerPoint {
            get {
                return ResourceManager.GetString("miLaunchPowerPoint", resourceCulture);
            }
        }
        
        public static string miLaunchSSBP {
            get {
                return ResourceManager.GetString("miLaunchSSBP", resourceCulture);
            }
        }
        
        public static string miLaunchWord {
            get {
                return ResourceManager.GetString("miLaunchWord", resourceCulture);
            }
        }
        
        public static string miLibrary {
            get {
                return ResourceManager.GetString("miLibrary", resourceCulture);
            }
        }
        
        public static string miLogin {
            get {
                return ResourceManager.GetString("miLogin", resourceCulture);
            }
        }
        
        public static string miLogout {
            get {
                return ResourceManager.GetString("miLogout", resourceCulture);
            }
        }
        
        public static string miMakeInfo {
            get {
                return ResourceManager.GetString("miMakeInfo", resourceCulture);
            }
        }
        
        public static string miMenu {
            get {
                return ResourceManager.GetString("miMenu", resourceCulture);
            }
        }
        
        public static string miNewTab {
            get {
                return ResourceManager.GetString("miNewTab", resourceCulture);
            }
        }
        
        public static string miPrint {
            get {
                return ResourceManager.GetString("miPrint", resourceCulture);
            }
        }
        
        public static string miReload {
            get {
                return ResourceManager.GetString("miReload", resourceCulture);
            }
        }
        
        public static string miSetEnv {
            get {
                return ResourceManager.GetString("miSetEnv", resourceCulture);
            }
        }
        
        public static string miSideMenu {
            get {
                return ResourceManager.GetString("miSideMenu", resourceCulture);
            }
        }
        
        public static string miSmartOn {
            get {
                return ResourceManager.GetString("miSmartOn", resourceCulture);
            }
        }
        
        public static string miSsd {
            get {
                return ResourceManager.GetString("miSsd", resourceCulture);
            }
        }
        
        public static string miSsf {
            get {
                return ResourceManager.GetString("miSsf", resourceCulture);
            }
        }
        
        public static string miSsm {
            get {
                return ResourceManager.GetString("miSsm", resourceCulture);
            }
        }
        
        public static string miSsoEdit {
            get {
                return ResourceManager.GetString("miSsoEdit", resourceCulture);
            }
        }
        
        public static string miSsoEditTip {
            get {
                return ResourceManager.GetString("miSsoEditTip", resourceCulture);
            }
        }
        
        public static string miStatusBar {
            get {
                return ResourceManager.GetString("miStatusBar", resourceCulture);
            }
        }
        
        public static string miStop {
            get {
                return ResourceManager.GetString("miStop", resourceCulture);
            }
        }
        
        public static string miSubCode {
            get {
                return ResourceManager.GetString("miSubCode", resourceCulture);
            }
        }
        
        public static string miSupport {
            get {
                return ResourceManager.GetString("miSupport", resourceCulture);
            }
        }
        
        public static string miSyncUserData {
            get {
                return ResourceManager.GetString("miSyncUserData", resourceCulture);
            }
        }
        
        public static string miTool {
            get {
                return ResourceManager.GetString("miTool", resourceCulture);
            }
        }
        
        public static string miVersion {
            get {
                return ResourceManager.GetString("miVersion", resourceCulture);
            }
        }
        
        public static string miView {
            get {
                return ResourceManager.GetString("miView", resourceCulture);
            }
        }
        
        public static string miZoom {
            get {
                return ResourceManager.GetString("miZoom", resourceCulture);
            }
        }
        
        public static string msgAlreadyUploading {
            get {
                return ResourceManager.GetString("msgAlreadyUploading", resourceCulture);
            }
        }
        
        public static string msgAvailableTime {
            get {
                return ResourceManager.GetString("msgAvailableTime", resourceCulture);
            }
        }
        
        public static string msgBrowserProcessFailed {
            get {
                return ResourceManager.GetString("msgBrowserProcessFailed", resourceCulture);
            }
        }
        
        public static string msgCountDown {
            get {
                return ResourceManager.GetString("msgCountDown", resourceCulture);
            }
        }
        
        public static string msgCountDownUnit {
            get {
                return ResourceManager.GetString("msgCountDownUnit", resourceCulture);
            }
        }
        
        public static string msgDlCancel {
            get {
                return ResourceManager.GetString("msgDlCancel", resourceCulture);
            }
        }
        
        public static string msgDlEnd {
            get {
                return ResourceManager.GetString("msgDlEnd", resourceCulture);
            }
        }
        
        public static string msgDlFailed {
            get {
                return ResourceManager.GetString("msgDlFailed", resourceCulture);
            }
        }
        
        public static string msgDlLimit {
            get {
                return ResourceManager.GetString("msgDlLimit", resourceCulture);
            }
        }
        
        public static string msgDlStart {
            get {
                return ResourceManager.GetString("msgDlStart", resourceCulture);
            }
        }
        
        public static string msgDocuworksError {
            get {
                return ResourceManager.GetString("msgDocuworksError", resourceCulture);
            }
        }
        
        public static string msgDownloadFileOpne {
            get {
                return ResourceManager.GetString("msgDownloadFileOpne", resourceCulture);
            }
        }
        
        public static string msgDriverError {
            get {
                return ResourceManager.GetString("msgDriverError", resourceCulture);
            }
        }
        
        public static string msgErrorMasterPass {
            get {
                return ResourceManager.GetString("msgErrorMasterPass", resourceCulture);
            }
        }
        
        public static string msgExportPrivateBookmarkFailed {
            get {
                return ResourceManager.GetString("msgExportPrivateBookmarkFailed", resourceCulture);
            }
        }
        
        public static string msgExportPrivateBookmarkSuccess {
            get {
                return ResourceManager.GetString("msgExportPrivateBookmarkSuccess", resourceCulture);
            }
        }
        
        public static string msgImportPrivateBookmarkFailed {
            get {
                return ResourceManager.GetString("msgImportPrivateBookmarkFailed", resourceCulture);
            }
        }
        
        public static string msgImportPrivateBookmarkSuccess {
            get {
                return ResourceManager.GetString("msgImportPrivateBookmarkSuccess", resourceCulture);
            }
        }
        
        public static string msgLogout {
            get {
                return ResourceManager.GetString("msgLogout", resourceCulture);
            }
        }
        
        public static string msgLogout2 {
            get {
                return ResourceManager.GetString("msgLogout2", resourceCulture);
            }
        }
        
        public static string msgLogout3 {
            get {
                return ResourceManager.GetString("msgLogout3", resourceCulture);
            }
        }
        
        public static string msgLogout4 {
            get {
                return ResourceManager.GetString("msgLogout4", resourceCulture);
            }
        }
        
        public static string msgLogout5 {
            get {
                return ResourceManager.GetString("msgLogout5", resourceCulture);
            }
        }
        
        public static string msgNonUcrtModule {
            get {
                return ResourceManager.GetString("msgNonUcrtModule", resourceCulture);
            }
        }
        
        public static string msgNotDownload {
            get {
                return ResourceManager.GetString("msgNotDownload", resourceCulture);
            }
        }
        
        public static string msgNotOpen {
            get {
                return ResourceManager.GetString("msgNotOpen", resourceCulture);
            }
        }
        
        public static string msgParentProcError {
            get {
                return ResourceManager.GetString("msgParentProcError", resourceCulture);
            }
        }
        
        public static string msgPrint2File {
            get {
                return ResourceManager.GetString("msgPrint2File", resourceCulture);
            }
        }
        
        public static string msgRefreshError {
            get {
                return ResourceManager.GetString("msgRefreshError", resourceCulture);
            }
        }
        
        public static string msgRuntimeNotFound {
            get {
                return ResourceManager.GetString("msgRuntimeNotFound", resourceCulture);
            }
        }
        
        public static string msgViewerAborted {
            get {
                return ResourceManager.GetString("msgViewerAborted", resourceCulture);
            }
        }
        
        public static string msgViewerEmptyDocument {
            get {
                return ResourceManager.GetString("msgViewerEmptyDocument", resourceCulture);
            }
        }
        
        public static string msgViewerNoError {
            get {
                return ResourceManager.GetString("msgViewerNoError", resourceCulture);
            }
        }
        
        public static string msgViewerOutOfMemory {
            get {
                return ResourceManager.GetString("msgViewerOutOfMemory", resourceCulture);
            }
        }
        
        public static string msgViewerUnableToLoadDocument {
            get {
                return ResourceManager.GetString("msgViewerUnableToLoadDocument", resourceCulture);
            }
        }
        
        public static string msgViewerUnknown {
            get {
                return ResourceManager.GetString("msgViewerUnknown", resourceCulture);
            }
        }
        
        public static string msgViewerUnsupportedDocumentType {
            get {
                return ResourceManager.GetString("msgViewerUnsupportedDocumentType", resourceCulture);
            }
        }
        
        public static string msgViewerUnsupportedEncryption {
            get {
                return ResourceManager.GetString("msgViewerUnsupportedEncryption", resourceCulture);
            }
        }
        
        public static string popReload {
            get {
                return ResourceManager.GetString("popReload", resourceCulture);
            }
        }
        
        public static string popShowCertDialog {
            get {
                return ResourceManager.GetString("popShowCertDialog", resourceCulture);
            }
        }
        
        public static string popTrustMessage {
            get {
                return ResourceManager.GetString("popTrustMessage", resourceCulture);
            }
        }
        
        public static string popUnknownMessage {
            get {
                return ResourceManager.GetString("popUnknownMessage", resourceCulture);
            }
        }
        
        public static string popUnTrustMessage {
            get {
                return ResourceManager.GetString("popUnTrustMessage", resourceCulture);
            }
        }
        
        public static System.Drawing.Bitmap qa_custom_256px {
            get {
                object obj = ResourceManager.GetObject("qa_custom_256px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap qa_default_bm_256px {
            get {
                object obj = ResourceManager.GetObject("qa_default_bm_256px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap qa_dl_256px {
            get {
                object obj = ResourceManager.GetObject("qa_dl_256px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap qa_folder_256px {
            get {
                object obj = ResourceManager.GetObject("qa_folder_256px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap qa_home_256px {
            get {
                object obj = ResourceManager.GetObject("qa_home_256px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap qa_my_folder_256px {
            get {
                object obj = ResourceManager.GetObject("qa_my_folder_256px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap qa_smarton_256px {
            get {
                object obj = ResourceManager.GetObject("qa_smarton_256px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap qa_smarton_code_256px {
            get {
                object obj = ResourceManager.GetObject("qa_smarton_code_256px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap qa_ssd_256px {
            get {
                object obj = ResourceManager.GetObject("qa_ssd_256px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap qa_ssf_256px {
            get {
                object obj = ResourceManager.GetObject("qa_ssf_256px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static System.Drawing.Bitmap qa_ssm_256px {
            get {
                object obj = ResourceManager.GetObject("qa_ssm_256px", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        public static string sideBookmark {
            get {
                return ResourceManager.GetString("sideBookmark", resourceCulture);
            }
        }
        
        public static string sideCommonBookmark {
            get {
                return ResourceManager.GetString("sideCommonBookmark", resourceCulture);
            }
        }
        
        public static string sideHistory {
            get {
                return ResourceManager.GetString("sideHistory", resourceCulture);
            }
        }
        
        public static string tabDefault {
            get {
                return ResourceManager.GetString("tabDefault", resourceCulture);
            }
        }
        
        public static string tile {
            get {
                return ResourceManager.GetString("tile", resourceCulture);
            }
        }
        
        public static string tipAddress {
            get {
                return ResourceManager.GetString("tipAddress", resourceCulture);
            }
        }
        
        public static string tipTitle {
            get {
                return ResourceManager.GetString("tipTitle", resourceCulture);
            }
        }
        
        public static string titleAddBookmark {
            get {
                return ResourceManager.GetString("titleAddBookmark", resourceCulture);
            }
        }
        
        public static string titleLaunchUrl {
            get {
                return ResourceManager.GetString("titleLaunchUrl", resourceCulture);
            }
        }
        
        public static string verTitle {
            get {
                return ResourceManager.GetString("verTitle", resourceCulture);
            }
        }
    }
}
