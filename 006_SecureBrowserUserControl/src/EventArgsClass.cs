/*
 * Event argument types that carry tab, page, download, favicon, security, quick-access, encryption
 * and key data between browser controls and their listeners. Most are property bags filled by
 * their constructors. Some properties are left unset so the code that raises the event can fill
 * them in later, and a few are meant for handlers to write back into: retValue, Handled and the
 * WebView2 Deferral. Several types define finalizers that null out their reference properties.
 * GetFaviconCompletedEventArgs derives from RoutedEventArgs instead of EventArgs, so it can be
 * raised as a routed event.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace SecureBrowserUserControl
{
    // DownloadEvent情報を加工して送受信するクラス
    public class DownloadedEventArgs : EventArgs
    {
		/////////////////////////////////
		// プロパティ
		/////////////////////////////////
		public DownloadItemViewModel	Item { get; set; }
		/// <summary>
		/// Both constructors leave obj null; it gets a value only if a caller assigns one later.
		/// </summary>
		public object obj { get; set; }

		/////////////////////////////////
		// コンストラクタ
		/////////////////////////////////
		public DownloadedEventArgs()
        {
			obj = null;
			Item = null;
		}

		public DownloadedEventArgs( DownloadItemViewModel item )
		{
			obj = null;
			Item = item;
		}
	}

	// WebpageLoadedEvent情報を加工して送受信するクラス
    public class WebpageLoadedEventArgs : EventArgs
    {
		/////////////////////////////////
		// プロパティ
		/////////////////////////////////
		public	string			PageTitle { get; set; }
		public	string			PageUrl   { get; set; }
		public	BitmapImage		Favicon   { get; set; }
		/// <summary>
		/// The constructor never sets EventFireUrl, so it stays null until it is assigned.
		/// </summary>
		public	int				TabNo     { get; set; }
		public	bool			IsTopFrame { get; set; }
		public	System.Uri		EventFireUrl { get; set; }

		/////////////////////////////////
		// コンストラクタ
		/////////////////////////////////
		public WebpageLoadedEventArgs( string title , string url , BitmapImage img , int no , bool isTop )
		{
			PageTitle = title;
			PageUrl   = url;
			Favicon   = img;
			TabNo     = no;
			IsTopFrame= isTop;
		}
		/// <summary>
		/// The finalizer drops the string, image and Uri references when the garbage collector
		/// finalizes the instance.
		/// </summary>
		~WebpageLoadedEventArgs()
		{
			PageTitle = null;
			PageUrl   = null;
			Favicon   = null;
			EventFireUrl = null;
		}
	}

	// StatusText の加工データを送受信するクラス
    public class StatusTextChangedEventArgs : EventArgs
    {
		/////////////////////////////////
		// プロパティ
		/////////////////////////////////
		public string StatusText{ get; set; }
		/// <summary>
		/// The single-argument constructor sets this to -1 for text that belongs to no tab.
		/// </summary>
		public int TabNo{ get; set; }

		/////////////////////////////////
		// コンストラクタ
		/////////////////////////////////
		public StatusTextChangedEventArgs( string text , int no )
		{
			StatusText = text;
			TabNo      = no;
		}

		/// <summary>
		/// For text that belongs to no tab: TabNo is -1.
		/// </summary>
		public StatusTextChangedEventArgs( string text ) : this( text , -1 )
		{
		}

		~StatusTextChangedEventArgs()
		{
			StatusText = null;
		}
	}

	// 新規タブオープン・ショートカットの加工データを送受信するクラス
	public class OpenNewTabEventArgs : EventArgs
    {
		/////////////////////////////////
		// プロパティ
		/////////////////////////////////
		public string	Url     { get; set; }
		/// <summary>
		/// App stays null except when the constructor that takes an app object is used.
		/// </summary>
		public object	App		{ get; set; }
		public AppType	AppType	{ get; set; }
		public bool		IsActive{ get; set; }
		/// <summary>
		/// Every constructor sets IaPdf to false; only later assignment changes it.
		/// </summary>
		public bool		IaPdf	{ get; set; }
		/// <summary>
		/// Every constructor sets Source to an empty string rather than null.
		/// </summary>
		public string	Source	{ get; set; }
		public bool		IsUserAction { get; set; }      //20220805 add
		/// <summary>
		/// DefaultValue is metadata for designers and serializers only; the false value actually
		/// comes from the property initializer.
		/// </summary>
		[System.ComponentModel.DefaultValue(false)]
		public bool		IsCreatedByNewWindowEvent { get; set; } =false; //20221007 add
		[System.ComponentModel.DefaultValue(false)]
		public bool		ShowSameBrowser { get; set; } = false; //20221213 add
		/// <summary>
		/// No constructor sets Deferral or Args; they hold the WebView2 deferral and new-window
		/// request arguments only when a caller assigns them.
		/// </summary>
		public Microsoft.Web.WebView2.Core.CoreWebView2Deferral Deferral { get; set; }
		public Microsoft.Web.WebView2.Core.CoreWebView2NewWindowRequestedEventArgs Args { get; set; }

		/////////////////////////////////
		// コンストラクタ
		/////////////////////////////////
		public OpenNewTabEventArgs(AppType type , string url )
		{
			// This constructor opens the tab active and marks it as not coming from a user action.
			AppType = type;
			Url		= url;
			App		= null;
			IsActive= true;
			IaPdf	= false;
			Source  = "";
			IsUserAction = false;
		}

		/// <summary>
		/// isUserAct is optional and defaults to false, so a three-argument call is not treated as
		/// a user action.
		/// </summary>
		public OpenNewTabEventArgs( AppType type , string url , bool isAct , bool isUserAct= false )
		{
			AppType = type;
			Url		= url;
			App		= null;
			IsActive= isAct;
			IaPdf	= false;
			Source  = "";
			IsUserAction = isUserAct;
		}

		/// <summary>
		/// Same defaults as the first constructor, but App is set to the given object.
		/// </summary>
		public OpenNewTabEventArgs(AppType type , string url , object app )
		{
			AppType = type;
			Url		= url;
			App		= app;
			IsActive= true;
			IaPdf	= false;
			Source  = "";
			IsUserAction = false;
		}

		~OpenNewTabEventArgs()
        {
			Url = null;
			App = null;
		}
    }

	// WebpageLoadingEvent情報を加工して送受信するクラス
	public class WebpageLoadingEventArgs : EventArgs
    {
		/////////////////////////////////
		// プロパティ
		/////////////////////////////////
		public	string			PageUrl   { get; set; }
		/// <summary>
		/// Number of the tab whose page is loading.
		/// </summary>
		public	int				TabNo     { get; set; }

		/////////////////////////////////
		// コンストラクタ
		/////////////////////////////////
		public WebpageLoadingEventArgs( string url , int no )
		{
			PageUrl   = url;
			TabNo     = no;
		}
		~WebpageLoadingEventArgs()
		{
			PageUrl   = null;
		}
	}

	// WebpageEvent情報を加工して送受信するクラス
	public class WebpageEventArgs : EventArgs
	{
		/////////////////////////////////
		// プロパティ
		/////////////////////////////////
		public	string			PageUrl   { get; set; }
		public	int				TabNo     { get; set; }
		public bool				IsShortCut { get; set; }
		/// <summary>
		/// IsDlClose and IsProcessFailed both start false and are set only after construction.
		/// </summary>
		public bool				IsDlClose { get; set; }
		public bool				IsProcessFailed { get; set; }

		/////////////////////////////////
		// コンストラクタ
		/////////////////////////////////
		public WebpageEventArgs( string url , int no , bool isShortCut=false )
		{
			PageUrl   = url;
			TabNo     = no;
			IsShortCut= isShortCut;
			IsDlClose= false;
			IsProcessFailed= false;
		}

		~WebpageEventArgs()
		{
			PageUrl   = null;
		}
	}

	// 前タブ・次タブの加工データを送受信するクラス
	public class ChangeTabEventArgs : EventArgs
    {
		/////////////////////////////////
		// プロパティ
		/////////////////////////////////
		public bool IsForward
		{
			// Chooses the direction of the tab switch; the constructor sets it.
			get;set;
		}
		/////////////////////////////////
		// コンストラクタ
		/////////////////////////////////
		public ChangeTabEventArgs(bool isForward )
		{
			IsForward = isForward;
		}
    }

	// Favicon取得完了情報を加工して送受信するクラス
	public class GetFaviconCompletedEventArgs : RoutedEventArgs
    {
		/////////////////////////////////
		// プロパティ
		/////////////////////////////////
		public	string			PageTitle { get; set; }
		public	string			PageUrl   { get; set; }
		public	BitmapImage		Favicon   { get; set; }
		public	int				TabNo     { get; set; }

		/////////////////////////////////
		// コンストラクタ
		/////////////////////////////////
		public GetFaviconCompletedEventArgs( RoutedEvent eve , string title , string url , BitmapImage img , int no )
        {
			// RoutedEvent is set here because UIElement.RaiseEvent throws if it is missing.
			RoutedEvent = eve;
			PageTitle = title;
			PageUrl   = url;
			Favicon   = img;
			TabNo     = no;
		}
		~GetFaviconCompletedEventArgs()
		{
			Favicon = null;
			PageTitle = null;
			PageUrl   = null;
		}
	}

	// セキュリティアラートを加工して送受信するクラス
	public class SecurityProblemEventArgs : EventArgs
    {
		/////////////////////////////////
		// プロパティ
		/////////////////////////////////
		public int Problem { get; set; }
		/// <summary>
		/// retValue starts at 1 and is settable, so a handler can pass a value back to the code
		/// that raised the event.
		/// </summary>
		public int retValue { get; set; }
        //20220219 ADD S
        public string Url { get; set; }
        //20220219 ADD E

		/////////////////////////////////
		// コンストラクタ
		/////////////////////////////////
		public SecurityProblemEventArgs(int problem)
        {
			// Url is not set by the constructor and stays null until it is assigned.
			Problem = problem;
			retValue = 1;
        }
    }

	/// <summary>
	/// よくある検索のショートカットをダブルクリックしたイベント拡張クラス
	/// </summary>
	public class QuickAccessExecEventArgs : EventArgs
    {
        /// <summary>
        /// よくある検索URL
        /// </summary>
        public string Url
        {
            get;set;
        }

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public QuickAccessExecEventArgs()
        {
            // The default constructor uses an empty string, so Url is never null unless null is
            // assigned.
            Url = "";
        }

        /// <summary>
        /// URLを指定するコンストラクタ
        /// </summary>
        public QuickAccessExecEventArgs(string url)
        {
            Url = url;
        }
    }

	/// <summary>
	/// よくある検索の並べ替えイベント拡張クラス
	/// </summary>
	public class QuickAccessDropCompleteEventArgs : EventArgs
    {
		/// <summary>
		/// Drag開始Index
		/// </summary>
		public int StartIndex
        {
			get; set;
        }

		/// <summary>
		/// Drop end Index
		/// </summary>
		public int EndIndex
        {
			get; set;
        }
        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public QuickAccessDropCompleteEventArgs()
        {
			// The default constructor sets both indexes to 0.
			StartIndex = 0;
			EndIndex=0;
        }

        /// <summary>
        /// 開始・終了Indexを指定するコンストラクタ
        /// </summary>
        public QuickAccessDropCompleteEventArgs(int st , int ed)
        {
			// st is the index where the drag started and ed is the index where it was dropped.
			StartIndex = st;
			EndIndex   = ed;
        }
    }


	/// <summary>
	/// 暗号化レベルの変化を検出するイベント拡張クラス
	/// </summary>
	public class EncryptionLevelChangedEventArgs : EventArgs
    {
		/// <summary>
		/// 現在の暗号化のレベル
		/// </summary>
		public System.Windows.Forms.WebBrowserEncryptionLevel Level { get; set; }

		/// <summary>
        /// ステータス取得有効時True
        /// </summary>
        public bool GetState { get; set; }

		/// <summary>
		/// 対象URL
		/// </summary>
		public System.Uri Url
		{
			get;set;
		}

		/// <summary>
		/// デフォルトコンストラクタ
		/// </summary>
		public EncryptionLevelChangedEventArgs(System.Windows.Forms.WebBrowserEncryptionLevel lv , bool state)
        {
			// Url is left null here and must be assigned separately.
			Level = lv;
			GetState = state;
        }
	}



	/// <summary>
	/// 各コントロールで制御すべきと決めたキー操作のイベント
	/// </summary>
	public class BrowserKeyEventArgs : EventArgs
	{
		/// <summary>
		///  押下されたキー
		/// </summary>
		public System.Windows.Forms.Keys Key
		{
			get; set;
		}

		/// <summary>
		/// そのキーが利用されたかをセットするプロパティ
		/// </summary>
		public bool Handled
		{
			get; set;
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="key">キー</param>
		public BrowserKeyEventArgs(System.Windows.Forms.Keys key)
		{
			Key = key;
			// Handled starts false; a handler sets it true to mark the key as consumed.
			Handled = false;
		}
	}
}
