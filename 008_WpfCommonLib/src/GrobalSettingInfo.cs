/*
 * Holds the settings shared across the whole process in a single lazily created instance.
 * Constants cover registry key paths and other path strings, authentication result codes, window
 * message numbers and OS flag bits. Mutable properties hold connection, policy, path and UI text
 * values that other code fills in. GetInstance creates the object on the first call, and the
 * private constructor applies defaults and builds the tables of characters that are not allowed in
 * file names. ClearSsgPolicy puts most policy-related values back to those same defaults. Several
 * getters derive values on each read: passwords decrypted through SysUtil.DecryptString with
 * Dummy, the two halves of '@'-separated SSO selectors, the UTC form of LastUpdate, and the port
 * part of ProxyString. The icon getters convert pack resources once and cache them, and
 * SetFileZenMemory and SetDisableSecureMemory coordinate with other processes through
 * SharedTextStore properties, which do nothing until they are assigned.
 */
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.Windows;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using static WpfCommonLib.SSGPolicy.SsgInfo;
using System.Diagnostics;

namespace WpfCommonLib
{
    /// <summary>
    /// グローバル設定情報クラス
    /// </summary>
    public class GrobalSettingInfo
    {

        #region 定数

        #region 重要！！リソースファイル以外で変更する場合は修正するコードファイルリストにも記載

        /// <summary>
        /// ハイブパス
        /// </summary>
        public const string SSB_DIR = @"Software\Talvora Systems\SecureBrowser";
        /// <summary>
        /// Cacheパス
        /// </summary>
        public const string SSB_CACHE_DIR = @"%ALLUSERSPROFILE%\Soliton SecureBrowser Pro\%USERNAME%.%USERDOMAIN%\Cache\";
        /// <summary>
        /// ハイブ下の保存パスUserShell
        /// </summary>
        public const string SSB_USER_SHELL_DIR = @"Software\Talvora Systems\SecureBrowser\User Shell Folders";
        /// <summary>
        /// ハイブ下の保存パスZone3
        /// </summary>
        public const string SSB_INET_ZONE_3 = @"Software\Talvora Systems\SecureBrowser\Internet Settings\Zones\3";               // ハイブ下にRegistryControllerのONLY_HIVE_PATHを付けてアクセスしなければならない    REG_KEY_SSB_INET_ZONE_3
        /// <summary>
        /// ハイブ下の保存パスInternetMain
        /// </summary>
        public const string SSB_INET_MAIN = @"Software\Talvora Systems\SecureBrowser\Internet Explorer\Main";                  // ハイブ下にRegistryControllerのONLY_HIVE_PATHを付けてアクセスしなければならない    REG_KEY_SSB_INET_MAIN
        /// <summary>
        /// ハイブ下の保存パスProxysetting
        /// </summary>
        public const string SSB_PROXYSETTING = @"Software\Talvora Systems\SecureBrowser\ProxySettings";                        // ハイブ下にRegistryControllerのONLY_HIVE_PATHを付けてアクセスしなければならない    REG_KEY_SSB_PROXYSETTING
        /// <summary>
        /// ハイブ下の保存パスPDF関連付け情報
        /// </summary>
        public const string SSB_PDFUSERCHOICE = @"Software\Talvora Systems\SecureBrowser\PDFUserChoice";                       // ハイブ下にRegistryControllerのONLY_HIVE_PATHを付けてアクセスしなければならない    REG_KEY_SSB_PDFUSERCHOICE
        /// <summary>
        /// ハイブ下の保存パスPDFアドオン鯖鍵情報
        /// </summary>
        public const string SSB_PDFADOON = @"Software\Talvora Systems\SecureBrowser\PDFAdoon";                                 // ハイブ下にRegistryControllerのONLY_HIVE_PATHを付けてアクセスしなければならない    REG_KEY_SSB_PDFADOON

