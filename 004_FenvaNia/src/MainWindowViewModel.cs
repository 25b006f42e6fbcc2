/*
 * Sets up the main browser window when a connection starts. It reads window-message ids from the
 * tray plugin, picks a per-connection folder under GrobalInfo.SsgDirPath, creates its favicon,
 * touch icon, QuickAccess2 and WebView2 subfolders, and stores their paths in GrobalInfo. Then it
 * reads proxy info, creates the first browser, and may run a Mars login/logout exchange. History
 * loads on a background task under HistoryLockObj. Bookmarks and quick access are built from
 * server user data, local files or policy defaults. On failure, several GrobalInfo flags are
 * switched off, and the bookmark bar step at the end reads them.
 */
using Dragablz;
using Microsoft.Web.WebView2.Core;
using JalraRia;
using SecureBrowserUserControl;
using FenvaNia.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.Eventing.Reader;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace FenvaNia
{
	public partial class MainWindowViewModel : WpfCommonLib.ViewModelBase, IRequestTabStateChangeViewModel, IRequestControlFocusViewModel, IRequestLocationChangedViewModel, IRequestStatusTextChangedViewModel, IRequestSecurityStateChangeViewModel
	{
		#region ~SetInitInfo
		/// <summary>
		/// Reads SsgConfigDataList, ServerAlias, IsUseUserAuth, AuthFormEnabled and the
		/// m_DefaultPolicy/m_PrivatePolicy objects as they stand when called. Writes paths and
		/// feature flags into GrobalInfo that the rest of the method, and CreateHook after it,
		/// depend on.
		/// </summary>
		public void SetInitInfo()
		{
			// 接続SSG情報
			var seletedConfig = SsgConfigDataList.FirstOrDefault(p => p.IsSelected);
			// メッセージ
			try
			{
				// Only ids greater than zero replace WM_USER_PARAM_OUTPUT, WM_USER_EXIT and
				// WM_SSG_CHANGED, so a zero from the plugin keeps the value already held. Ids are
				// logged in hex, e.g. 1025 is written as 401.
				var messageInfo = WpfCommonLib.TrayPluginWrapper.GetMessageId();
				logger.WriteInfoLog("ExitCommandMessage:{0}", messageInfo.ExitCommandMessage.ToString("X"));
				logger.WriteInfoLog("ParamOutputCommandMessage:{0}", messageInfo.ParamOutputCommandMessage.ToString("X"));
				logger.WriteInfoLog("SSGChangedCommandMessage:{0}", messageInfo.SSGChangedCommandMessage.ToString("X"));
				if (messageInfo.ParamOutputCommandMessage > 0)
				{
					WM_USER_PARAM_OUTPUT = messageInfo.ParamOutputCommandMessage;
				}
				if (messageInfo.ExitCommandMessage > 0)
				{
					WM_USER_EXIT = messageInfo.ExitCommandMessage;
				}
				if (messageInfo.SSGChangedCommandMessage > 0)
				{
					WM_SSG_CHANGED = messageInfo.SSGChangedCommandMessage;
				}
			}
			catch (Exception ex1)
			{
				// A failed lookup is only logged; startup continues with the message ids already
				// held.
				logger.WriteErrorLog(ex1.Message);
				logger.WriteErrorLog(ex1.StackTrace);
			}

			// The user info service is switched off when none of its uses applies: private
			// bookmarks are off, quick access is not editable or PageNewTab is 0, and form auth is
			// off. Because this runs first, the whole server user-data branch further down is
			// skipped in that case.
			if (!GrobalInfo.AllowPrivateBookmark && (!GrobalInfo.AllowEditQuickAccess || GrobalInfo.PageNewTab == 0) && !AuthFormEnabled)
			{
				GrobalInfo.UserInfoServiceEnabled = false;
			}

			// Without a configured folder name, the server alias is used with the characters
			// listed in InvalidFileCharDic replaced, so it can serve as a folder name.
			if (string.IsNullOrEmpty(seletedConfig.DirectoryName))
			{
				ConnectSsgDirPath = Path.Combine(GrobalInfo.SsgDirPath, WpfCommonLib.SysUtil.ReplaceChars(ServerAlias, GrobalInfo.InvalidFileCharDic));
			}
			else
			{
				ConnectSsgDirPath = Path.Combine(GrobalInfo.SsgDirPath, seletedConfig.DirectoryName);
			}
			if (!Directory.Exists(ConnectSsgDirPath))
			{
				Directory.CreateDirectory(ConnectSsgDirPath);
			}

			// Faviconフォルダ
			string faviconDirPath = Path.Combine(ConnectSsgDirPath, Settings.Default.FaviconDir);
			// Each subfolder is created if missing and its full path is published on GrobalInfo,
			// so other code finds it without recomputing it.
			if (!Directory.Exists(faviconDirPath))
			{
				Directory.CreateDirectory(faviconDirPath);
			}
			GrobalInfo.FaviconDirPath = faviconDirPath;

			// TouchIconフォルダ
			string touchIconDirPath = System.IO.Path.Combine(ConnectSsgDirPath, Settings.Default.TouchIconDir);
			if (!Directory.Exists(touchIconDirPath))
			{
				Directory.CreateDirectory(touchIconDirPath);
			}
			GrobalInfo.TouchIconDirPath = touchIconDirPath;

			// QuickAccessフォルダ
			string quickAccessDirPath = System.IO.Path.Combine(ConnectSsgDirPath, "QuickAccess2");
			if (!Directory.Exists(quickAccessDirPath))
			{
				Directory.CreateDirectory(quickAccessDirPath);
			}
			GrobalInfo.QuickAccessDirPath = quickAccessDirPath;

			// WebView2フォルダ
			string webview2DirPath = "";
			bool isNewWebview2Dir = false;
			// With user auth, each user gets a WebView2 profile of their own:
			// ConnectSsgDirPath\SSB<sanitized UserId>\webview2. If building that path throws, the
			// shared ConnectSsgDirPath\webview2 folder is used instead.
			if (IsUseUserAuth)
			{
				try
				{
					webview2DirPath = System.IO.Path.Combine(ConnectSsgDirPath, "SSB" + WpfCommonLib.SysUtil.ReplaceChars(GrobalInfo.UserId, GrobalInfo.InvalidFileCharDic), "webview2");
				}
				catch (Exception ex2)
				{
					logger.WriteErrorLog(ex2.Message);
					logger.WriteErrorLog(ex2.StackTrace);
					webview2DirPath = System.IO.Path.Combine(ConnectSsgDirPath, "webview2");
				}
			}
			else
			{
				webview2DirPath = System.IO.Path.Combine(ConnectSsgDirPath, "webview2");
			}
			// isNewWebview2Dir is true only when the WebView2 folder did not exist yet and is
			// created here. That blocks the old history copy further down, so a new folder starts
			// with no copied history.
			if (!Directory.Exists(webview2DirPath))
			{
				isNewWebview2Dir = true;
				Directory.CreateDirectory(webview2DirPath);
				logger.WriteInfoLog("Create SSG user dir.[{0}]", webview2DirPath);
			}

			GrobalInfo.Webview2DirPath = webview2DirPath;

			// Quick access folders and data are only prepared when the new tab page mode is 1;
			// every later quick access step checks the same value.
			if (GrobalInfo.PageNewTab == 1)
			{
				// クイックアクセス
				CreateQuickAccess();
			}

			// The proxy flags are set before ReadSecureProxyInfo and before the first browser is
			// created, so both run with the proxy turned on.
			IsSecureProxyLogin = true;
			// プロキシ設定
			GrobalInfo.IsUseProxy = true;
			ReadSecureProxyInfo();

			// メインWebBrowserの生成
			logger.WriteInfoLog("CreateMasterBrowser START");
			// Any startup placeholder tab is removed first, so the browser created next becomes
			// the first real tab.
			RemoveStartupPlaceholderTabIfNeeded();
			CreateFirstBrowser();
			logger.WriteInfoLog("CreateMasterBrowser END");

			//unload login mars user
			if (IsUseUserAuth && GrobalInfo.m_MarsPort > 0)
			{
				string id = "";
				// Pass data is fetched only when the Mars login returned a non-empty id and
				// IsSmartOnAuthSuccess is set. GetSmartOnPassData runs before PostMarsLogout.
				id = PostMarsLoginData(false);
				if (!string.IsNullOrEmpty(id) && IsSmartOnAuthSuccess)
				{
					GetSmartOnPassData();//get smart on pass data
					PostMarsLogout();
				}
			}
			// The bookmark and quick access files sit in the connection folder. The current
			// history file sits in the WebView2 folder, so it is per user under user auth. The old
			// history file stays at connection level.
			LocalBookmarkFilePath = System.IO.Path.Combine(ConnectSsgDirPath, Settings.Default.LocalBoomakFileName);
			string oldHistoryFilePath = System.IO.Path.Combine(ConnectSsgDirPath, Settings.Default.HistoryFileName);
			HistoryFilePath = System.IO.Path.Combine(webview2DirPath, Settings.Default.HistoryFileName);
			QuickAccessDataFilePath = System.IO.Path.Combine(ConnectSsgDirPath, Settings.Default.QuickAccessDataFileName);
			// Copies the service flag as it is now; the failure branch further down sets
			// AllowUserData back to false.
			AllowUserData = GrobalInfo.UserInfoServiceEnabled;

			#region 履歴データ

			#region 古い履歴ファイルがあれば削除
			if (File.Exists(oldHistoryFilePath))
			{
				try
				{
					FileInfo finfo = new FileInfo(oldHistoryFilePath);
					// 3ヶ月以上
					if ((DateTime.Now - finfo.LastWriteTime).Days > 90)
					{
						File.Delete(oldHistoryFilePath);
						logger.WriteInfoLog("Delete old history file.");
					}
				}
				catch (Exception ex)
				{
					logger.WriteErrorLog(ex.Message);
					logger.WriteErrorLog(ex.StackTrace);
				}
			}
			#endregion

			#region 旧履歴ファイルから履歴ファイル作成
			if (GrobalInfo.AllowSaveBrowsingData)
			{
				bool existHistoryFile = File.Exists(HistoryFilePath);
				bool existOldHistoryFile = File.Exists(oldHistoryFilePath);
				// The old file is copied only when the WebView2 folder already existed, the new
				// history file is missing and the old one is present.
				if (!isNewWebview2Dir && !existHistoryFile && existOldHistoryFile)
				{
					logger.WriteInfoLog("Copy old HistoryFile.[{0}][{1}][{2}]", isNewWebview2Dir, existHistoryFile, existOldHistoryFile);
					File.Copy(oldHistoryFilePath, HistoryFilePath);
				}
			}
			#endregion

			// History loads on a thread-pool task so startup does not wait for it. HistoryLockObj
			// serializes access to the history file with other code that takes the same lock.
			Task.Run(delegate
			{
				ObservableCollection<WpfCommonLib.TreeDataViewModel> historyData;
				try
				{
					lock (HistoryLockObj)
					{
						if (GrobalInfo.AllowSaveBrowsingData)
						{
							historyData = CreateHistoryData();
							try
							{
								// Keeps entries viewed within the last 90 whole days. If any
								// ViewDate is null, .Value throws while the new collection is
								// built; the catch then leaves historyData as the full, untrimmed
								// list.
								var data = historyData.Where(p => (DateTime.Now - p.ViewDate).Value.Days <= 90);
								if (data != null)
								{
									historyData = new ObservableCollection<WpfCommonLib.TreeDataViewModel>(data);
								}
							}
							catch (Exception ex2)
							{
								logger.WriteErrorLog(ex2.Message);
								logger.WriteErrorLog(ex2.StackTrace);
							}
						}
						else
						{
							// With saving turned off, the file is deleted before CreateHistoryData
							// runs, so the collection is built after the file is gone.
							DeleteHistoryFile();
							historyData = CreateHistoryData();
						}
					}
					// The backing field is assigned on the UI thread through the dispatcher,
					// because the collection is bound to the view.
					App.Current.Dispatcher.Invoke(delegate
					{
						_HistoryData = historyData;
					});

					// Saving runs after the lock is released and only when browsing data may be
					// kept.
					if (GrobalInfo.AllowSaveBrowsingData)
					{
						SaveHistory();
					}
				}
				catch (Exception ex)
				{
					logger.WriteErrorLog("History data create failed.");
					logger.WriteErrorLog(ex.Message);
					logger.WriteErrorLog(ex.StackTrace);
				}
			});

			#endregion

			//ローカルBookmark生成
			if (File.Exists(LocalBookmarkFilePath))
			{
				try
				{
					XmlDocument doc = new System.Xml.XmlDocument();
					doc.Load(LocalBookmarkFilePath);
					XmlNode root = doc.DocumentElement;
					// The root element's "update" attribute holds a 14-digit timestamp, year to
					// second (yyyyMMddHHmmss), parsed culture-independently. A missing or
					// unparsable value leaves BookmarkUpdatedate as it was, and any load error is
					// only logged.
					string updatedstr = ((XmlElement)root).GetAttribute("update");
					if (!string.IsNullOrEmpty(updatedstr))
					{
						DateTime retdt = DateTime.Now;
						if (DateTime.TryParseExact(updatedstr, "yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None, out retdt))
						{
							BookmarkUpdatedate = retdt;
						}
					}
				}
				catch (Exception ex3)
				{
					logger.WriteErrorLog("LoalBookmarkData read failed.");
					logger.WriteErrorLog(ex3.Message);
					logger.WriteErrorLog(ex3.StackTrace);
				}
			}

			bool isInitDataCreateRequired = false;
			if (GrobalInfo.UserInfoServiceEnabled)
			{
				bool isLocalDataExistBookmark = false;
				bool isLocalDataExistNewtab = false;
				//ユーザーデータ取得
				bool result = GetUserData();

				// In trace mode the user data, without the credential manager entries, is logged as
				// JSON that is compressed and then Base64-encoded, which keeps the log line short.
				if (GrobalInfo.IsTraceMode && m_UserDataTemp != null)
				{
					//取得したユーザーデータをログ出力
					try
					{
						// credmgr is detached only for the duration of serialization, and the
						// finally block puts it back even if WriteObject throws, so the object
						// used later still has its credential entries.
						using (var ms = new MemoryStream())
						{
							var json = new DataContractJsonSerializer(m_UserDataTemp.GetType());
							var credmgrTemp = m_UserDataTemp.credmgr;
							m_UserDataTemp.credmgr = null;
							try
							{
								json.WriteObject(ms, m_UserDataTemp);
							}
							finally
							{
								m_UserDataTemp.credmgr = credmgrTemp;
							}
							string jsondata = Encoding.UTF8.GetString(ms.ToArray());
							byte[] compByte = WpfCommonLib.SysUtil.CompressBytes(Encoding.UTF8.GetBytes(jsondata));
							string logdata = WpfCommonLib.SysUtil.EncodeBase64(compByte);

							logger.WriteInfoLog("User Data:{0}", logdata);
						}
					}
					catch (Exception ex4)
					{
						logger.WriteErrorLog(ex4.Message);
						logger.WriteErrorLog(ex4.StackTrace);
					}
				}

				// Three outcomes follow: success with data, failure (result false), and success
				// with no data (the last else).
				if (result && m_UserDataTemp != null)
				{
					// lastupdate is parsed with the current culture. There is no catch around this
					// call, so text it cannot read throws out of SetInitInfo.
					DateTime dt = DateTime.Parse(m_UserDataTemp.general.lastupdate);

					//どちらかがローカルの時はローカルデータで作成を行う。
					if (GrobalInfo.AllowPrivateBookmark)
					{
						//個人用ブックマークの場合取得
						if (System.IO.File.Exists(LocalBookmarkFilePath))
						{
							isLocalDataExistBookmark = true;
						}
					}
					if (GrobalInfo.PageNewTab == 1)
					{
						if (System.IO.File.Exists(QuickAccessDataFilePath))
						{
							isLocalDataExistNewtab = true;
						}
					}
					// A local bookmark file, when present, takes precedence over the server's
					// personal bookmarks.
					if (GrobalInfo.AllowPrivateBookmark)
					{
						if (!isLocalDataExistBookmark)
						{
							logger.WriteInfoLog("Set user data:bookmark");
							PersonalBookmarkData.Clear();
							if (m_AppList.Count > 0 || GrobalInfo.AllowPrivateBookmark)
							{
								// プライベート
								var privateRoot = CreateServerBookmarkData(m_UserDataTemp.personalbookmark, BookmarkKind.PRIVATE);
								// The private root holds the bar folder at index 0. An empty bar
								// gets one disabled "empty" node, so it shows 1 item instead of 0.
								PersonalBookmarkData.Add(privateRoot);

								// バー
								var barRoot = CreateServerBookmarkData(m_UserDataTemp.bookmarkbar, BookmarkKind.BAR);
								if (barRoot.Nodes.Count == 0)
								{
									// 空
									var emptyTreeData = new WpfCommonLib.TreeDataViewModel(Resources.miEmpty);
									emptyTreeData.IsEnabled = false;
									barRoot.Nodes.Add(emptyTreeData);
								}
								privateRoot.Nodes.Insert(0, barRoot);
							}
							else
							{
								VirCommonBkData = CreateServerBookmarkData(m_UserDataTemp.personalbookmark, BookmarkKind.PRIVATE);
								if (VirCommonBkData != null && VirCommonBkData.Nodes != null)
								{
									foreach (var node in VirCommonBkData.Nodes)
									{
										PersonalBookmarkData.Add(node);
									}

								}
							}
						}
						else
						{
							logger.WriteInfoLog("Set local file:bookmark");
							//ローカルのほうが優先
							var node = CreateLoalBookmarkData();
							PersonalBookmarkData.Add(node);
						}
					}

					if (GrobalInfo.PageNewTab == 1)
					{
						// Default quick access comes from the private policy if it has one, else
						// from the default policy, else from built-in init data. Sorting puts
						// items with an order first, ascending, then unordered ones: orders 3,
						// null, 1 become 1, 3, null.
						m_DefaultQaDataList = new WpfCommonLib.QuickAccessDataListClass();
						m_DefaultQaDataList.QuickAccessDataList = new List<WpfCommonLib.QuickAccessDataViewModel>();
						WpfCommonLib.SSGPolicy.Quickaccess.Item[] values = null;
						if (m_PrivatePolicy != null && m_PrivatePolicy.quickaccess != null)
						{
							logger.WriteInfoLog("Set private profile:default quickaccess");
							values = m_PrivatePolicy.quickaccess.item.OrderByDescending(p => p.order.HasValue).ThenBy(p => p.order).ToArray();
						}
						else if (m_DefaultPolicy != null && m_DefaultPolicy.quickaccess != null)
						{
							logger.WriteInfoLog("Set default profile:default quickaccess");
							values = m_DefaultPolicy.quickaccess.item.OrderByDescending(p => p.order.HasValue).ThenBy(p => p.order).ToArray();
						}
						if (values != null)
						{
							logger.WriteInfoLog("Set init:default quickaccess");
							SetPolicyQuickAccessData(values, m_DefaultQaDataList.QuickAccessDataList, false);
						}
						else
						{
							CreateQuickAccessInitData(m_DefaultQaDataList);
						}

						// Editable with no local file: server items, falling back to the defaults.
						// Editable with a local file: the file. Not editable: always the defaults.
						if (GrobalInfo.AllowEditQuickAccess)
						{
							if (!isLocalDataExistNewtab)
							{
								if (m_UserDataTemp.quickaccess != null && m_UserDataTemp.quickaccess.item != null)
								{
									logger.WriteInfoLog("Set user data:quickaccess");
									QaDataList.QuickAccessDataList.Clear();
									// Null items are dropped before sorting, so the ordering
									// lambdas never see a null.
									var userItem = m_UserDataTemp.quickaccess.item.Where(p => p != null).OrderByDescending(p => p.order.HasValue).ThenBy(p => p.order).ToArray();
									SetPolicyQuickAccessData(userItem, QaDataList.QuickAccessDataList, true);
								}
								else
								{
									logger.WriteInfoLog("Set default quickaccess");
									if (values != null)
									{
										SetPolicyQuickAccessData(values, QaDataList.QuickAccessDataList, true, true);
									}
									else
									{
										CreateQuickAccessInitData(QaDataList);
									}
								}
							}
							else
							{
								logger.WriteInfoLog("Set local file:quickaccess");
								QaDataList.QuickAccessDataList.Clear();
								ReadQuickAccessFile();
							}
						}
						else
						{
							logger.WriteInfoLog("Set default quickaccess");
							if (values != null)
							{
								SetPolicyQuickAccessData(values, QaDataList.QuickAccessDataList, true, true);
							}
							else
							{
								CreateQuickAccessInitData(QaDataList);
							}
						}
					}

					// Each credential item is flagged exactly once; the parallel iterations touch
					// separate objects.
					if (m_UserDataTemp.credmgr != null && m_UserDataTemp.credmgr.item != null)
					{
						m_SsoList = m_UserDataTemp.credmgr.item.ToList();
						Parallel.ForEach(m_SsoList, p =>
						{
							p.IsClientSsoData = true;
						});
					}

					// When any local file was used, user data is rebuilt locally and checked for
					// saving, with EditUserDataTime set from the server stamp. Example: lastupdate
					// 10:00 gives 09:00.
					if (isLocalDataExistBookmark || isLocalDataExistNewtab)
					{
						//ローカルファイルの書き出し日付を取得し、ユーザーデータの取得日と比較し問題なければ取得したユーザーデータを更新日時をチェックし保存する
						EditUserDataTime = dt.AddHours(-1);//編集日時はアイコン上書きしなくするために1時間前にしておく
						CreateUserData(EditUserDataTime);
						CheckSaveUserData(false, true, false, true);
					}
					else
					{
						//サーバからユーザーデータを取得したフラグ
						IsSuccessUpdateUserDataDuringLogin = true;
						// Otherwise the server copy is adopted as is. Form-auth state is refreshed
						// only when it carries credential items.
						m_UserData = m_UserDataTemp;
						EditUserDataTime = dt;
						if (m_UserData.credmgr != null && m_UserData.credmgr.item != null)
						{
							RefreshFormAuthState(true);
						}
					}
				}
				else if (!result)
				{
					//取得に失敗したら機能をOff
					logger.WriteWarnLog("Get Userdata faied. UserInfoServiceEnabled off AllowPrivateBookmark off AllowEditQuickAccess off");
					// A failed fetch turns off every user-data feature, including form auth, so
					// the bookmark bar step below is skipped. Quick access then comes only from
					// policy or built-in data.
					GrobalInfo.UserInfoServiceEnabled = false;
					GrobalInfo.AllowPrivateBookmark = false;
					GrobalInfo.AllowEditQuickAccess = false;
					AuthFormEnabled = false;
					AllowPersonalBookmark = false;
					AllowUserData = false;
					if (GrobalInfo.PageNewTab == 1)
					{
						if (m_DefaultPolicy.quickaccess == null && (m_PrivatePolicy == null || m_PrivatePolicy.quickaccess == null))
						{
							logger.WriteInfoLog("Set local file:quickaccess");
							m_DefaultQaDataList = new WpfCommonLib.QuickAccessDataListClass();
							m_DefaultQaDataList.QuickAccessDataList = new List<WpfCommonLib.QuickAccessDataViewModel>();
							CreateQuickAccessInitData(m_DefaultQaDataList);
							// QaDataList gets a new List holding the default items, so later adds
							// or removes on one list do not change the other.
							QaDataList.QuickAccessDataList = new List<WpfCommonLib.QuickAccessDataViewModel>(m_DefaultQaDataList.QuickAccessDataList);
						}
						else
						{
							WpfCommonLib.SSGPolicy.Quickaccess.Item[] values;
							// The private policy wins whenever it has quick access items;
							// otherwise the default policy is used.
							if (m_PrivatePolicy == null || m_PrivatePolicy.quickaccess == null)
							{
								logger.WriteInfoLog("Set default profile:quickaccess");
								values = m_DefaultPolicy.quickaccess.item.OrderByDescending(p => p.order.HasValue).ThenBy(p => p.order).ToArray();
							}
							else
							{
								logger.WriteInfoLog("Set private profile:quickaccess");
								values = m_PrivatePolicy.quickaccess.item.OrderByDescending(p => p.order.HasValue).ThenBy(p => p.order).ToArray();
							}
							m_DefaultQaDataList = new WpfCommonLib.QuickAccessDataListClass();
							m_DefaultQaDataList.QuickAccessDataList = new List<WpfCommonLib.QuickAccessDataViewModel>();
							SetPolicyQuickAccessData(values, m_DefaultQaDataList.QuickAccessDataList, false);
							SetPolicyQuickAccessData(values, QaDataList.QuickAccessDataList, true, true);
						}
					}
				}
				else
				{
					logger.WriteInfoLog("Get Userdata faied. empty");
					// The server answered with nothing, so local files are used. The flag makes
					// the end of the method upload initial data.
					isInitDataCreateRequired = true;

					//サーバから取得できない場合もローカルファイルを生成する
					if (GrobalInfo.AllowPrivateBookmark)
					{
						//個人用ブックマークの場合取得
						var node = CreateLoalBookmarkData();
						PersonalBookmarkData.Add(node);
					}

					if (GrobalInfo.PageNewTab == 1)
					{
						if (m_DefaultPolicy.quickaccess == null && (m_PrivatePolicy == null || m_PrivatePolicy.quickaccess == null))
						{
							logger.WriteInfoLog("Set local file:quickaccess");
							m_DefaultQaDataList = new WpfCommonLib.QuickAccessDataListClass();
							m_DefaultQaDataList.QuickAccessDataList = new List<WpfCommonLib.QuickAccessDataViewModel>();
							CreateQuickAccessInitData(m_DefaultQaDataList);
							// A local quick access file is used only when editing is allowed;
							// otherwise the defaults are copied in.
							if (System.IO.File.Exists(QuickAccessDataFilePath) && GrobalInfo.AllowEditQuickAccess)
							{
								ReadQuickAccessFile();
							}
							else
							{
								QaDataList.QuickAccessDataList = new List<WpfCommonLib.QuickAccessDataViewModel>(m_DefaultQaDataList.QuickAccessDataList);
							}
						}
						else
						{
							WpfCommonLib.SSGPolicy.Quickaccess.Item[] values;
							if (m_PrivatePolicy == null || m_PrivatePolicy.quickaccess == null)
							{
								logger.WriteInfoLog("Set default profile:quickaccess");
								values = m_DefaultPolicy.quickaccess.item.OrderByDescending(p => p.order.HasValue).ThenBy(p => p.order).ToArray();
							}
							else
							{
								logger.WriteInfoLog("Set private profile:quickaccess");
								values = m_PrivatePolicy.quickaccess.item.OrderByDescending(p => p.order.HasValue).ThenBy(p => p.order).ToArray();
							}
							m_DefaultQaDataList = new WpfCommonLib.QuickAccessDataListClass();
							m_DefaultQaDataList.QuickAccessDataList = new List<WpfCommonLib.QuickAccessDataViewModel>();
							SetPolicyQuickAccessData(values, m_DefaultQaDataList.QuickAccessDataList, false);
							if (System.IO.File.Exists(QuickAccessDataFilePath) && GrobalInfo.AllowEditQuickAccess)
							{
								ReadQuickAccessFile();
							}
							else
							{
								SetPolicyQuickAccessData(values, QaDataList.QuickAccessDataList, true, true);
							}
						}
					}
				}
			}
			else
			{
				// With the service off, a quick access file that could not be used (mode 0 or not
				// editable) is deleted.
				if (GrobalInfo.PageNewTab == 0 || !GrobalInfo.AllowEditQuickAccess)
				{
					if (System.IO.File.Exists(QuickAccessDataFilePath))
					{
						System.IO.File.Delete(QuickAccessDataFilePath);
					}
				}

				// ファイル存在チェック、削除は初めにやってしまう
				LocalBookmarkFilePath = System.IO.Path.Combine(ConnectSsgDirPath, Settings.Default.LocalBoomakFileName);
				// With private bookmarks allowed, the local file is loaded and written straight
				// back. Otherwise an existing file is only rewritten after
				// ClearQaPersonalBookmarkVisible, and only when it has child nodes.
				if (GrobalInfo.AllowPrivateBookmark)
				{
					//個人用ブックマークの場合取得
					var node = CreateLoalBookmarkData();
					PersonalBookmarkData.Add(node);
					SaveLocalBookmark();
				}
				else if (System.IO.File.Exists(LocalBookmarkFilePath))
				{
					if (GrobalInfo.PageNewTab == 0 || !GrobalInfo.AllowEditQuickAccess)
					{
						var node = CreateLoalBookmarkData();
						if (node != null && node.Nodes != null && node.Nodes.Count > 0)
						{
							ClearQaPersonalBookmarkVisible(node.Nodes);
							SaveLocalBookmark(node);
						}
					}
				}

				if (GrobalInfo.PageNewTab == 1)
				{
					// Unlike the server branches, a local quick access file read here is saved
					// back right away with SaveQuickAccessData.
					if (m_DefaultPolicy != null && m_DefaultPolicy.quickaccess == null && (m_PrivatePolicy == null || m_PrivatePolicy.quickaccess == null))
					{
						logger.WriteInfoLog("Set local file:quickaccess");
						m_DefaultQaDataList = new WpfCommonLib.QuickAccessDataListClass();
						m_DefaultQaDataList.QuickAccessDataList = new List<WpfCommonLib.QuickAccessDataViewModel>();
						CreateQuickAccessInitData(m_DefaultQaDataList);
						if (System.IO.File.Exists(QuickAccessDataFilePath) && GrobalInfo.AllowEditQuickAccess)
						{
							ReadQuickAccessFile();
							SaveQuickAccessData();
						}
						else
						{
							QaDataList.QuickAccessDataList = new List<WpfCommonLib.QuickAccessDataViewModel>(m_DefaultQaDataList.QuickAccessDataList);
						}
					}
					else
					{
						WpfCommonLib.SSGPolicy.Quickaccess.Item[] values;
						if (m_PrivatePolicy == null || m_PrivatePolicy.quickaccess == null)
						{
							logger.WriteInfoLog("Set default profile:quickaccess");
							values = m_DefaultPolicy.quickaccess.item.OrderByDescending(p => p.order.HasValue).ThenBy(p => p.order).ToArray();
						}
						else
						{
							logger.WriteInfoLog("Set private profile:quickaccess");
							values = m_PrivatePolicy.quickaccess.item.OrderByDescending(p => p.order.HasValue).ThenBy(p => p.order).ToArray();
						}
						m_DefaultQaDataList = new WpfCommonLib.QuickAccessDataListClass();
						m_DefaultQaDataList.QuickAccessDataList = new List<WpfCommonLib.QuickAccessDataViewModel>();
						SetPolicyQuickAccessData(values, m_DefaultQaDataList.QuickAccessDataList, false);
						if (System.IO.File.Exists(QuickAccessDataFilePath) && GrobalInfo.AllowEditQuickAccess)
						{
							ReadQuickAccessFile();
							SaveQuickAccessData();
						}
						else
						{
							SetPolicyQuickAccessData(values, QaDataList.QuickAccessDataList, true, true);
						}
					}
				}
			}

			// Runs after every branch, once both quick access lists are in place.
			AdjustQaData();
			// Both operands are evaluated by the non-short-circuit &, which gives the same result
			// as && here. Initial data is uploaded stamped with the current time.
			if (GrobalInfo.UserInfoServiceEnabled & isInitDataCreateRequired)
			{
				SaveUserData(true, DateTime.Now, false);
			}

			//ショートカットキー生成
			CreateHook();

			// パーソナルブックマークバー生成
			if (GrobalInfo.AllowPrivateBookmark)
			{
				// Index 0 is the bookmark root added by one of the branches above. The bar item is
				// looked up among its children by GrobalInfo.QaBarGUID, and the view's bar is
				// reset only if it is found.
				var fistItem = PersonalBookmarkData[0].Nodes.FirstOrDefault(p => p.ItemUid == GrobalInfo.QaBarGUID);
				if (fistItem != null)
				{
					((SSBProMainWindow)View).ResetBookmarkBarItem(fistItem);
				}
			}
			else
			{
				// Without private bookmarks, there is nothing to show on the bar, so it is hidden.
				ShowBookmarkBar = false;
			}
			// プロファイル情報取得結果をバインド
			CanSSBPUsable = GrobalInfo.IsSSBPUsable;
		}
		#endregion
	}
}
