/*
 * Base control for one tab's hosted app. It holds the navigation, certificate and SSO state that
 * the containing window reads, and the constructor sets the starting values. The navigation and
 * query methods are virtual placeholders that do nothing or return false or an empty string, so a
 * subclass overrides only what its app supports. Every instance shares one settings singleton.
 */
using WpfCommonLib;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace SecureBrowserUserControl
{
    public class AppContainerBase : UserControl
    {
        /// <summary>
        /// マッピング タブ No プロパティ（読み書き）
        /// 描画対象としているタブページの番号を示します
        /// 0以上で参照対象タブページ内のInstanceNumberの値
        /// -1で終了時の最終アクティブタブを示す (IsCreateNonActive::true かつ AppTypeがAPP_LGWING以外で利用)
        /// </summary>
        public int MappingTabNo { get; set; }

        public Window ParentWindow { get; set; }

        public AppType AppTye { get; set; }

        public bool CanBack { get; set; }

        public bool CanForward { get; set; }

        public bool CanStop { get; set; }

        /// <summary>
        /// DefaultValue only informs designers and serializers and assigns nothing, so the real
        /// starting values come from the constructor.
        /// </summary>
        [DefaultValue(null)]
        public bool? IsTrustSite { get; set; }

        [DefaultValue(false)]
        public bool IsSecure { get; set; }

        [DefaultValue("")]
        public string CertInfoSiteName { get; set; }

        [DefaultValue("")]
        public string CertInfoIssureName { get; set; }

        /// <summary>
        /// ツールバーのURL欄が変更されたとき内容を一時的に格納
        /// GoBack/GoForward/UpdateButtonState等のContainerBase側からCanBack/CanForward状態判定に参照
        /// </summary>
        public string BackupUrlText { get; set; }

        /// <summary>
        /// Neither this nor SsoData is set in the constructor, so both start as null.
        /// </summary>
        public string uid { get; set; }

        /// <summary>
        /// SSO種別プロパティ
        /// </summary>
        public SSOData SsoData { get; set; }

        public bool IsCreateNonActive { get; set; }

        /// <summary>
        /// Not set in the constructor, so this starts as false.
        /// </summary>
        public bool PrepareClosing { get; set; }

        //シングルトンで共通の情報を格納しているクラスのインスタンスを取得する
        protected GrobalSettingInfo GrobalInfo = GrobalSettingInfo.GetInstance();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public AppContainerBase()
        {
            this.MappingTabNo = -1;
            this.ParentWindow = null;
            this.AppTye = AppType.APP_BLANK;
            this.CanBack = false;
            this.CanForward = false;
            this.CanStop = false;
            // Null is kept as a third state, separate from false, until trust is known.
            this.IsTrustSite = null;
            this.IsSecure = false;
            this.CertInfoSiteName = "";
            this.CertInfoIssureName = "";
            this.BackupUrlText = "";
            this.IsCreateNonActive = false;
        }

        /// <summary>
        /// デストラクタ
        /// </summary>
        ~AppContainerBase()
        {
            // On finalization only this object's references are dropped, and the shared singleton
            // itself is unchanged.
            this.ParentWindow = null; ;
            this.GrobalInfo = null;
        }

        /// <summary>
        /// Base navigation methods are empty, so callers can invoke them on any container without
        /// checking its type.
        /// </summary>
        public virtual void GoBack()
        {
        }

        public virtual void GoForward()
        {
        }

        public virtual void GoRefresh()
        {
        }

        public virtual void GoStop()
        {
        }

        public virtual void XButton1Click()
        {
        }

        public virtual void XButton2Click()
        {
        }

        public virtual void SetFocus()
        {
        }

        /// <summary>
        /// Callers that pass no argument get isDipose true.
        /// </summary>
        public virtual void CloseApp(bool isDipose = true)
        {
        }

        /// <summary>
        /// A container that does not override this never reports back or forward as possible.
        /// </summary>
        public virtual bool GetCanBack()
        {
            return false;
        }

        public virtual bool GetCanForward()
        {
            return false;
        }

        public virtual void NavigateUrl(string url)
        {
        }

        public virtual void NavigateUrlDirect(string url)
        {
        }

        /// <summary>
        /// Returns an empty string rather than null, so callers can use the result without a null
        /// check.
        /// </summary>
        public virtual string GetLocationUrl()
        {
            return "";
        }
    }
}