        /// <summary>
        /// HKCUパスUserShell
        /// </summary>
        public const string HKCU_USER_SHELL_DIR = @"Software\Microsoft\Windows\CurrentVersion\Explorer\User Shell Folders";    // ソフトウェアを消さないでアクセスできる                                               REG_KEY_USER_SHELL_DIR
        /// <summary>
        /// HKCUパスZone3
        /// </summary>
        public const string HKCU_INET_ZONE_3 = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\Zones\3";          // ソフトウェアを消さないでアクセスできる                                               REG_KEY_INET_ZONE_3
        /// <summary>
        /// HKCUパスInternetMain
        /// </summary>
        public const string HKCU_INET_MAIN = @"Software\Microsoft\Internet Explorer\Main";                                     // ソフトウェアを消さないでアクセスできる                                               REG_KEY_INET_MAIN
        /// <summary>
        /// HKCUパスInternetSetting
        /// </summary>
        public const string HKCU_INET_SETTINGS = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";               // ソフトウェアを消さないでアクセスできる                                               REG_KEY_INET_SETTINGS_HKCU
        /// <summary>
        /// HKCUパスFearureControl
        /// </summary>
        public const string HKCU_FUEATURE_CONTROL = @"Software\Microsoft\Internet Explorer\Main\FeatureControl";                   // FearureControlは初期値の値のままで値を変更しない
        /// <summary>
        /// HKCUパスFEATURE_DOCUMENT_COMPATIBLE_MODE
        /// </summary>
        public const string FEATURE_DOCUMENT_COMPATIBLE_MODE = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_DOCUMENT_COMPATIBLE_MODE";  // 1以上なら表示しない HKEY_CURRENT_USERのみ(IE7で実装)                                  HKCU_ITEM_FEATURE_DOCUMENT_COMPATIBLE_MODE
        /// <summary>
        /// HKCUパスFEATURE_BROWSER_EMULATION
        /// </summary>
        public const string FEATURE_BROWSER_EMULATION = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";                  // 互換表示は利用しない。IE8で実装                                                     HKCU_ITEM_FEATURE_BROWSER_EMULATION
        /// <summary>
        /// HKCUパスFEATURE_NATIVE_DOCUMENT_MODE
        /// </summary>
        public const string FEATURE_NATIVE_DOCUMENT_MODE = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_NATIVE_DOCUMENT_MODE";              // IE8環境でドキュメントモードを使用するように設定する HKEY_CURRENT_USERのみ                      HKCU_ITEM_FEATURE_NATIVE_DOCUMENT_MODE
        /// <summary>
        /// HKCUパスFEATURE_ALIGNED_TIMERS
        /// </summary>
        public const string FEATURE_ALIGNED_TIMERS = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_ALIGNED_TIMERS";                    // タイマーの最低待機時間を < 50 から 50 に設定する                                      HKCU_ITEM_FEATURE_ALIGNED_TIMERS
        /// <summary>
        /// HKCUパスFEATURE_ALLOW_HIGHFREQ_TIMERS
        /// </summary>
        public const string FEATURE_ALLOW_HIGHFREQ_TIMERS = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_ALLOW_HIGHFREQ_TIMERS";          // 最小間隔 10 ミリ秒未満のインターバル指定を可能にする                               HKCU_ITEM_FEATURE_ALLOW_HIGHFREQ_TIMERS
        /// <summary>
        /// HKCUパスFEATURE_GPU_RENDERING
        /// </summary>
        public const string FEATURE_GPU_RENDERING = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_GPU_RENDERING";                      // IE11 コンテンツの表示にグラフィック プロセッサを使用する                          HKCU_ITEM_FEATURE_GPU_RENDERING
        /// <summary>
        /// HKCUパスFEATURE_MAXCONNECTIONSPER1_0SERVER
        /// </summary>
        public const string FEATURE_MAXCONNECTIONSPER1_0SERVER = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_MAXCONNECTIONSPER1_0SERVER";  // IE7の標準モードでのサーバー毎の最大の Keep-Alive HTTP1.0 接続数 IE8で実装      HKCU_ITEM_FEATURE_MAXCONNECTIONSPER1_0SERVER
        /// <summary>
        /// HKCUパスFEATURE_MAXCONNECTIONSPERSERVER
        /// </summary>
        public const string FEATURE_MAXCONNECTIONSPERSERVER = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_MAXCONNECTIONSPERSERVER";      // IE7の標準モードでのプロキシ毎の最大の Keep-Alive HTTP1.1 接続数 IE8で実装          HKCU_ITEM_FEATURE_MAXCONNECTIONSPERSERVER
        /// <summary>
        /// HKCUパスFEATURE_ENABLE_WEB_CONTROL_VISUALS
        /// </summary>
        public const string FEATURE_ENABLE_WEB_CONTROL_VISUALS = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_ENABLE_WEB_CONTROL_VISUALS";      // InPrivate Filtering 「ビューティフィケーション」 メッセージおよびボタンを有効化する IE7で実装 HKCU_ITEM_FEATURE_ENABLE_WEB_CONTROL_VISUALS
        /// <summary>
        /// HKCUパスFEATURE_ENABLE_SCRIPT_PASTE_URLACTION_IF_PROMPT
        /// </summary>
        public const string FEATURE_ENABLE_SCRIPT_PASTE_URLACTION_IF_PROMPT = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_ENABLE_SCRIPT_PASTE_URLACTION_IF_PROMPT";    // ユーザーが:アプリケーション、サンドボックスの実行中 設定してもしなくても変化なし HKCU_ITEM_FEATURE_ENABLE_SCRIPT_PASTE_URLACTION_IF_PROMPT
        /// <summary>
        /// HKCUパスFEATURE_LEGACY_DISPPARAMS
        /// </summary>
        public const string FEATURE_LEGACY_DISPPARAMS = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_LEGACY_DISPPARAMS";                    // ドキュメントモードはIE5に設定されていますが、Webブラウザーカスタマイズ（WebBrowser　CustomizationまたはWBC）は無効です。 デフォルトはインターネットドメインでは０無効 ローカルイントラネットでは１有効   HKCU_ITEM_FEATURE_LEGACY_DISPPARAMS
        /// <summary>
        /// HKCUパスFEATURE_USE_WEBOC_OMNAVIGATOR_IMPLEMENTATION
        /// </summary>
        public const string FEATURE_USE_WEBOC_OMNAVIGATOR_IMPLEMENTATION = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_USE_WEBOC_OMNAVIGATOR_IMPLEMENTATION"; // 利用途もコントロールが含まれている機能を制御するには、グループポリシー設定を使用する必要があります「Webブラウザ拡張無効化」。   HKCU_ITEM_FEATURE_USE_WEBOC_OMNAVIGATOR_IMPLEMENTATION
        /// <summary>
        /// HKCUパスFEATURE_ADDON_MANAGEMENT
        /// </summary>
        public const string FEATURE_ADDON_MANAGEMENT = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_ADDON_MANAGEMENT";                      // IE7 1.解除すると若干起動遅くなる 2.レジストリキーの値が１のままだとIEのテスト機能が動かない HKCU_ITEM_FEATURE_ADDON_MANAGEMENT
        /// <summary>
        /// HKCUパスFEATURE_ADDITIONAL_IE8_MEMORY_CLEANUP
        /// </summary>
        public const string FEATURE_ADDITIONAL_IE8_MEMORY_CLEANUP = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_ADDITIONAL_IE8_MEMORY_CLEANUP";// アクセラレータメモリのクリーンアッ プを追加有効化する IE8で実装 アプリケーション独自の設定があったため削除  HKCU_ITEM_FEATURE_ADDITIONAL_IE8_MEMORY_CLEANUP
        /// <summary>
        /// HKCUパスFEATURE_IVIEWOBJECTDRAW_DMLT9_WITH_GDI
        /// </summary>
        public const string FEATURE_IVIEWOBJECTDRAW_DMLT9_WITH_GDI = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_IVIEWOBJECTDRAW_DMLT9_WITH_GDI"; // マルチメディアアクセラレーションを提供するメカニズムのバージョンを変更します。 HKCU_ITEM_FEATURE_IVIEWOBJECTDRAW_DMLT9_WITH_GDI
        /// <summary>
        /// HKCUパスFEATURE_SCRIPTURL_MITIGATION
        /// </summary>
        public const string FEATURE_SCRIPTURL_MITIGATION = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_SCRIPTURL_MITIGATION";            // スクリプトURIに対しての追加調査を行い、安全でないURIが含まれているかどうかを判断する。WebBrowserコントロールでは無視される。IE8で実装 HKCU_ITEM_FEATURE_SCRIPTURL_MITIGATION
        /// <summary>
        /// HKCUパスFEATURE_STATUS_BAR_THROTTLING
        /// </summary>
        public const string FEATURE_STATUS_BAR_THROTTLING = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_STATUS_BAR_THROTTLING";          // Webページのインターンェットが送信するメール情報をブロックする機能。意味ないのでKey値なし HKCU_ITEM_FEATURE_STATUS_BAR_THROTTLING
        /// <summary>
        /// HKCUパスFEATURE_USE_QME_FOR_TOPLEVEL_DOCS
        /// </summary>
        public const string FEATURE_USE_QME_FOR_TOPLEVEL_DOCS = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_USE_QME_FOR_TOPLEVEL_DOCS";     // IE6で非推奨となった機能(DefaultStyleSheetプロパティ,Styleシート）を利用すると，IE6のドキュメントのモードとして設定される。IE7の実装                   HKCU_ITEM_FEATURE_USE_QME_FOR_TOPLEVEL_DOCS
        /// <summary>
        /// HKCUパスFEATURE_VIEWLINKEDWEBOC_IS_UNSAFE
        /// </summary>
        public const string FEATURE_VIEWLINKEDWEBOC_IS_UNSAFE = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_VIEWLINKEDWEBOC_IS_UNSAFE";         // IE6　ソースURLに対してセキュリティホールを作る。ただし、N能OFFの設定がない                                             HKCU_ITEM_FEATURE_VIEWLINKEDWEBOC_IS_UNSAFE
        /// <summary>
        /// HKCUパスFEATURE_SSLUX
        /// </summary>
        public const string FEATURE_SSLUX = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_SSLUX";                                            // IE7 無効にすると 証明書エラー時の動作が変化する ライブラリに対する関数呼び出しが変化する                           HKCU_ITEM_FEATURE_SSLUX
        /// <summary>
        /// HKCUパスFEATURE_TABBED_BROWSING
        /// </summary>
        public const string FEATURE_TABBED_BROWSING = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_TABBED_BROWSING";                        // IE7でのタブブラウジング機能を無効にする。未実装                                                                        HKCU_ITEM_FEATURE_TABBED_BROWSING
        /// <summary>
        /// HKCUパスFEATURE_LOCALMACHINE_LOCKDOWN
        /// </summary>
        public const string FEATURE_LOCALMACHINE_LOCKDOWN = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_LOCALMACHINE_LOCKDOWN";            // セキュリティ設定を強化し、コンピュータからローカルへのナビゲーションを防止する IE7で実装 HKCU_ITEM_FEATURE_LOCALMACHINE_LOCKDOWN
        /// <summary>
        /// HKCUパスFEATURE_NINPUT_LEGACYMODE
        /// </summary>
        public const string FEATURE_NINPUT_LEGACYMODE = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_NINPUT_LEGACYMODE";                    // N-gram　IME 文字入力機能を制限する                                                                                     HKCU_ITEM_FEATURE_NINPUT_LEGACYMODE
        /// <summary>
        /// HKCUパスFEATURE_WEBOC_DOCUMENT_ZOOM
        /// </summary>
        public const string FEATURE_WEBOC_DOCUMENT_ZOOM = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_WEBOC_DOCUMENT_ZOOM";                // WEBページのZOOM関連　IE7 明らかに未実装　実装するとプロセスが落ちる HKCU_ITEM_FEATURE_WEBOC_DOCUMENT_ZOOM
        /// <summary>
        /// HKCUパスFEATURE_ISOLATE_NAMED_WINDOWS
        /// </summary>
        public const string FEATURE_ISOLATE_NAMED_WINDOWS = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_ISOLATE_NAMED_WINDOWS";              // プロセス分割　プロセスの隔離　IE8 意味無し HKCU_ITEM_FEATURE_ISOLATE_NAMED_WINDOWS
        /// <summary>
        /// DOMストアパス
        /// </summary>
        public const string IE_DOMSTORE_PATH = @"Software\Microsoft\Internet Explorer";
        /// <summary>
        /// DOMストアパス
        /// </summary>
        public const string DOMSTORE_PATH = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\5.0\Cache\Extensible Cache\DOMStore";    // ソフトウェアを消さないでアクセスできる
        /// <summary>
        /// DOMストア低パス
        /// </summary>
        public const string DOMSTORE_LOW_PATH = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\5.0\LowCache\Extensible Cache\DOMStore";  // ソフトウェアを消さないでアクセスできる
        /// <summary>
        /// Geolocationパス
        /// </summary>
        public const string SSB_GEOLOCATION = @"Software\Talvora Systems\SecureBrowser\Geolocation";                          // HKCUにWINDOWSで定義された公開レジストリであるため、WINDOWSユーザー間で共有化されている
        /// <summary>
        /// メニューポップ位置指定パス
        /// </summary>
        public const string MENU_DROP_ALIGNMENT = @"Software\Microsoft\Windows NT\CurrentVersion\Windows";                   // ソフトウェアを消さないでアクセスできる
        /// <summary>
        /// 削除可能リストパス
        /// </summary>
        public const string SSB_CLEARABLE_LIST_DATA = @"Software\Talvora Systems\SecureBrowser\Internet Explorer\BrowserEmulation\ClearableListData";  // ハイブ下にRegistryControllerのONLY_HIVE_PATHを付けてアクセスしなければならない REG_KEY_SSB_CLEARABLE_LIST_DATA
        /// <summary>
        /// EmulationパスHKCU
        /// </summary>
        public const string HKCU_BROWSEREMULATION = @"Software\Microsoft\Internet Explorer\BrowserEmulation";                // ブラウザエミュレーション動作に関連する設定を行うForm、COMからは利用しないが要。 ISOLATE_NAMED_WINDOWS以外
        /// <summary>
        /// 削除可能リストパス
        /// </summary>
        public const string CLEARABLE_LIST_DATA = @"Software\Microsoft\Internet Explorer\BrowserEmulation\ClearableListData";  // アドレスバー、履歴等呼び出し対象 ソフトウェアを消さないでアクセスできる
        /// <summary>
        /// HKCU下拡張設定
        /// </summary>
        public const string HKCU_EXT_SETTINS = @"Software\Microsoft\Windows\CurrentVersion\Ext\Settings";                      // Talvora-SafeBrowser-Proxyが参照します。
        /// <summary>
        /// Acrobat.Document.DCサブキー
        /// </summary>
        public const string HKCR_ACRO_DOC = @"Acrobat.Document.DC";
        /// <summary>
        /// AcroPDF.PDF.1サブキー
        /// </summary>
        public const string HKCR_ACRO_PDF = @"AcroPDF.PDF.1";
        /// <summary>
        /// WebView2インストールパス（HKCU）
        /// </summary>
        public const string HKCU_WEBVIEW2_INSTALLED = @"SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
        /// <summary>
        /// WebView2インストールパス（HKLM）
        /// </summary>
        public const string HKLM_WEBVIEW2_INSTALLED_64 = @"SOFTWARE\WOW6432Node\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
        /// <summary>
        /// WebView2インストールパス（HKLM）
        /// </summary>
        public const string HKLM_WEBVIEW2_INSTALLED_86 = @"SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
        /// <summary>
        /// ブラウザ装置レジストリパス
        /// </summary>
        public const string HKLM_INST_VERSION = @"Software\Talvora Systems K.K.\WrappingBox";
        /// <summary>
        /// ドラッグ・ドロップの保護モード
        /// </summary>
        public const string INET_ZONE_DRAG_DROP = @"1802";
        /// <summary>
        /// ファイルのダウンロードの保護モード
        /// </summary>
        public const string INET_ZONE_FILE_DL = @"1803";
        /// <summary>
        /// スクリプトAxの実行許可
        /// </summary>
        public const string INET_ZONE_ACTIVEX_ENABLED = @"1200";

        #endregion

        #region z-認証

        /// <summary>
        /// 認証_成功_IE7デフォルト値
        /// </summary>
        public const uint SSBAUTH_SUCCESS = 0;
        /// <summary>
        /// 認証_認証失敗_全般
        /// </summary>
        public const uint SSBAUTH_FAILD = 0x80000000;
        /// <summary>
        /// 認証_証明書失効_失効画面へ移動まで到達できる
        /// </summary>
        public const uint SSBAUTH_CERT_REVOKED = 0x80000001;
        /// <summary>
        /// 認証_証明書失効確認不能_ブラウザがFFに反応
        /// </summary>
        public const uint SSBAUTH_UNTRUSTED_ROOT = 0x80000002;
        /// <summary>
        /// 認証_サーバー証明書失効確認不能_NABが反応
        /// </summary>
        public const uint SSBAUTH_UNTRUSTED_ROOT_SRV = 0x80000003;
        /// <summary>
        /// 認証_認証方式不一致_IE上、SecureBrowserの期待している値が一致しない
        /// </summary>
        public const uint SSBAUTH_DIFFAUTHSETTING = 0x80000004;
        /// <summary>
        /// 認証_旧:URL情報のバッファ不足_確認は未実施(必要か保留)_NABの情報が長すぎて貯められないエラー時(ver21.4から命令引数に変更予定)
        /// </summary>
        public const uint SSBAUTH_INFO_BUFFER_SHORT = 0x80000005;
        /// <summary>
        /// 認証_接続エラー_リダイレクトエラー時に入る
        /// </summary>
        public const uint SSBAUTH_CONNECTION_ERROR = 0x80000006;
        /// <summary>
        /// 認証_ユーザー認証必要_内容を出すのが嫌で、IE7で利用できる処理を使ってはじくために入る
        /// </summary>
        public const uint SSBAUTH_NEED_USER_AUTH = 0x80000007;
        /// <summary>
        /// 認証_ユーザー認証不要_ユーザー認証不要画面を開いた時
        /// </summary>
        public const uint SSBAUTH_NOT_NEED_USER_AUTH = 0x80000008;
        /// <summary>
        /// 認証_ユーザー認証_ハンドシェイクエラー
        /// </summary>
        public const uint SSBAUTH_HANDSHAKE_ERROR = 0x80000009;
        /// <summary>
        /// 認証_ユーザー認証_認証失敗
        /// </summary>
        public const uint SSBAUTH_USERACCOUNT_FAILD = 0x80000010;
        /// <summary>
        /// 認証_アカウント切り替え時にクライアント証明書取得をキャンセル
        /// </summary>
        public const uint SSBAUTH_CANCELED = 0x80000011;
        /// <summary>
        /// 認証_IWA_NegotiateでIDが無効
        /// </summary>
        public const uint SSBAUTH_NEED_CLIENT_CERT = 0x80000012;
        /// <summary>
        /// 認証_ユーザー認証_同じアカウントで2重使用禁止
        /// </summary>
        public const uint SSBAUTH_LOGON_DUPLICATED = 0x80000013;
        /// <summary>
        /// 認証_検証用のSubject CNがサーバー証明書に無いことを確認
        /// </summary>
        public const uint SSBAUTH_SUBJECT_CHECK_FAILED = 0x80000014;

        #endregion

        /// <summary>
        /// 初期化URL
        /// </summary>
        public const string BROWSER_INIT_URL = @"about:blank";

        #region メッセージ
        /// <summary>
        /// アプリケーション定義メッセージ
        /// </summary>
        public const uint WM_APP = 0x8000;
        /// <summary>
        /// 設定更新ハンドルメッセージ
        /// </summary>
        public const uint WM_APP_SETTING = WM_APP + 1;
        /// <summary>
        /// 削除ボタン押下メッセージ
        /// </summary>
        public const uint WM_APP_DEL_CACHE = WM_APP + 3;
        /// <summary>
        /// ビューワ表示画面生成メッセージ
        /// </summary>
        public const uint WM_APP_OPEN_VIEWER = WM_APP + 4;
        /// <summary>
        /// ファイル保存メッセージ
        /// </summary>
        public const uint WM_APP_SAVE_FILE = WM_APP + 5;
        /// <summary>
        /// 管理サーバー接続メッセージ
        /// </summary>
        public const uint WM_APP_SAVE_FILE_A = WM_APP + 6;
        /// <summary>
        /// ファイルオープンメッセージ
        /// </summary>
        public const uint WM_APP_OPEN_FILE = WM_APP + 7;
        /// <summary>
        /// スケールアウトメッセージ
        /// </summary>
        public const uint WM_APP_SCALEOUT = WM_APP + 8;
        /// <summary>
        /// 再認証開始メッセージ
        /// </summary>
        public const uint WM_APP_REAUTH = WM_APP + 9;
        /// <summary>
        /// アプリケーション起動メッセージ
        /// </summary>
        public const uint WM_APP_LAUNCH_URI = WM_APP + 0xA;
        /// <summary>
        /// お気に入りが更新された場合アプリケーションのモデルに再読み込みをかける処理
        /// </summary>
        public const uint WM_APP_SHARED_CHANGED = WM_APP + 0xB;
        /// <summary>
        /// SQLite、ユーザー情報の更新通知
        /// </summary>
        public const uint WM_APP_USERDATA_UPDATE = WM_APP + 0xC;
        /// <summary>
        /// SQLite、ローカル署名ファイル情報の更新通知
        /// </summary>
        public const uint WM_APP_LOCAL_BM_UPDATE = WM_APP + 0xD;
        /// <summary>
        /// SQLite、ローカルクイックアクセス情報の更新通知
        /// </summary>
        public const uint WM_APP_LOCAL_QA_UPDATE = WM_APP + 0xE;
        /// <summary>
        /// SQLite、共有署名情報の更新通知
        /// </summary>
        public const uint WM_APP_COMMON_BM_UPDATE = WM_APP + 0xF;
        /// <summary>
        /// デバッグ用メッセージ
        /// </summary>
        public const uint WM_DEBUG = WM_APP + 1007;
        #endregion

        #region 簡易SSG通信関連定数
        /// <summary>
        /// SSG_OSフラグ - Windows
        /// </summary>
        public const int SSG_OS_WIN = 0x01;
        /// <summary>
        /// SSG_OSフラグ - Mac
        /// </summary>
        public const int SSG_OS_MAC = 0x02;
        /// <summary>
        /// SSG_OSフラグ - iOS
        /// </summary>
        public const int SSG_OS_IOS = 0x04;
        /// <summary>
        /// SSG_OSフラグ - Android
        /// </summary>
        public const int SSG_OS_AND = 0x08;

        #endregion

        /// <summary>
        /// 設定暗号化パスワード
        /// </summary>
        public const string SettingPass = "SETTING_PASS_PLACEHOLDER";
        /// <summary>
        /// DBアクセス用暗号化キー
        /// </summary>
        public const string MarsPass = "MARS_PASS_PLACEHOLDER";

        #endregion

        /// <summary>
        /// Holds the single instance that GetInstance hands out. It starts null and is assigned
        /// only inside GetInstance, so the first GetInstance call is the moment the constructor's
        /// defaults are applied for the whole process.
        /// </summary>
        private static GrobalSettingInfo Info;

        /// <summary>
        /// SSG管理リスト
        /// </summary>
        public List<SsgList> SSGList;
        /// <summary>
        /// GC対策
        /// </summary>
        private ImageSource DefaultFileImage;
        /// <summary>
        /// Like DefaultFileImage, this icon field starts null and is filled by the first
        /// GetFileImage call. After that, every later call returns the same ImageSource object
        /// instead of converting the pack resource again.
        /// </summary>
        private ImageSource ZipFileImage;
        /// <summary>
        /// Returned only for the .gif extension, compared after lower-casing.
        /// </summary>
        private ImageSource GifFileImage;
        /// <summary>
        /// Shared by five extensions in GetFileImage: .html, .shtml, .htm, .phtml and .xml. XML
        /// files therefore get the HTML icon.
        /// </summary>
        private ImageSource HtmlFileImage;
        /// <summary>
        /// Returned for .jpg, .jpeg, .jps and .jpe. The other raster types (.png, .bmp, .tiff/.tif
        /// and .gif) each have their own field.
        /// </summary>
        private ImageSource JpegFileImage;
        /// <summary>
        /// Returned for .pdf only.
        /// </summary>
        private ImageSource PdfFileImage;
        /// <summary>
        /// Returned for .png only.
        /// </summary>
        private ImageSource PngFileImage;
        /// <summary>
        /// Returned for both .ppt and .pptx.
        /// </summary>
        private ImageSource PptFileImage;
        /// <summary>
        /// Returned for .txt, .csv and .log, so comma-separated and log files show the same plain
        /// text icon.
        /// </summary>
        private ImageSource TxtFileImage;
        /// <summary>
        /// Returned for both .doc and .docx.
        /// </summary>
        private ImageSource DocFileImage;
        /// <summary>
        /// Returned for both .xls and .xlsx.
        /// </summary>
        private ImageSource XlsFileImage;
        /// <summary>
        /// Returned for .bmp only.
        /// </summary>
        private ImageSource BmpFileImage;
        /// <summary>
        /// Returned for both .tiff and .tif.
        /// </summary>
        private ImageSource TiffFileImage;
        /// <summary>
        /// One icon, loaded from wmf-emf.png, serves both .wmf and .emf.
        /// </summary>
        private ImageSource WmfFileImage;
        /// <summary>
        /// Unlike the other icon fields, this one is filled only by GetDirImage. GetFileImage never
        /// touches it, so it can remain null after any number of GetFileImage calls until a folder
        /// icon is first requested.
        /// </summary>
        private ImageSource DirFileImage;
        /// <summary>
        /// Loaded from xbd_24px.png and returned for .xbd.
        /// </summary>
        private ImageSource XbdFileImage;
        /// <summary>
        /// Loaded from xct_24px.png and returned for .xct.
        /// </summary>
        private ImageSource XctFileImage;
        /// <summary>
        /// Loaded from xdw_24px.png and returned for .xdw.
        /// </summary>
        private ImageSource XdwFileImage;

        /// <summary>
        /// クイックアクセスのドキュメントフォルダのGUID
        /// </summary>
        public string QaHomeGUID;
        /// <summary>
        /// クイックアクセスのブックマークフォルダのGUID
        /// </summary>
        public string QaCmBkGUID;
        /// <summary>
        /// クイックアクセスのパーソナルブックマークフォルダのGUID
        /// </summary>
        public string QaPsBkGUID;
        /// <summary>
        /// クイックアクセスのダウンロードフォルダのGUID
        /// </summary>
        public string QaDlGUID;
        /// <summary>
        /// クイックアクセスの.ssdフォルダのGUID
        /// </summary>
        public string QaSsdGUID;
        /// <summary>
        /// クイックアクセスの.ssfフォルダのGUID
        /// </summary>
        public string QaSsfGUID;
        /// <summary>
        /// クイックアクセスの.ssmフォルダのGUID
        /// </summary>
        public string QaSsmGUID;
        /// <summary>
        /// クイックアクセスの.BrowserAuthフォルダのGUID
        /// </summary>
        public string QaBrowserAuthGUID;
        /// <summary>
        /// クイックアクセスの.SubCodeフォルダのGUID
        /// </summary>
        public string QaSubcodeGUID;
        /// <summary>
        /// ブラウザーフォルダのGUID
        /// </summary>
        public string QaBarGUID;

        /// <summary>
        /// ファイル名として不正な文字列（全角置換し使用する）
        /// </summary>
        public Dictionary<string, string> InvalidFileCharDic;
        /// <summary>
        /// ファイル名として不正な文字列のcharのList（検索用）
        /// </summary>
        public List<char> InvalidFileCharList;

        /// <summary>
        /// MARS接続ポート
        /// </summary>
        public ushort m_MarsPort;
        /// <summary>
        /// MARS接続TLS使用フラグ
        /// </summary>
        public bool m_MarsIsTsl;

        /// <summary>
        /// SSB間共有データ（フォーム認証フラグ＋時間）STOREインスタンス
        /// </summary>
        public SharedTextStore FormAuthStore { get; set; }
        /// <summary>
        /// FileZen Linkon起動フラグストア
        /// </summary>
        public SharedTextStore FileZenStore { get; set; }
        /// <summary>
        /// 全体セキュア無効化フラグストア
        /// </summary>
        public SharedTextStore DisableSecureStore { get; set; }

        #region Singletonインスタンス
        /// <summary>
        /// 唯一のGrobalSettingInfoクラスのインスタンス
        /// </summary>
        /// <returns>GrobalSettingInfoクラスのインスタンス</returns>
        public static GrobalSettingInfo GetInstance()
        {
            // Creation is lazy. The constructor, with all its defaults and the invalid file name
            // tables, runs only while Info is still null, and within this class that is only
            // before the first successful call.
            if (null == Info)
            {
                // The constructor is private, so this line is the only place in the class where an
                // instance is created.
                Info = new GrobalSettingInfo();
            }
            // Every caller after the first receives this same object. A property written by one
            // part of the program is therefore seen by every other part that calls GetInstance.
            return Info;
        }
        #endregion

        #region MARSコントロールがらみ
        /// <summary>
        /// スケールアウトを無視するデバッグ用フラグ
        /// </summary>
        public bool DebugIgnoreScaleout { get; set; }
        /// <summary>
        /// 画面間で利用したいコントロールのポインタを保持する場所
        /// 利用は限定的に
        /// </summary>
        public ViewModelBase ViewModel { get; set; }
        #endregion

        /// <summary>
        /// SSB開始日時
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// SSBの実行ファイルのパス
        /// </summary>
        public string AppFilePath { get; set; }
        /// <summary>
        /// SSGファイルパス
        /// </summary>
        public string SsgDirPath { get; set; }
        /// <summary>
        /// ログファイルパス
        /// </summary>
        public string LogDirPath { get; set; }
        /// <summary>
        /// ダウンロードディレクトリのパス
        /// </summary>
        public string DownloadDir { get; set; }
        /// <summary>
        /// リダイレクトダウンロードディレクトリのパス
        /// </summary>
        public string RedirectDownloadDir { get; set; }
        /// <summary>
        /// 一時ディレクトリのパス
        /// </summary>
        public string TmpDirPath { get; set; }
        /// <summary>
        /// ごみ箱
        /// </summary>
        public string TrushDir { get; set; }
        /// <summary>
        /// ファビコン保管
        /// </summary>
        public string FaviconDirPath { get; set; }
        /// <summary>
        /// タッチアイコン保管
        /// </summary>
        public string TouchIconDirPath { get; set; }
        /// <summary>
        /// クイックアクセスパス
        /// </summary>
        public string QuickAccessDirPath { get; set; }
        /// <summary>
        /// Webview2データパス
        /// </summary>
        public string Webview2DirPath { get; set; }

        /// <summary>
        /// プロキシ接続のを設定画面で行うことを選択した際のフラグ
        /// </summary>
        public bool IsUseProxy { get; set; }
        /// <summary>
        /// プロキシ文字列（設定画面で設定されたもの）
        /// </summary>
        public string ProxyString { get; set; }
        /// <summary>
        /// サーバーIPアドレス(現在は使われていない。残っているのは場所が悪いから)
        /// </summary>
        public string ServerIpAddress { get; set; }
        /// <summary>
        /// サーバー接続先FQDN
        /// </summary>
        public string ServerCN { get; set; }
        /// <summary>
        /// サーバー接続先ポート
        /// </summary>
        public int ServerPort { get; set; }
        /// <summary>
        /// サーバー表示名
        /// </summary>
        public string ServerDispName { get; set; }
        /// <summary>
        /// フォーム認証を行った場合のセッションID
        /// </summary>
        public byte[] SessionId { get; set; }
        /// <summary>
        /// ユーザー認証のユーザー名
        /// </summary>
        public string ServerUserId { get; set; }
        /// <summary>
        /// ユーザー認証のパスワード
        /// </summary>
        public string ServerUserPass { get; set; }

        /// <summary>
        /// 検索エンジンを登録保持するList
        /// </summary>
        public ObservableCollection<SearchEngineItem> SearchEngineList { get; set; }
        /// <summary>
        /// 選択されたリストボックスのインデックス
        /// </summary>
        public int SearchEngineSelectedIndex { get; set; }
        /// <summary>
        /// クライアント認証  true有効 false無効
        /// </summary>
        public bool IsClientAuth { get; set; }
        /// <summary>
        /// ユーザー認証 画面未定
        /// </summary>
        public bool IsUserAuth { get; set; }

        /// <summary>
        /// サーバー証明書検証 0：失効確認を行う 1：失効確認を行わない 2：CRL確認（指定URLから取得したCRLで確認）
        /// </summary>
        public int VerifyServerCert { get; set; }

        /// <summary>
        /// クライアントIP
        /// </summary>
        public string ClientIp { get; set; }
        /// <summary>
        /// ブラウザ起動時の新規タブで開くURL 0：ホーム 1：前回起動時のページ
        /// </summary>
        public int ViewBrowserTabNo { get; set; }
        /// <summary>
        /// ポップアップ許可 0：全て許可 1：ポップアップブロック 2：全てブロック
        /// </summary>
        public int AllowPopupLevel { get; set; }
        /// <summary>
        /// アプリケーション名
        /// </summary>
        public string AppName { get; set; }
        /// <summary>
        /// ウィンドウのテキスト
        /// </summary>
        public string AppTitle { get; set; }
        /// <summary>
        /// IEバージョン
        /// </summary>
        public byte IEVersion { get; set; }
        /// <summary>
        /// ドラッグ
        /// </summary>
        public bool IsWebPageDragable { get; set; }
        /// <summary>
        /// 削除バックグラウンド動作秒
        /// </summary>
        public int DelBackgroudSec { get; set; }
        /// <summary>
        /// 削除非制御時
        /// </summary>
        public int DelNonControlSec { get; set; }
        /// <summary>
        /// 削除スリープ時
        /// </summary>
        public int DelSleepSec { get; set; }
        /// <summary>
        /// 既定ユーザーエージェント
        /// </summary>
        public string DefaultUserAgent { get; set; }
        /// <summary>
        /// カスタムユーザーエージェント
        /// </summary>
        public string CustomUserAgent { get; set; }
        /// <summary>
        /// OS検出値
        /// </summary>
        public byte OsVersion { get; set; }
        /// <summary>
        /// IEの戻る進むのjavascriptに応じて矢印変更
        /// </summary>
        public bool IsArrowMailTo { get; set; }
        /// <summary>
        /// 外部アプリケーションで起動された場合に検索ボックスに入力する文字列
        /// </summary>
        public string BrowserSearchText { get; set; }

        /// <summary>
        /// デバッグフラグ
        /// </summary>
        public bool IsDebug { get; set; }

        /// <summary>
        /// フォーム認証時の入力ユーザーID
        /// </summary>
        public string UserId { get; set; }
        /// <summary>
        /// フォーム認証時の入力パスワード（暗号化済み）
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// フォーム認証時の入力パスワード（復号）
        /// </summary>
        public string Password2
        {
            // Computed from Password on every read and never stored. A new value assigned to
            // Password shows up here on the next read.
            get
            {
                // Null or empty Password, which is the state after the constructor and after
                // ClearSsgPolicy, yields an empty string without calling the decrypt routine.
                if (string.IsNullOrEmpty(this.Password))
                {
                    // Returning "" instead of null lets callers treat "no password" as an ordinary
                    // empty string.
                    return "";
                }
                // Password is passed as encrypted text to SysUtil.DecryptString together with
                // Dummy. This class never assigns Dummy, so its value comes from whatever code
                // sets that property before this getter runs.
                return SysUtil.DecryptString(this.Password, this.Dummy);
            }
        }
        /// <summary>
        /// SSB間共有のフォーム認証用パスワード保存＆利用プロパティー
        /// </summary>
        public string FormAuthPassword { get; set; }

        /// <summary>
        /// FormAuthPassword復号
        /// </summary>
        public string FormAuthPassword2
        {
            // Follows the same pattern as Password2 but reads FormAuthPassword, which its summary
            // describes as the form-authentication password shared between instances.
            get
            {
                // The constructor and ClearSsgPolicy both set FormAuthPassword to an empty string,
                // so right after either one this getter returns "" without decrypting.
                if (string.IsNullOrEmpty(this.FormAuthPassword))
                {
                    return "";
                }
                // Decrypts with the same Dummy value as Password2, so both encrypted passwords
                // depend on one shared second argument.
                return SysUtil.DecryptString(this.FormAuthPassword, this.Dummy);
            }
        }

        /// <summary>
        /// アプリケーションバージョン
        /// </summary>
        public string AppVersion { get; set; }

        /// <summary>
        /// DOMストアパス
        /// </summary>
        public string DomstorePath { get; set; }
        /// <summary>
        /// DOMストア低パス
        /// </summary>
        public string DomstoreLowPath { get; set; }
        /// <summary>
        /// ファイル操作履歴のファイルを保存するパス
        /// </summary>
        public string SSGConfigDataPath { get; set; }
        /// <summary>
        /// SecureBrowser_IEから取得したIEバージョン
        /// </summary>
        public int IeVersion { get; set; }
        /// <summary>
        /// レンダリングバージョン
        /// </summary>
        public int IeRenderingVersion { get; set; }
        /// <summary>
        /// 互換表示サイトリスト
        /// </summary>
        public System.Collections.Specialized.StringCollection ComatibleSiteList { get; set; }
        /// <summary>
        /// ダミー文字列
        /// </summary>
        public string Dummy { get; set; }
        /// <summary>
        /// SSOタイマー値
        /// </summary>
        public int SsoDelayMsec { get; set; }
        /// <summary>
        /// フラグ
        /// </summary>
        public bool DontShowMassage4Export { get; set; }
        /// <summary>
        /// フラグ
        /// </summary>
        public bool IsTraceMode { get; set; }
        /// <summary>
        /// フラグ
        /// </summary>
        public bool IsWinIntegAuthEnabled { get; set; }
        /// <summary>
        /// フラグ
        /// </summary>
        public bool EnabledMimeHendling { get; set; }
        /// <summary>
        /// メインウィンドウハンドル
        /// </summary>
        public IntPtr MainWindowHandle { get; set; }
        /// <summary>
        /// 起動時にアプリが持たなければならないURL
        /// </summary>
        public string LaunchUrl { get; set; }
        /// <summary>
        /// 初期化パラメータ
        /// </summary>
        public string InitPos { get; set; }

        /// <summary>
        /// copy to other appプロファイルサービス実装フラグ
        /// </summary>
        public bool ProfileServiceEnabled { get; set; }
        /// <summary>
        /// プロファイルサービスポート
        /// </summary>
        public int ProfileServicePort { get; set; }

        /// <summary>
        /// ユーザーインフォメーションサービス実装フラグ
        /// </summary>
        public bool UserInfoServiceEnabled { get; set; }
        /// <summary>
        /// ユーザーインフォメーションサービスポート
        /// </summary>
        public int UserInfoServicePort { get; set; }

        /// <summary>
        /// FileZen Liaison実装フラグ
        /// </summary>
        public bool FileZenEnabled { get; set; }
        /// <summary>
        /// FileZen実装URL
        /// </summary>
        public string FileZenUrl { get; set; }
        /// <summary>
        /// FileZenプロジェクト名
        /// </summary>
        public string FileZenProjectName { get; set; }
        /// <summary>
        /// Webフォルダ名
        /// </summary>
        public string FileZenFolderName { get; set; }
        /// <summary>
        /// FileZenログインユーザー
        /// </summary>
        public string FileZenUser { get; set; }
        /// <summary>
        /// FileZenログインパスワード
        /// </summary>
        public string FileZenPass { get; set; }
        /// <summary>
        /// FileZen メニューラベル
        /// </summary>
        public string FileZenMenuLabel { get; set; }

        /// <summary>
        /// FileZen Liaison実装フラグ
        /// </summary>
        public bool FileZenSEnabled { get; set; }
        /// <summary>
        /// FileZen ServerUrl
        /// </summary>
        public string FileZenSUrl { get; set; }
        /// <summary>
        /// FileZen ServerHost
        /// </summary>
        public string FileZenSHost { get; set; }
        /// <summary>
        /// FileZen ServerLoginUser
        /// </summary>
        public string FileZenSUser { get; set; }
        /// <summary>
        /// FileZen ServerPass
        /// </summary>
        public string FileZenSPass { get; set; }
        /// <summary>
        /// FileZen Server メニューラベル
        /// </summary>
        public string FileZenSMenuLabel { get; set; }

        /// <summary>
        /// プロキシ認証ユーザー
        /// </summary>
        public string ProxyId { get; set; }
        /// <summary>
        /// プロキシ認証パスワード
        /// </summary>
        public string ProxyPass { get; set; }

        /// <summary>
        /// マウス中央クリック動作フラグ
        /// </summary>
        public bool MouseMiddleClickOpenActive { get; set; }

        /// <summary>
        /// 全体セキュアフラグ
        /// </summary>
        public bool DisableAutoSecure { get; set; }

        /// <summary>
        /// SSBPが利用可能だったらtrue
        /// </summary>
        public bool IsSSBPUsable { get; set; }

        /// <summary>
        /// Officeアプリケーションで開く
        /// </summary>
        public bool IsOpenAppOffice { get; set; }

        /// <summary>
        /// PDFアプリケーションで開く
        /// </summary>
        public bool IsOpenAppPdf { get; set; }

        /// <summary>
        /// アプリケーションで直接開く
        /// </summary>
        public bool IsDirectOpenApp { get; set; }

        #region 多言語化対応

        //------------------------------------------------------
        // SideBookmark.xaml
        //------------------------------------------------------
        /// <summary>
        /// ローカル署名
        /// </summary>
        public string sideBookmark { get; set; }
        /// <summary>
        /// 共有署名
        /// </summary>
        public string sideCommonBookmark { get; set; }
        /// <summary>
        /// 履歴
        /// </summary>
        public string sideHistory { get; set; }
        /// <summary>
        /// 今日
        /// </summary>
        public string dirToday { get; set; }
        /// <summary>
        /// 昨日
        /// </summary>
        public string dirYesterday { get; set; }
        /// <summary>
        /// 過去
        /// </summary>
        public string dirPast { get; set; }
        #endregion

        #region 多言語化対応

        //------------------------------------------------------
        // SideBookmark.xaml.cs
        //------------------------------------------------------
        /// <summary>
        /// 開いているタブをすべて削除(SSBオリジナル)
        /// </summary>
        public string ctxAlldelete { get; set; }
        /// <summary>
        /// 履歴を全て削除
        /// </summary>
        public string delAllHistory { get; set; }
        /// <summary>
        /// コピー
        /// </summary>
        public string ctxCopy { get; set; }
        /// <summary>
        /// 切り取り
        /// </summary>
        public string ctxCut { get; set; }
        /// <summary>
        /// 貼り付け
        /// </summary>
        public string ctxPaste { get; set; }
        /// <summary>
        /// 新しいタブで開く
        /// </summary>
        public string ctxOpenNewTab { get; set; }
        /// <summary>
        /// URLをコピー
        /// </summary>
        public string ctxCopyUrl { get; set; }
        /// <summary>
        /// クイックアクセスから削除
        /// </summary>
        public string ctxRemoveQA { get; set; }
        /// <summary>
        /// ファイルに保存
        /// </summary>
        public string ctxSaveToFile { get; set; }
        /// <summary>
        /// ファイルのダウンロードが完了したときのみ表示する
        /// </summary>
        public string dlgDownloadComplete { get; set; }
        #endregion

        #region 多言語化対応
        //------------------------------------------------------
        // TabHeadCtl.xaml
        //------------------------------------------------------
        /// <summary>
        /// 戻る
        /// </summary>
        public string ctxGoBack { get; set; }
        /// <summary>
        /// 進む
        /// </summary>
        public string ctxGoForword { get; set; }
        /// <summary>
        /// 更新
        /// </summary>
        public string ctxReload { get; set; }
        /// <summary>
        /// すべて選択
        /// </summary>
        public string ctxSelectAll { get; set; }
        /// <summary>
        /// 機能集約バーのツールポップアップで使用する文字列
        /// </summary>
        public string tipTitle { get; set; }
        /// <summary>
        /// 機能集約バーのツールポップアップで使用する文字列
        /// </summary>
        public string tipAddress { get; set; }
        /// <summary>
        /// デフォルトe
        /// </summary>
        public string tabDefault { get; set; }
        /// <summary>
        /// ファイルが開けません。
        /// </summary>
        public string dlgOpenFileError { get; set; }
        /// <summary>
        /// アプリケーションに関連付けられていません。\nファイルをローカルに落としてアプリケーションから開いてください。
        /// </summary>
        public string dlgNotDLError { get; set; }

        /// <summary>
        /// エラーダイアログタイトル
        /// </summary>
        public string dlgTitleErr { get; set; }

        /// <summary>
        /// SSB
        /// </summary>
        public string dlgComTitle { get; set; }



        #endregion

        #region ポリシー関係
        /// <summary>
        /// ポータルサイト
        /// </summary>
        public string PortalSite { get; set; }
        /// <summary>
        /// SSO実施フラグ
        /// </summary>
        public bool SsoEnable { get; set; }
        /// <summary>
        /// ID入力先属性・属性値
        /// </summary>
        public string SsoAccId { get; set; }
        /// <summary>
        /// ID入力先属性
        /// </summary>
        public string SsoAccAttrName
        {
            // Returns the attribute-name half of SsoAccId, the part before '@'. SsoAccAttrValue
            // returns the other half by repeating the same split.
            get
            {
                // Null or empty SsoAccId, the default after construction and after ClearSsgPolicy,
                // goes straight to the empty result.
                if (!string.IsNullOrEmpty(this.SsoAccId))
                {
                    // Split on '@' keeps empty pieces. For example, "@x" gives ["", "x"], which
                    // passes the length check and produces an empty name.
                    var parts = this.SsoAccId.Split('@');
                    // Exactly one '@' is required. "ID@userName" splits into ["ID", "userName"]
                    // and passes. "a@b@c" gives three parts and text without '@' gives one part,
                    // and both of those end in "".
                    if (parts.Length == 2)
                    {
                        // Only the name half is lower-cased: "ID@userName" yields "id".
                        return parts[0].ToLower();
                    }
                }
                // Returned for null, empty or malformed SsoAccId. The result does not show which
                // of those cases occurred.
                return "";
            }
        }
        /// <summary>
        /// ID入力先属性値
        /// </summary>
        public string SsoAccAttrValue
        {
            // Companion of SsoAccAttrName. It repeats the split instead of caching it, so both
            // halves always reflect the current SsoAccId.
            get
            {
                // Same guard as the name getter, so an empty SsoAccId gives "" for both halves.
                if (!string.IsNullOrEmpty(this.SsoAccId))
                {
                    var parts = this.SsoAccId.Split('@');
                    // The same exactly-two-parts rule as SsoAccAttrName, so the two getters fall
                    // back to "" under identical conditions.
                    if (parts.Length == 2)
                    {
                        // The value half keeps its case: "ID@userName" returns "userName", while
                        // the name half becomes "id".
                        return parts[1];
                    }
                }
                // Reached for null, empty, no '@', or more than one '@'.
                return "";
            }
        }
        /// <summary>
        /// パスワード入力先属性・属性値
        /// </summary>
        public string SsoPwdId { get; set; }
        /// <summary>
        /// パスワード入力先属性属性
        /// </summary>
        public string SsoPwdAttrName
        {
            // Applies the same one-'@' split to SsoPwdId, which describes the password input
            // instead of the account input.
            get
            {
                // The default and cleared value of SsoPwdId is "", which lands on the empty result
                // without splitting.
                if (!string.IsNullOrEmpty(this.SsoPwdId))
                {
                    var parts = this.SsoPwdId.Split('@');
                    // For example, "name@pass_field" splits into ["name", "pass_field"] and passes
                    // this check, while "pass_field" alone has no '@' and fails it.
                    if (parts.Length == 2)
                    {
                        // Lower-cases the attribute name, so "NAME@pass_field" gives "name".
                        return parts[0].ToLower();
                    }
                }
                // Empty result for any SsoPwdId that is not exactly two '@'-separated parts.
                return "";
            }
        }
        /// <summary>
        /// パスワード入力先属性値
        /// </summary>
        public string SsoPwdAttrValue
        {
            // Value counterpart of SsoPwdAttrName, computed from SsoPwdId on each read.
            get
            {
                if (!string.IsNullOrEmpty(this.SsoPwdId))
                {
                    var parts = this.SsoPwdId.Split('@');
                    // Splitting "NAME@pass_field" gives two parts, so the second one is used.
                    if (parts.Length == 2)
                    {
                        // Returns the text after '@' unchanged, for example "pass_field" for
                        // "NAME@pass_field".
                        return parts[1];
                    }
                }
                // Same fallback as the name getter, so the pair is empty together for malformed
                // input.
                return "";
            }
        }

        /// <summary>
        /// ボタン押下SSO実施フラグ
        /// </summary>
        public bool SsoBtnEnable { get; set; }
        /// <summary>
        /// ボタンTAG
        /// </summary>
        public string SsoBtnTag { get; set; }
        /// <summary>
        /// ボタン属性・属性値
        /// </summary>
        public string SsoBtnId { get; set; }
        /// <summary>
        /// ボタン属性
        /// </summary>
        public string SsoBtnAttrName
        {
            // Applies the same one-'@' rule to SsoBtnId. SsoBtnTag holds the tag separately and is
            // used as stored, without any splitting.
            get
            {
                // An empty SsoBtnId, which is its constructor and ClearSsgPolicy value, returns
                // "".
                if (!string.IsNullOrEmpty(this.SsoBtnId))
                {
                    var parts = this.SsoBtnId.Split('@');
                    // For example, "class@login-btn" passes with two parts, and "class@login@btn"
                    // fails with three.
                    if (parts.Length == 2)
                    {
                        // Gives "class" for "CLASS@login-btn"; only this half is lower-cased.
                        return parts[0].ToLower();
                    }
                }
                // Empty result for any SsoBtnId that does not split into exactly two parts.
                return "";
            }
        }
        /// <summary>
        /// ボタン属性値
        /// </summary>
        public string SsoBtnAttrValue
        {
            // Value counterpart for the button selector, derived from SsoBtnId on each read.
            get
            {
                if (!string.IsNullOrEmpty(this.SsoBtnId))
                {
                    var parts = this.SsoBtnId.Split('@');
                    // The same two-part requirement as SsoBtnAttrName.
                    if (parts.Length == 2)
                    {
                        // Gives "login-btn" for "CLASS@login-btn", with its case kept.
                        return parts[1];
                    }
                }
                // Reached for null, empty or malformed SsoBtnId.
                return "";
            }
        }

        /// <summary>
        /// ボタン押下後にフォーム送信
        /// </summary>
        public bool SsoSubmitEnable { get; set; }

        /// <summary>
        /// 接続先ホスト名
        /// </summary>
        public string HostName { get; set; }
        /// <summary>
        /// ポリシー最終更新日時
        /// </summary>
        public DateTime? LastUpdate { get; set; }
        /// <summary>
        /// ポリシー最終更新日時(UTC)
        /// </summary>
        public DateTime? LastUpdateUTC
        {
            // Derived from LastUpdate on every read, so it follows later changes to that property.
            get
            {
                // A null LastUpdate, set by the constructor and by ClearSsgPolicy, stays null here
                // instead of being converted.
                if (!this.LastUpdate.HasValue)
                {
                    return null;
                }
                // ToUniversalTime treats a Local or Unspecified kind as local time and returns a
                // Utc kind unchanged. For example, with a local offset of +9 hours, 10:00 local
                // becomes 01:00 UTC.
                return ((DateTime)this.LastUpdate).ToUniversalTime();
            }
        }
        /// <summary>
        /// SSLサーバー証明書検証エラー時の警告ダイアログ表示フラグ
        /// </summary>
        public bool ShowTlsWarning { get; set; }
        /// <summary>
        /// ユーザー登録機能のアカウント情報保持
        /// </summary>
        public bool SaveAcc { get; set; }
        /// <summary>
        /// 接続先名を初期USER-ACCに反映
        /// </summary>
        public bool SetCntoAcc { get; set; }
        /// <summary>
        /// ユーザー登録のアカウント情報を事前設定で上書きしない
        /// </summary>
        public bool DonotChangePresetAcc { get; set; }
        /// <summary>
        /// SSLサーバー証明書有効期限下限
        /// </summary>
        public int ShowTlsExpireWarning { get; set; }
        /// <summary>
        /// ポリシー反映時にログアウト
        /// </summary>
        public bool LogoutForPolicyUpdate { get; set; }
        /// <summary>
        /// ポリシー最終更新から一定期間後にログアウト
        /// </summary>
        public int LogoutForElapsedDays { get; set; }
        /// <summary>
        /// 一定時間無操作でログアウト
        /// </summary>
        public bool LogoutForNoInput { get; set; }
        /// <summary>
        /// 利用可能日数
        /// </summary>
        public int AvailableDays { get; set; }
        /// <summary>
        /// 利用可能期間の開始日時
        /// </summary>
        public DateTime? AvailableFrom { get; set; }
        /// <summary>
        /// 利用可能期間の終了日時
        /// </summary>
        public DateTime? AvailableTo { get; set; }
        /// <summary>
        /// 一定時間無操作でログアウトするまでの時間
        /// </summary>
        public double SessionTimeoutMin { get; set; }
        /// <summary>
        /// 一定時間無操作でログアウトするまでの秒
        /// </summary>
        public double SessionTimeoutSec => this.SessionTimeoutMin * 60;
        /// <summary>
        /// 複数セッション Ver21.3追加
        /// </summary>
        public int MaxSessionCount { get; set; }
        /// <summary>
        /// ファイルアップロード方式 Ver21.6追加
        /// </summary>
        public int FileUploadMode { get; set; }
        /// <summary>
        /// 許可リストのスキーマ
        /// </summary>
        public bool AllowEtcShceme { get; set; }
        /// <summary>
        /// 許可リストの位置情報
        /// </summary>
        public bool AllowProvideGeodata { get; set; }
        /// <summary>
        /// 許可リストのファイルダウンロード
        /// </summary>
        public bool AllowFileDownload { get; set; }
        /// <summary>
        /// ドキュメントビューアでの編集
        /// </summary>
        public bool AllowDocViewerEdit { get; set; }
        /// <summary>
        /// サンドボックスのファイルのアプリケーションへの排出
        /// </summary>
        public bool AllowExportFileOutOfSandbox { get; set; }
        /// <summary>
        /// サンドボックスのファイルのアップロード
        /// </summary>
        public bool AllowUploadFromSandboxFile { get; set; }
        /// <summary>
        /// アプリケーションからのアップロード
        /// </summary>
        public bool AllowUploadFromLocal { get; set; }
        /// <summary>
        /// クローズ時にファイルを消去
        /// </summary>
        public bool DeleteWhenFileClosed { get; set; }
        /// <summary>
        /// 禁止リストのファイルアップロード
        /// </summary>
        public bool ProhibitedUpload { get; set; }
        /// <summary>
        /// ログアウト時にファイルを消去
        /// </summary>
        public bool DeleteFileWhenLogout { get; set; }
        /// <summary>
        /// ログアウト後にファイルを消去するまでの時間
        /// </summary>
        public double DeleteFileDate { get; set; }
        /// <summary>
        /// 自動ログイントークンからMARSへ自動ログイン ※未実装
        /// </summary>
        public bool AutoLogintToMars { get; set; }

        /// <summary>
        /// SSO照合モード
        /// </summary>
        public double SsoCompareMode { get; set; }
        /// <summary>
        /// 許可リストの別アプリケーションへのコピー＆ペースト
        /// </summary>
        public bool AllowPasteOtherApp { get; set; }
        /// <summary>
        /// 許可リストのポップアップ画面
        /// </summary>
        public bool AllowPopupWindow { get; set; }
        /// <summary>
        /// 許可リストの印刷
        /// </summary>
        public bool AllowPrint { get; set; }
        /// <summary>
        /// 禁止リストの別アプリケーションからのコピー＆ペースト
        /// </summary>
        public bool ProhibitedPasteFromOther { get; set; }
        /// <summary>
        /// 許可リストのアドオンの実行
        /// </summary>
        public bool ProhibitedAddon { get; set; }
        /// <summary>
        /// ログイン直後のWebページURL
        /// </summary>
        public int PageAfterLogin { get; set; }
        /// <summary>
        /// 新規タブを開いた時のWebページのURL
        /// </summary>
        public int PageNewTab { get; set; }
        /// <summary>
        /// 許可リストの個人ブックマークのページ遷移
        /// </summary>
        public bool AllowPrivateBookmark { get; set; }
        /// <summary>
        /// クイックアクセスの編集操作
        /// </summary>
        public bool AllowEditQuickAccess { get; set; }
        /// <summary>
        /// 任意アプリで開く詳細設定
        /// </summary>
        public bool AllowOpenDocWorksFile { get; set; }
        /// <summary>
        /// ダウンロードフォルダへの保存可能件数・3世代に1個保存
        /// </summary>
        public bool AllowDownloadLimit { get; set; }
        /// <summary>
        /// ペーストの書式制御
        /// </summary>
        public bool IsPasteTextOnly { get; set; }
        /// <summary>
        /// 許可リストのプログラムによるファイルアクセス
        /// </summary>
        public bool AllowHtmlGetObject { get; set; }
        /// <summary>
        /// アドレスバー操作制御
        /// </summary>
        public bool IsReadonlyAddress { get; set; }
        /// <summary>
        /// ユーザー登録の認証フォームを利用可能にする
        /// </summary>
        public bool AllowAuthForm { get; set; }
        /// <summary>
        /// ブラウザーデータ保存許可
        /// </summary>
        public bool AllowSaveBrowsingData { get; set; }
        /// <summary>
        /// SmartScreen機能利用設定
        /// </summary>
        public bool AllowSmartScreen { get; set; }
        /// <summary>
        /// アプリケーションからのファイル生成ページ内表示
        /// </summary>
        public bool UseWebResourceRequested { get; set; }

        /// <summary>
        /// サーバにアクセスするプロファイル情報保持用JSON文字列
        /// </summary>
        public string PrivateProfileJSONString { get; set; }
        #endregion

        /// <summary>
        /// IEキャッシュ
        /// </summary>
        public string IECacheDirPath { get; set; }
        /// <summary>
        /// IEクッキー
        /// </summary>
        public string IECookieDirPath { get; set; }
        /// <summary>
        /// IE履歴
        /// </summary>
        public string IEHistoryDirPath { get; set; }
        /// <summary>
        /// IEキャッシュ
        /// </summary>
        public string IECacheNoDelDirPath { get; set; }

        /// <summary>
        /// InstallMode インストールモード 0:標準 1:ネット
        /// </summary>
        public int InstallMode { get; set; }

        /// <summary>
        /// ブラウザ標準ズーム率(%)
        /// </summary>
        public double BrowserZoomRatio { get; set; }

        /// <summary>
        /// UserAgent文字列の変更リスト(設定値, 定義値)
        /// </summary>
        public Dictionary<string, string> UaChangeList { get; set; }

        /// <summary>
        /// Http1.1で接続する為のフラグ(画像/JS/CSSを利用しないサイトは表示されなくなる)
        /// </summary>
        public bool Http2Enabled { get; set; } = true;

        /// <summary>
        /// WebView2のバージョン
        /// </summary>
        public string WBVersion { get; set; }

        /// <summary>
        /// Webview2追加引数のList
        /// </summary>
        public List<string> AdditionalBrowserArgList { get; set; }

        /// <summary>
        /// DevToolを許可するフラグ
        /// </summary>
        public bool DevToolEnabled { get; set; }

        /// <summary>
        /// FAVICONを取得するときに排他するキー
        /// 複数スレッドで処理をしている場合にクリアしようとすると不正なデータアクセスが発生していた
        /// </summary>
        public object SetFaviconLc = new object();
        /// <summary>
        /// タッチアイコンを設定するときに排他するキー
        /// </summary>
        public object SetTouchIconLc = new object();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private GrobalSettingInfo()
        {
            // 認証関連
            DebugIgnoreScaleout = false;
            // Proxy use is off and ProxyString is empty by default, so ProxyPort returns "" until
            // a proxy string is assigned.
            IsUseProxy = false;
            this.ProxyString = "";
            // A fresh empty collection means code binding to SearchEngineList does not see null.
            // ClearSsgPolicy does not replace this collection.
            this.SearchEngineList = new ObservableCollection<SearchEngineItem>();

            // Per the property summary, 1 selects no revocation check. ClearSsgPolicy does not
            // reset this value, so it survives a policy clear.
            VerifyServerCert = 1;
            // Per its summary, 1 is popup blocking, between 0 (allow all) and 2 (block all). Like
            // VerifyServerCert, it is set only here.
            AllowPopupLevel = 1;
            // Page dragging is off by default and, like the two settings above, is not touched by
            // ClearSsgPolicy.
            IsWebPageDragable = false;

            //2016/02/24 Linux対応 add start
            this.PortalSite = "";
            // The block from here down to IsDirectOpenApp is mirrored almost line for line in
            // ClearSsgPolicy. Changing a default here needs the same change there, or a cleared
            // object stops matching a fresh one.
            this.SsoEnable = false;

            // Empty selector strings make all six SSO attribute getters return "".
            this.SsoAccId = "";
            this.SsoPwdId = "";
            this.SsoBtnEnable = false;
            this.SsoBtnTag = "";
            this.SsoBtnId = "";
            // The six true defaults in this block are ShowTlsWarning, DeleteWhenFileClosed,
            // DeleteFileWhenLogout, AllowUploadFromLocal, AllowSmartScreen and
            // UseWebResourceRequested. Every other flag in it starts false.
            this.ShowTlsWarning = true;
            this.SaveAcc = false;
            this.SetCntoAcc = false;
            this.DonotChangePresetAcc = false;
            // Starting value of 30 for the certificate expiry threshold. ClearSsgPolicy restores
            // the same 30.
            this.ShowTlsExpireWarning = 30;

            AllowEtcShceme = false;
            AllowProvideGeodata = false;
            AllowFileDownload = false;
            // Files are removed on close by default, one of the true defaults.
            DeleteWhenFileClosed = true;
            // Ten minutes, which SessionTimeoutSec turns into 10 * 60 = 600 seconds.
            this.SessionTimeoutMin = 10;
            AllowDocViewerEdit = false;
            AllowExportFileOutOfSandbox = false;
            AllowUploadFromSandboxFile = false;
            ProhibitedUpload = false;
            // Deletion at logout is on by default, with DeleteFileDate 0 below.
            DeleteFileWhenLogout = true;
            // DeleteFileDate is a double, so fractional values can be stored. It starts at 0.
            this.DeleteFileDate = 0;
            this.AutoLogintToMars = false;

            //---- 追加ポリシー ----
            AllowUploadFromLocal = true;
            AllowPasteOtherApp = false;
            AllowPopupWindow = false;
            AllowPrint = false;
            this.SsoSubmitEnable = false;
            // SsoCompareMode is a double holding a mode number, and 0 is its starting value.
            this.SsoCompareMode = 0;
            ProhibitedPasteFromOther = false;
            this.PageAfterLogin = 0;
            this.PageNewTab = 0;
            AllowPrivateBookmark = false;
            AllowEditQuickAccess  = false;
            AllowOpenDocWorksFile = false;

            // SsoDelayMsec, IsTraceMode and IsWinIntegAuthEnabled are set only here.
            // ClearSsgPolicy leaves them alone, so they keep their values across a policy clear.
            SsoDelayMsec                    = 0;
            // DontShowMassage4Export, in contrast, is reset by ClearSsgPolicy as well.
            DontShowMassage4Export          = false;
            IsTraceMode                     = false;
            IsWinIntegAuthEnabled           = false;
            this.LogoutForPolicyUpdate      = false;
            this.LogoutForElapsedDays       = 0;
            this.LogoutForNoInput           = false;
            // With no policy timestamp yet, LastUpdateUTC also returns null.
            this.LastUpdate                 = null;
            this.HostName                   = "";
            // IntPtr.Zero means no main window handle has been recorded yet.
            this.MainWindowHandle           = IntPtr.Zero;
            // Readers of SSGList must allow for null until some other code assigns a list.
            this.SSGList                    = null;   // ガベージ対策．SSG管理リスト．GrobalSettingInfoがGC待ちで残らないようにするため明示的にnull 代入
            this.MaxSessionCount            = 0;
            // Upload mode starts at 1, not 0 like most other numeric policy values in this block,
            // and ClearSsgPolicy restores 1.
            this.FileUploadMode             = 1;
            this.ProhibitedAddon            = false;
            this.MouseMiddleClickOpenActive = false;
            this.AllowDownloadLimit         = false;
            this.IsPasteTextOnly            = false;
            this.AllowHtmlGetObject         = false;

            this.ProfileServiceEnabled = false;
            // Port 0 pairs with the disabled flag for this local service. The user information
            // service below follows the same pattern.
            this.ProfileServicePort = 0;

            this.UserInfoServiceEnabled = false;
            this.UserInfoServicePort = 0;

            // AvailableDays 0 with null From/To bounds leaves the availability period unset.
            this.AvailableDays = 0;
            this.AvailableFrom = null;
            this.AvailableTo = null;
            this.IsReadonlyAddress = false;
            // m_MarsPort and m_MarsIsTsl are public fields, not properties. They start at 0 and
            // false here and again after ClearSsgPolicy.
            m_MarsPort = 0;
            m_MarsIsTsl = false;

            // All thirteen FileZen-prefixed settings start disabled or empty, and ClearSsgPolicy
            // resets the same thirteen.
            this.FileZenEnabled = false;
            this.FileZenUrl = "";
            this.FileZenProjectName = "";
            this.FileZenFolderName = "";
            this.FileZenUser = "";
            this.FileZenPass = "";
            this.FileZenMenuLabel = "";
            this.FileZenSEnabled = false;
            this.FileZenSUrl = "";
            this.FileZenSHost = "";
            this.FileZenSUser = "";
            this.FileZenSPass = "";
            this.FileZenSMenuLabel = "";

            this.ProxyId = "";
            this.ProxyPass = "";
            this.AllowAuthForm = false;
            // An empty FormAuthPassword makes FormAuthPassword2 return "" without decrypting.
            this.FormAuthPassword = "";

            this.UserId = "";
            // Likewise, Password2 returns "" while Password stays empty.
            this.Password = "";

            // Starts as an empty mapping from user-agent setting values to defined strings.
            // ClearSsgPolicy later swaps in a new empty dictionary instead of emptying this one.
            this.UaChangeList = new Dictionary<string, string>();

            this.AllowSaveBrowsingData = false;
            // AllowSmartScreen and UseWebResourceRequested start true and are set back to true by
            // ClearSsgPolicy.
            this.AllowSmartScreen = true;
            this.UseWebResourceRequested = true;
            this.DisableAutoSecure = false;
            this.IsSSBPUsable = false;
            this.IsOpenAppOffice = false;
            this.IsOpenAppPdf = false;
            this.IsDirectOpenApp = false;
            //2016/02/24 Linux対応 add end

            // ファイル名として不正な文字を取得し、
            // 文字と位置の16進文字列を対応付けてリストに格納する
            char[] invalidCharArray = Path.GetInvalidFileNameChars();
            // Maps each invalid character, as a one-character string, to its index in the array
            // written in uppercase hexadecimal: index 10 gives "A" and index 31 gives "1F". The
            // value records the position in the array the runtime returns, not the character code.
            this.InvalidFileCharDic = new Dictionary<string, string>();
            // Holds the same characters as char values, without duplicates and in array order, so
            // a Contains search needs no string conversion.
            this.InvalidFileCharList = new List<char>();
            // Both collections are filled in one pass over the array, so they always hold the same
            // set of characters.
            for (int i = 0; i < invalidCharArray.Length; i++)
            {
                // For a repeated character, only the first index is kept, because later
                // occurrences fail this check and leave the entry unchanged.
                if (!this.InvalidFileCharDic.ContainsKey(invalidCharArray[i].ToString()))
                {
                    // i.ToString("X") adds no padding: indexes 0 to 15 give one digit and 16 and
                    // above give two, for example 9 gives "9" and 16 gives "10".
                    this.InvalidFileCharDic.Add(invalidCharArray[i].ToString(), i.ToString("X"));
                }
                if (!this.InvalidFileCharList.Contains(invalidCharArray[i]))
                {
                    // Added only once, mirroring the duplicate check on the dictionary.
                    this.InvalidFileCharList.Add(invalidCharArray[i]);
                }
            }
        }

        /// <summary>
        /// プロキシポート取得
        /// </summary>
        public string ProxyPort
        {
            // Derived from ProxyString on every read by taking everything after the last ':'.
            get
            {
                // プロキシポート
                if (string.IsNullOrEmpty(this.ProxyString))
                {
                    // No proxy string yields an empty port, so Substring is never called on null.
                    return "";
                }
                return this.ProxyString.Substring(this.ProxyString.LastIndexOf(":") + 1);
            }
        }

        /// <summary>
        /// ポリシー設定情報をクリアする
        /// </summary>
        public void ClearSsgPolicy()
        {
            // Restores policy-related properties to the values the constructor sets.
            // SearchEngineList, VerifyServerCert, AllowPopupLevel, IsUseProxy, ProxyString,
            // IsWebPageDragable, SsoDelayMsec, IsTraceMode, IsWinIntegAuthEnabled, Http2Enabled,
            // MainWindowHandle and the path, icon and invalid-character fields are left as they
            // are.
            this.PortalSite = "";
            this.SsoEnable = false;

            // Emptying the three selector strings makes all six SSO attribute getters return "".
            this.SsoAccId = "";
            this.SsoPwdId = "";
            this.SsoBtnEnable = false;
            this.SsoBtnTag = "";
            this.SsoBtnId = "";
            // True again, matching the constructor.
            this.ShowTlsWarning = true;
            this.SaveAcc = false;
            this.SetCntoAcc = false;
            this.DonotChangePresetAcc = false;
            // Back to the constructor's 30.
            this.ShowTlsExpireWarning = 30;

            AllowEtcShceme = false;
            AllowProvideGeodata = false;
            AllowFileDownload = false;
            DeleteWhenFileClosed = true;
            // Back to ten minutes, so SessionTimeoutSec reads 600.
            this.SessionTimeoutMin = 10;
            AllowDocViewerEdit = false;
            AllowExportFileOutOfSandbox = false;
            AllowUploadFromSandboxFile = false;
            ProhibitedUpload = false;
            // Deletion at logout is switched back on.
            DeleteFileWhenLogout = true;
            this.DeleteFileDate = 0;
            this.AutoLogintToMars = false;

            //---- 追加ポリシー ----
            AllowUploadFromLocal = true;
            AllowPasteOtherApp = false;
            AllowPopupWindow = false;
            AllowPrint = false;
            this.SsoSubmitEnable = false;
            // Mode number back to 0.
            this.SsoCompareMode = 0;
            ProhibitedPasteFromOther = false;
            this.PageAfterLogin = 0;
            this.PageNewTab = 0;
            AllowPrivateBookmark = false;
            AllowEditQuickAccess = false;
            AllowOpenDocWorksFile = false;

            // DontShowMassage4Export is reset here. The neighbouring SsoDelayMsec, IsTraceMode and
            // IsWinIntegAuthEnabled from the constructor are not.
            this.DontShowMassage4Export = false;
            this.LogoutForPolicyUpdate = false;
            this.LogoutForElapsedDays = 0;
            this.LogoutForNoInput = false;
            // Clearing the timestamp makes LastUpdateUTC null as well.
            this.LastUpdate = null;
            this.HostName = "";
            // After this line SSGList is null, so code iterating it must check for null after a
            // policy clear.
            this.SSGList = null;   // ガベージ対策．SSG管理リスト．GrobalSettingInfoがGC待ちで残らないようにするため明示的にnull 代入
            this.MaxSessionCount = 0;
            // Back to 1, the constructor default.
            this.FileUploadMode = 1;
            this.ProhibitedAddon = false;
            this.AllowDownloadLimit = false;
            this.IsPasteTextOnly = false;
            this.AllowHtmlGetObject = false;

            this.ProfileServiceEnabled = false;
            this.ProfileServicePort = 0;

            this.UserInfoServiceEnabled = false;
            this.UserInfoServicePort = 0;

            // The availability period becomes unset again: 0 days with null bounds.
            this.AvailableDays = 0;
            this.AvailableFrom = null;
            this.AvailableTo = null;
            this.IsReadonlyAddress = false;

            // Connection port and TLS flag return to 0 and false.
            m_MarsPort = 0;
            m_MarsIsTsl = false;

            this.FileZenEnabled = false;
            this.FileZenUrl = "";
            // FileZenSHost is reset in a different position than in the constructor. These are
            // independent property assignments, so the order has no effect.
            this.FileZenSHost = "";
            this.FileZenProjectName = "";
            this.FileZenFolderName = "";
            this.FileZenUser = "";
            this.FileZenPass = "";
            this.FileZenMenuLabel = "";
            this.FileZenSEnabled = false;
            this.FileZenSUrl = "";
            this.FileZenSUser = "";
            this.FileZenSPass = "";
            this.FileZenSMenuLabel = "";

            this.ProxyId = "";
            this.ProxyPass = "";
            this.AllowAuthForm = false;
            // An empty FormAuthPassword makes FormAuthPassword2 return "" without decrypting.
            this.FormAuthPassword = "";

            this.UserId = "";
            // Password2 likewise returns "" after this.
            this.Password = "";

            // A new dictionary replaces the old one, so any code still holding a reference to the
            // previous dictionary keeps its old entries.
            this.UaChangeList = new Dictionary<string, string>();

            this.AllowSaveBrowsingData = false;
            this.AllowSmartScreen = true;
            this.UseWebResourceRequested = true;
            // MouseMiddleClickOpenActive is reset here too, matching its constructor value.
            this.MouseMiddleClickOpenActive = false;
            this.DisableAutoSecure = false;
            this.IsSSBPUsable = false;
            this.IsOpenAppOffice = false;
            this.IsOpenAppPdf = false;
            // Final reset. The method returns nothing and the class raises no change notification,
            // so nothing is signalled to other code about the new values.
            this.IsDirectOpenApp = false;
        }

        #region ディレクトリまたは拡張子に合わせた画像を取得する

        /// <summary>
        /// ディレクトリアイコンを取得する
        /// </summary>
        /// <returns>C#用アイコンイメージ</returns>
        public ImageSource GetDirImage()
        {
            // ReferenceEquals against null tests the field itself, so the pack resource is
            // converted only while the field is still null.
            if (object.ReferenceEquals(this.DirFileImage, null))
            {
                // ConvertFrom with a pack URI string loads the PNG resource from this library. The
                // as-cast stores null if the result is not an ImageSource, and in that case the
                // next call tries the conversion again.
                this.DirFileImage = new ImageSourceConverter().ConvertFrom(@"pack://application:,,,/WpfCommonLib;component/Resources/qa_folder_list_64px.png") as ImageSource;
            }

            // Returns the cached folder icon, the same object for every caller.
            return this.DirFileImage;
        }
        /// <summary>
        /// ファイルの拡張子にあったファイルイメージを返す
        /// </summary>
        /// <param name="ext">拡張子(.付き)</param>
        /// <returns>C#用アイコンイメージ</returns>
        public ImageSource GetFileImage(string ext)
        {
            // Every icon field is loaded on the first call, whatever the extension. The first call
            // pays for all conversions, and later calls only compare strings.
            if (object.ReferenceEquals(this.DefaultFileImage, null))
            {
                // The fallback icon, used for empty input and for extensions not listed below.
                this.DefaultFileImage = new ImageSourceConverter().ConvertFrom(@"pack://application:,,,/WpfCommonLib;component/Resources/file.png") as ImageSource;
            }
            if (object.ReferenceEquals(this.ZipFileImage, null))
            {
                // Each remaining check follows the same null-then-load pattern, one field per
                // resource.
                this.ZipFileImage = new ImageSourceConverter().ConvertFrom(@"pack://application:,,,/WpfCommonLib;component/Resources/zip.png") as ImageSource;
            }
            if (object.ReferenceEquals(this.GifFileImage, null))
            {
                this.GifFileImage = new ImageSourceConverter().ConvertFrom(@"pack://application:,,,/WpfCommonLib;component/Resources/gif.png") as ImageSource;
            }
            if (object.ReferenceEquals(this.HtmlFileImage, null))
            {
                this.HtmlFileImage = new ImageSourceConverter().ConvertFrom(@"pack://application:,,,/WpfCommonLib;component/Resources/html.png") as ImageSource;
            }
            if (object.ReferenceEquals(this.JpegFileImage, null))
            {
                this.JpegFileImage = new ImageSourceConverter().ConvertFrom(@"pack://application:,,,/WpfCommonLib;component/Resources/jpg.png") as ImageSource;
            }
            if (object.ReferenceEquals(this.PdfFileImage, null))
            {
                this.PdfFileImage = new ImageSourceConverter().ConvertFrom(@"pack://application:,,,/WpfCommonLib;component/Resources/pdf.png") as ImageSource;
            }
            if (object.ReferenceEquals(this.PngFileImage, null))
            {
                this.PngFileImage = new ImageSourceConverter().ConvertFrom(@"pack://application:,,,/WpfCommonLib;component/Resources/png.png") as ImageSource;
            }
            if (object.ReferenceEquals(this.PptFileImage, null))
            {
                this.PptFileImage = new ImageSourceConverter().ConvertFrom(@"pack://application:,,,/WpfCommonLib;component/Resources/ppt.png") as ImageSource;
            }
            if (object.ReferenceEquals(this.TxtFileImage, null))
            {
                this.TxtFileImage = new ImageSourceConverter().ConvertFrom(@"pack://application:,,,/WpfCommonLib;component/Resources/text.png") as ImageSource;
            }
            if (object.ReferenceEquals(this.DocFileImage, null))
            {
                this.DocFileImage = new ImageSourceConverter().ConvertFrom(@"pack://application:,,,/WpfCommonLib;component/Resources/doc.png") as ImageSource;
            }
            if (object.ReferenceEquals(this.XlsFileImage, null))
            {
                this.XlsFileImage = new ImageSourceConverter().ConvertFrom(@"pack://application:,,,/WpfCommonLib;component/Resources/xls.png") as ImageSource;
            }
            if (object.ReferenceEquals(this.BmpFileImage, null))
            {
                this.BmpFileImage = new ImageSourceConverter().ConvertFrom(@"pack://application:,,,/WpfCommonLib;component/Resources/bmp.png") as ImageSource;
            }
            if (object.ReferenceEquals(this.TiffFileImage, null))
            {
                this.TiffFileImage = new ImageSourceConverter().ConvertFrom(@"pack://application:,,,/WpfCommonLib;component/Resources/tiff.png") as ImageSource;
            }
            if (object.ReferenceEquals(this.WmfFileImage, null))
            {
                this.WmfFileImage = new ImageSourceConverter().ConvertFrom(@"pack://application:,,,/WpfCommonLib;component/Resources/wmf-emf.png") as ImageSource;
            }
            if (object.ReferenceEquals(this.XbdFileImage, null))
            {
                // The last three icons come from 24px resource files, unlike the others here.
                this.XbdFileImage = new ImageSourceConverter().ConvertFrom(@"pack://application:,,,/WpfCommonLib;component/Resources/xbd_24px.png") as ImageSource;
            }
            if (object.ReferenceEquals(this.XctFileImage, null))
            {
                this.XctFileImage = new ImageSourceConverter().ConvertFrom(@"pack://application:,,,/WpfCommonLib;component/Resources/xct_24px.png") as ImageSource;
            }
            if (object.ReferenceEquals(this.XdwFileImage, null))
            {
                this.XdwFileImage = new ImageSourceConverter().ConvertFrom(@"pack://application:,,,/WpfCommonLib;component/Resources/xdw_24px.png") as ImageSource;
            }

            // Null or empty ext returns the default icon, so the ToLower calls below only run on a
            // real value.
            if (string.IsNullOrEmpty(ext))
            {
                // Same image as the final fallback at the end of the method.
                return this.DefaultFileImage;
            }
            // Each comparison lower-cases ext, so ".ZIP" and ".Zip" match. The dot is required, so
            // "zip" without it falls through to the default.
            if (ext.ToLower() == ".zip")
            {
                return this.ZipFileImage;
            }
            if (ext.ToLower() == ".gif")
            {
                return this.GifFileImage;
            }
            // .xml is grouped with the HTML extensions and gets the same icon.
            if (ext.ToLower() == ".html" || ext.ToLower() == ".shtml" || ext.ToLower() == ".htm" || ext.ToLower() == ".phtml" || ext.ToLower() == ".xml")
            {
                return this.HtmlFileImage;
            }
            // .jps and .jpe also map to the JPEG icon.
            if (ext.ToLower() == ".jpg" || ext.ToLower() == ".jpeg" || ext.ToLower() == ".jps" || ext.ToLower() == ".jpe")
            {
                return this.JpegFileImage;
            }
            if (ext.ToLower() == ".pdf")
            {
                return this.PdfFileImage;
            }
            if (ext.ToLower() == ".png")
            {
                return this.PngFileImage;
            }
            // Both old and new presentation extensions map to one icon, and the .doc and .xls
            // checks below follow the same two-extension pattern.
            if (ext.ToLower() == ".ppt" || ext.ToLower() == ".pptx")
            {
                return this.PptFileImage;
            }
            // For example, ".LOG" lower-cases to ".log" and returns the text icon.
            if (ext.ToLower() == ".txt" || ext.ToLower() == ".csv" || ext.ToLower() == ".log")
            {
                return this.TxtFileImage;
            }
            if (ext.ToLower() == ".doc" || ext.ToLower() == ".docx")
            {
                return this.DocFileImage;
            }
            if (ext.ToLower() == ".xls" || ext.ToLower() == ".xlsx")
            {
                return this.XlsFileImage;
            }
            // Both metafile extensions share the single wmf-emf icon.
            if (ext.ToLower() == ".wmf" || ext.ToLower() == ".emf")
            {
                return this.WmfFileImage;
            }
            // Both spellings of the TIFF extension are accepted.
            if (ext.ToLower() == ".tiff" || ext.ToLower() == ".tif")
            {
                return this.TiffFileImage;
            }
            if (ext.ToLower() == ".bmp")
            {
                return this.BmpFileImage;
            }
            if (ext.ToLower() == ".xbd")
            {
                return this.XbdFileImage;
            }
            if (ext.ToLower() == ".xct")
            {
                return this.XctFileImage;
            }
            // The last explicit check. Anything not listed above, such as ".7z" or ".mp4", falls
            // through.
            if (ext.ToLower() == ".xdw")
            {
                return this.XdwFileImage;
            }

            // Unknown extensions return the same default image as empty input.
            return this.DefaultFileImage;
        }

        #endregion

        #region 共有初期化関連（WinApi）

        /// <summary>
        /// FILEZEN存在確認／なければ存在証明用PIDをセットして返す
        /// </summary>
        /// <returns></returns>
        public bool SetFileZenMemory()
        {
            // Claims a process-wide marker in FileZenStore that holds this process's PID. The
            // method returns true only when this call stores the PID. It returns false when the
            // store is unset, another running process owns the marker, the stored text is not a
            // number, or a claim attempt fails.
            if (FileZenStore != null)
            {
                // Read returns the store state and its text. When set, the text is the owner's PID
                // as a decimal string, as written by the TrySet calls in this method.
                var (state, data) = FileZenStore.Read();
                // An empty store means no owner yet, so this process tries to write its own PID.
                if (state == SharedTextStore.SharedState.Empty)
                {
                    // TrySet can fail even though the store read as Empty, which happens when
                    // another process sets it between Read and TrySet. The store is then read
                    // again so that the pid in data can be checked.
                    if (FileZenStore.TrySet(Process.GetCurrentProcess().Id.ToString()))
                    {
                        // The write succeeded, so this process is now the owner.
                        return true;
                    }
                    // 他プロセスが先にセットした場合は読み直す
                    (state, data) = FileZenStore.Read();
                }
                // State is checked again because a lost TrySet race re-reads the store above. If
                // the re-read still shows Empty, the method ends with false.
                if (state != SharedTextStore.SharedState.Empty)
                {
                    // 値があれば再確認
                    if (int.TryParse(data, out var pid))
                    {
                        // GetProcessById throws when no running process has that id, and the catch
                        // below treats that as a leftover entry.
                        try
                        {
                            // If the stored PID is this process's own id, the lookup succeeds and
                            // the method returns false. A second call in the owning process
                            // therefore does not report ownership again.
                            var aliveCheck = Process.GetProcessById(pid);
                            // Any running process with that id counts, whatever program it is.
                            if (aliveCheck != null)
                            {
                                // 存在していた場合はそのまま
                                return false;
                            }
                        }
                        catch
                        {
                            // 例外になったら事故でストアが生き残っていたと判断
                            // クリアして自身をセット
                            if (FileZenStore.TryClear())
                            {
                                // After the stale PID is cleared, the store is claimed with this
                                // process's PID. If TryClear or this TrySet fails, the method
                                // falls through to false.
                                if (FileZenStore.TrySet(Process.GetCurrentProcess().Id.ToString()))
                                {
                                    // Ownership has been taken over from a process that is no
                                    // longer running.
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            // Reached when the store is null, the stored text is not an integer, the owner is
            // alive, or a takeover attempt failed.
            return false;
        }

        /// <summary>
        /// 全体セキュア無効化フラグを共有し、有効となる値を返す
        /// </summary>
        /// <param name="disableSecure">自身の無効化フラグ</param>
        /// <returns>共有されている無効化フラグ</returns>
        public bool SetDisableSecureMemory(bool disableSecure)
        {
            // Without a DisableSecureStore, the caller's own flag is returned unchanged at the
            // end.
            if (DisableSecureStore != null)
            {
                // The first process to write decides the shared value, and later processes adopt
                // it whatever flag they pass in.
                var (state, data) = DisableSecureStore.Read();
                // An empty store means no process has published a value yet.
                if (state == SharedTextStore.SharedState.Empty)
                {
                    // The flag is stored as bool.ToString(), which gives "True" or "False".
                    if (DisableSecureStore.TrySet(disableSecure.ToString()))
                    {
                        // This process set the shared value, so the effective value equals its own
                        // flag.
                        return disableSecure;
                    }
                    // 他プロセスが先にセットした場合は読み直す
                    (state, data) = DisableSecureStore.Read();
                }
                // bool.TryParse accepts "True" and "False" in any case. For example, one process
                // passes true and stores "True"; a second process passing false then reads "True"
                // and gets true.
                if (bool.TryParse(data, out var storedValue))
                {
                    // The shared value overrides the caller's flag.
                    return storedValue;
                }
            }
            // Fallback when the store is null or its text does not parse, for instance when the
            // re-read after a failed TrySet finds nothing usable.
            return disableSecure;
        }

        /// <summary>フォーム認証用EXE間共有メモリ名定義。</summary>
        public static string FORMAUTH_STORE = "SSBII.FORMAUTH";

        /// <summary>FileZen用EXE間共有メモリ名定義。</summary>
        public static string FILEZEN_STORE = "SSBII.FILEZEN";

        /// <summary>全体セキュア無効化用EXE間共有メモリ名定義。</summary>
        public static string DISABLE_SECURE_STORE = "SSBII.DISABLE_SECURE";


        /// <summary>固定AES暗号キー。</summary>
        public static string FIXED_KEY = "FIXED_KEY_PLACEHOLDER";

        /// <summary>フォーム認証用EXE間共有メモリサイズ定義。5MB固定で。</summary>
        public static int FORMAUTH_STORE_SIZE = 5242880;

        /// <summary>自プロセスID</summary>
        public static readonly uint MyPid = (uint)Process.GetCurrentProcess().Id;

        /// <summary>プロセス名取得</summary>
        public static readonly string MyProcName = Process.GetCurrentProcess().MainModule.FileName;
        #endregion

        #region 接続対象のブラウザプロセス
        /// <summary>
        /// 接続可能ブラウザ種別
        /// </summary>
        public static readonly string BrType = "SSB";
        #endregion

    } // class
} // namespace
