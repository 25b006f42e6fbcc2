/*
 * Turns an array of quick-access menu items into QuickAccessDataViewModel entries appended to the
 * caller's list. Built-in features that are currently unavailable become order and visibility
 * records in CustomUserdataVisibleList instead. Each item is first matched against the configured
 * built-in labels, but only when its URL is empty. Otherwise it is handled as a policy URL or
 * personal bookmark when isUserdata is false, or by its type when isUserdata is true (type 0
 * resolves through m_DefaultQaDataList, type 1 through the personal bookmarks). All URL-based
 * entries share one icon routine: look for a touch icon, then a favicon, decode it into a frozen
 * BitmapImage, and fall back to DefaultFaviconImage. View, GrobalInfo, the bookmark data and the
 * default list are read directly, so they must be set before this runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using WpfCommonLib;

namespace FenvaNia
{
	public partial class MainWindowViewModel : ViewModelBase, SecureBrowserUserControl.IRequestTabStateChangeViewModel, SecureBrowserUserControl.IRequestControlFocusViewModel, SecureBrowserUserControl.IRequestLocationChangedViewModel, SecureBrowserUserControl.IRequestStatusTextChangedViewModel, SecureBrowserUserControl.IRequestSecurityStateChangeViewModel
	{
		/// <summary>
		/// クイックアクセスメニューポリシー情報のセット
		/// </summary>
		/// <param name="qaList">メニュー情報</param>
		/// <param name="addList">追加対象リスト情報</param>
		/// <param name="isUserdata">ControlParam定義可能領域</param>
		/// <param name="isAllVisible">カスタマイズ画面で全情報を取得、非表示も含めて追加</param>
		private void SetPolicyQuickAccessData(WpfCommonLib.SSGPolicy.Quickaccess.Item[] qaList, List<QuickAccessDataViewModel> addList, bool isUserdata, bool isAllVisible = false)
		{
			// Items are handled in array order and appended as they go, without sorting here, so
			// each entry carries qa.order for later ordering. The name-duplicate checks below see
			// only entries already in addList, including any the caller placed there beforehand.
			foreach (var qa in qaList)
			{
				// Null array slots are skipped silently.
				if (qa != null)
				{
					bool iVisible = true;
					// An item is hidden when its visible flag is null or false, unless
					// isAllVisible forces everything visible. For example, visible = null gives
					// iVisible false normally but true with isAllVisible. Bookmark-backed entries
					// further down ignore this value and are always set visible.
					if (!isAllVisible && (qa.visible == null || qa.visible == false))
					{
						iVisible = false;
					}
					// ホーム
					if (qa.label == Properties.Settings.Default.QaHomeLabel && string.IsNullOrEmpty(qa.URL))
					{
						// Built-in labels match only when the item has no URL, so an item with a
						// built-in label and a URL falls through to the URL branches. Home and the
						// common bookmark folder are always added, with fixed uids from GrobalInfo
						// and a ClickItem(...) call string as Command rather than a URL.
						var wkData = new QuickAccessDataViewModel();
						wkData.Uid = GrobalInfo.QaHomeGUID;
						wkData.Order = qa.order;
						wkData.Name = Properties.Resources.lblHome;
						wkData.ImagePath = "image/qa_home_256px.png";
						// TryFindResource returns null for a missing key, and the cast passes that
						// through as a null image. A resource of another type makes the cast
						// throw, and nothing here catches it. View must already be a
						// FrameworkElement.
						wkData.ImageData = (BitmapImage)((FrameworkElement)View).TryFindResource("QAHomeImage");
						wkData.Command = "ClickItem('ssbp:home');";
						wkData.IsBoomarkLink = false;
						wkData.Visible = iVisible;
						addList.Add(wkData);
					}
					// 共通お気に入り
					else if (qa.label == Properties.Settings.Default.QaComBkLabel && string.IsNullOrEmpty(qa.URL))
					{
						var wkData = new QuickAccessDataViewModel();
						wkData.Order = qa.order;
						wkData.Uid = GrobalInfo.QaCmBkGUID;
						wkData.Name = Properties.Resources.sideCommonBookmark;
						wkData.ImagePath = "image/qa_folder_256px.png";
						wkData.ImageData = DefaultDirImage;
						wkData.Command = "ClickItem('ssbp:common_bookmark');";
						wkData.IsBoomarkLink = false;
						wkData.Visible = iVisible;
						addList.Add(wkData);
					}
					// お気に入り
					else if (qa.label == Properties.Settings.Default.QaPsBkLabel && string.IsNullOrEmpty(qa.URL))
					{
						// The personal bookmark entry is built only when private bookmarks are
						// allowed. Otherwise no menu entry is made, and the item's order and
						// visibility are stored in CustomUserdataVisibleList under its fixed uid.
						// The download, secure app and authentication branches repeat this pattern
						// for their unavailable case.
						if (GrobalInfo.AllowPrivateBookmark)
						{
							var wkData = new QuickAccessDataViewModel();
							wkData.Order = qa.order;
							wkData.Visible = iVisible;
							wkData.Uid = GrobalInfo.QaPsBkGUID;
							wkData.Name = Properties.Resources.sideBookmark;
							wkData.ImagePath = "image/qa_my-folder_256px.png";
							wkData.ImageData = (BitmapImage)((FrameworkElement)View).TryFindResource("PrivateDirImage");
							wkData.Command = "ClickItem('ssbp:personal_bookmark');";
							wkData.IsBoomarkLink = false;
							addList.Add(wkData);
						}
						else
						{
							try
							{
								// A record is created on first sight with the item's order. An
								// existing record has its order overwritten only for user-data
								// input. Example: record order 5 with a user-data item of order 2
								// becomes 2, while a policy item of order 2 leaves it at 5.
								var visibleInfo = CustomUserdataVisibleList.FirstOrDefault(p => p.uid == GrobalInfo.QaPsBkGUID);
								if (visibleInfo == null)
								{
									visibleInfo = new CustomUserdataVisible(GrobalInfo.QaPsBkGUID, qa.order, null);
									CustomUserdataVisibleList.Add(visibleInfo);
								}
								else if (isUserdata)
								{
									// ポリシーからUD領域情報を取得した場合は順番を入れ替える
									visibleInfo.order = qa.order;
								}
								// Runs for both new and existing records. Visibility is forced
								// true for policy input or a full load, and is copied from the
								// item, possibly as null, only for user-data input.
								if (isAllVisible || !isUserdata)
								{
									// 全取得またはポリシーからの取得の場合は表示とする
									visibleInfo.visible = true;
								}
								else
								{
									// UD領域から取得した場合は表示情報をセットする
									visibleInfo.visible = qa.visible;
								}
							}
							catch
							{
								// Any exception while finding or updating the record is logged and
								// swallowed, so the item is dropped and the loop moves on to the
								// next one.
								logger.WriteErrorLog("Userdata PsBM invalid.");
							}
						}
					}
					// ダウンロード
					else if (qa.label == Properties.Settings.Default.QaDlLabel && string.IsNullOrEmpty(qa.URL))
					{
						// The download entry is added when GrobalInfo.AllowFileDownload is false.
						// When it is true, the item is recorded in CustomUserdataVisibleList as
						// above.
						if (!GrobalInfo.AllowFileDownload)
						{
							var wkData = new QuickAccessDataViewModel();
							wkData.Order = qa.order;
							wkData.Visible = iVisible;
							wkData.Uid = GrobalInfo.QaDlGUID;
							wkData.Name = Properties.Resources.lblDownload;
							wkData.ImagePath = "image/qa_dl_256px.png";
							wkData.ImageData = (BitmapImage)((FrameworkElement)View).TryFindResource("QADlImage");
							wkData.Command = "ClickItem('ssbp:download');";
							wkData.IsBoomarkLink = false;
							addList.Add(wkData);
						}
						else
						{
							try
							{
								var visibleInfo = CustomUserdataVisibleList.FirstOrDefault(p => p.uid == GrobalInfo.QaDlGUID);
								if (visibleInfo == null)
								{
									visibleInfo = new CustomUserdataVisible(GrobalInfo.QaDlGUID, qa.order, null);
									CustomUserdataVisibleList.Add(visibleInfo);
								}
								else if (isUserdata)
								{
									// ポリシーからUD領域情報を取得した場合は順番を入れ替える
									visibleInfo.order = qa.order;
								}
								if (isAllVisible || !isUserdata)
								{
									// 全取得またはポリシーからの取得の場合は表示とする
									visibleInfo.visible = true;
								}
								else
								{
									// UD領域から取得した場合は表示情報をセットする
									visibleInfo.visible = qa.visible;
								}
							}
							catch
							{
								logger.WriteErrorLog("Userdata DL invalid.");
							}
						}
					}
					else if (qa.label == Properties.Settings.Default.QaSsdLabel && string.IsNullOrEmpty(qa.URL))
					{
						// The secure desktop, file and mail entries are added only when the
						// matching application's Visible state is Connectable. Any other state
						// records the item in CustomUserdataVisibleList instead.
						if (SecureDesktopApp.Visible == SecureBrowserUserControl.OriginalApplicationViewModelBase.VisibleState.Connectable)
						{
							var wkData = new QuickAccessDataViewModel();
							wkData.Order = qa.order;
							wkData.Visible = iVisible;
							wkData.Uid = GrobalInfo.QaSsdGUID;
							wkData.Name = "SecureDesktop";
							wkData.ImagePath = "image/qa_ssd_256px.png";
							wkData.ImageData = (BitmapImage)((FrameworkElement)View).TryFindResource("QASsdImage");
							wkData.Command = "ClickItem('ssbp:ssd');";
							wkData.IsBoomarkLink = false;
							addList.Add(wkData);
						}
						else
						{
							try
							{
								var visibleInfo = CustomUserdataVisibleList.FirstOrDefault(p => p.uid == GrobalInfo.QaSsdGUID);
								if (visibleInfo == null)
								{
									visibleInfo = new CustomUserdataVisible(GrobalInfo.QaSsdGUID, qa.order, null);
									CustomUserdataVisibleList.Add(visibleInfo);
								}
								else if (isUserdata)
								{
									// ポリシーからUD領域情報を取得した場合は順番を入れ替える
									visibleInfo.order = qa.order;
								}
								if (isAllVisible || !isUserdata)
								{
									// 全取得またはポリシーからの取得の場合は表示とする
									visibleInfo.visible = true;
								}
								else
								{
									// UD領域から取得した場合は表示情報をセットする
									visibleInfo.visible = qa.visible;
								}
							}
							catch
							{
								logger.WriteErrorLog("Userdata Ssd invalid.");
							}
						}
					}
					else if (qa.label == Properties.Settings.Default.QaSsfLabel && string.IsNullOrEmpty(qa.URL))
					{
						if (SecureFileApp.Visible == SecureBrowserUserControl.OriginalApplicationViewModelBase.VisibleState.Connectable)
						{
							var wkData = new QuickAccessDataViewModel();
							wkData.Order = qa.order;
							wkData.Visible = iVisible;
							wkData.Uid = GrobalInfo.QaSsfGUID;
							wkData.Name = "SecureFile";
							wkData.ImagePath = "image/qa_ssf_256px.png";
							wkData.ImageData = (BitmapImage)((FrameworkElement)View).TryFindResource("QASsfImage");
							// Unlike the script commands of the other built-ins, this Command is
							// the Host of the first DataList element, and the entry is marked as a
							// bookmark link. DataList must hold at least one element here, or the
							// indexer throws outside any try block.
							wkData.Command = SecureFileApp.DataList[0].Host;
							wkData.IsBoomarkLink = true;
							addList.Add(wkData);
						}
						else
						{
							try
							{
								var visibleInfo = CustomUserdataVisibleList.FirstOrDefault(p => p.uid == GrobalInfo.QaSsfGUID);
								if (visibleInfo == null)
								{
									visibleInfo = new CustomUserdataVisible(GrobalInfo.QaSsfGUID, qa.order, null);
									CustomUserdataVisibleList.Add(visibleInfo);
								}
								else if (isUserdata)
								{
									// ポリシーからUD領域情報を取得した場合は順番を入れ替える
									visibleInfo.order = qa.order;
								}
								if (isAllVisible || !isUserdata)
								{
									// 全取得またはポリシーからの取得の場合は表示とする
									visibleInfo.visible = true;
								}
								else
								{
									// UD領域から取得した場合は表示情報をセットする
									visibleInfo.visible = qa.visible;
								}
							}
							catch
							{
								logger.WriteErrorLog("Userdata Ssf invalid.");
							}
						}
					}
					else if (qa.label == Properties.Settings.Default.QaSsmLabel && string.IsNullOrEmpty(qa.URL))
					{
						if (SecureMailApp.Visible == SecureBrowserUserControl.OriginalApplicationViewModelBase.VisibleState.Connectable)
						{
							var wkData = new QuickAccessDataViewModel();
							wkData.Order = qa.order;
							wkData.Visible = iVisible;
							wkData.Uid = GrobalInfo.QaSsmGUID;
							wkData.Name = "SecureMail";
							wkData.ImagePath = "image/qa_ssm_256px.png";
							wkData.ImageData = (BitmapImage)((FrameworkElement)View).TryFindResource("QASsmImage");
							// Same precondition as the file entry: SecureMailApp.DataList must be
							// non-empty whenever the app is Connectable.
							wkData.Command = SecureMailApp.DataList[0].Host;
							wkData.IsBoomarkLink = true;
							addList.Add(wkData);
						}
						else
						{
							try
							{
								var visibleInfo = CustomUserdataVisibleList.FirstOrDefault(p => p.uid == GrobalInfo.QaSsmGUID);
								if (visibleInfo == null)
								{
									visibleInfo = new CustomUserdataVisible(GrobalInfo.QaSsmGUID, qa.order, null);
									CustomUserdataVisibleList.Add(visibleInfo);
								}
								else if (isUserdata)
								{
									// ポリシーからUD領域情報を取得した場合は順番を入れ替える
									visibleInfo.order = qa.order;
								}
								if (isAllVisible || !isUserdata)
								{
									// 全取得またはポリシーからの取得の場合は表示とする
									visibleInfo.visible = true;
								}
								else
								{
									// UD領域から取得した場合は表示情報をセットする
									visibleInfo.visible = qa.visible;
								}
							}
							catch
							{
								logger.WriteErrorLog("Userdata Ssm invalid.");
							}
						}
					}
					// スマートオン認証
					else if (qa.label == Properties.Settings.Default.QaBrAuthLabel && string.IsNullOrEmpty(qa.URL))
					{
						// スマートオン認証成功
						if (IsSmartOnAuthSuccess && SmartOnBookmarkData != null && SmartOnBookmarkData.Count > 0)
						{
							// The browser-auth entry needs both a successful smart-on
							// authentication and a non-empty SmartOnBookmarkData. If either is
							// missing, the item is recorded in CustomUserdataVisibleList instead.
							var wkData = new QuickAccessDataViewModel();
							wkData.Order = qa.order;
							wkData.Visible = iVisible;
							wkData.Uid = GrobalInfo.QaBrowserAuthGUID;
							wkData.Name = Properties.Resources.miBrowserAuth;
							wkData.ImagePath = "image/qa_smarton_256px.png";
							wkData.ImageData = (BitmapImage)((FrameworkElement)View).TryFindResource("QABrowserAuthImage");
							wkData.Command = "ClickItem('ssbp:brauth');";
							wkData.IsBoomarkLink = false;
							addList.Add(wkData);
						}
						else
						{
							try
							{
								var visibleInfo = CustomUserdataVisibleList.FirstOrDefault(p => p.uid == GrobalInfo.QaBrowserAuthGUID);
								if (visibleInfo == null)
								{
									visibleInfo = new CustomUserdataVisible(GrobalInfo.QaBrowserAuthGUID, qa.order, null);
									CustomUserdataVisibleList.Add(visibleInfo);
								}
								else if (isUserdata)
								{
									// ポリシーからUD領域情報を取得した場合は順番を入れ替える
									visibleInfo.order = qa.order;
								}
								if (isAllVisible || !isUserdata)
								{
									// 全取得またはポリシーからの取得の場合は表示とする
									visibleInfo.visible = true;
								}
								else
								{
									// UD領域から取得した場合は表示情報をセットする
									visibleInfo.visible = qa.visible;
								}
							}
							catch
							{
								logger.WriteErrorLog("Userdata BrowserAuth invalid.");
							}
						}
					}
					else if (qa.label == Properties.Settings.Default.QaSubCodeLabel && string.IsNullOrEmpty(qa.URL))
					{
						if (IsSmartOnAuthSuccess)
						{
							// The sub-code entry needs only IsSmartOnAuthSuccess, not any bookmark
							// data.
							var wkData = new QuickAccessDataViewModel();
							wkData.Order = qa.order;
							wkData.Visible = iVisible;
							wkData.Uid = GrobalInfo.QaSubcodeGUID;
							wkData.Name = Properties.Resources.miSubCode;
							wkData.ImagePath = "image/qa_smarton-code_256px.png";
							wkData.ImageData = (BitmapImage)((FrameworkElement)View).TryFindResource("QASubcodeImage");
							wkData.Command = "ClickItem('ssbp:subcode');";
							wkData.IsBoomarkLink = false;
							addList.Add(wkData);
						}
						else
						{
							try
							{
								var visibleInfo = CustomUserdataVisibleList.FirstOrDefault(p => p.uid == GrobalInfo.QaSubcodeGUID);
								if (visibleInfo == null)
								{
									visibleInfo = new CustomUserdataVisible(GrobalInfo.QaSubcodeGUID, qa.order, null);
									CustomUserdataVisibleList.Add(visibleInfo);
								}
								else if (isUserdata)
								{
									// ポリシーからUD領域情報を取得した場合は順番を入れ替える
									visibleInfo.order = qa.order;
								}
								if (isAllVisible || !isUserdata)
								{
									// 全取得またはポリシーからの取得の場合は表示とする
									visibleInfo.visible = true;
								}
								else
								{
									// UD領域から取得した場合は表示情報をセットする
									visibleInfo.visible = qa.visible;
								}
							}
							catch
							{
								logger.WriteErrorLog("Userdata Subcode invalid.");
							}
						}
					}
					#region ポリシーからのみのチェック
					else if (isUserdata == false)
					{
						// ポリシー情報

						// URL情報あり
						if (!string.IsNullOrEmpty(qa.URL))
						{
							// Policy input with a URL: a name clash with an entry already in
							// addList only logs a warning, and the item is still added, so the
							// list can hold two entries with the same Name.
							var sameNameItem = addList.FirstOrDefault(p => p.Name == qa.label);
							if (sameNameItem != null)
							{
								// ポリシー情報からすでに追加済み
								logger.WriteWarnLog("duplicate data.[{0}]", qa.label);
							}
							Uri urlInfo = null;
							// If the URL cannot be parsed as an absolute or relative Uri, nothing
							// is added and nothing is logged.
							if (!Uri.TryCreate(qa.URL, UriKind.RelativeOrAbsolute, out urlInfo))
							{
								// 変換出来ない
							}
							else
							{
								// filePath receives the found icon file, useTouch records which
								// folder it came from, and bi starts as the default favicon so any
								// miss still leaves a usable image.
								string filePath = "";
								bool useTouch = true;
								BitmapImage bi = DefaultFaviconImage;
								QuickAccessDataViewModel wkData;

								// Lookup order is the touch-icon folder first and, only on a miss,
								// the favicon folder, whose result replaces filePath.
								try
								{
									// アプリ側ファイル(タッチアイコン)
									if (!WpfCommonLib.SysUtil.IsExistsUrlIconFile(GrobalInfo.TouchIconDirPath, qa.URL, out filePath, true))
									{
										// アプリ側ファイル(ファビコン)
										WpfCommonLib.SysUtil.IsExistsUrlIconFile(GrobalInfo.FaviconDirPath, qa.URL, out filePath, true);
										// useTouch is cleared after a touch-icon miss even when
										// the favicon search also finds nothing; an empty filePath
										// then leads to a null ImagePath.
										useTouch = false;
									}

									// An empty filePath means neither folder had an icon, so bi
									// stays DefaultFaviconImage.
									if (!String.IsNullOrEmpty(filePath))
									{
										// The file is read into memory and closed before decoding,
										// so the BitmapImage does not keep the icon file open.
										using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
										{
											var len = fs.Length;
											var bytes = new byte[len];
											fs.Read(bytes, 0, bytes.Length);
											fs.Close();
											var ms = new MemoryStream(bytes);

											var image = new BitmapImage();
											image.BeginInit();
											// OnLoad makes EndInit decode the image from the
											// stream immediately. Freeze makes it immutable and
											// usable from other threads, so the MemoryStream is
											// not needed afterwards.
											image.CacheOption = BitmapCacheOption.OnLoad;
											image.CreateOptions = BitmapCreateOptions.None;
											image.StreamSource = ms;
											image.EndInit();
											image.Freeze();

											bi = image;
										}
									}
								}
								catch
								{
									// イメージファイル読み込み失敗の場合はデフォルト
									useTouch = false;
									// Any read or decode failure falls back to the default image.
									// useTouch is cleared, but filePath keeps whatever the lookup
									// returned, and that decides ImagePath below.
									bi = DefaultFaviconImage;
								}
								wkData = new QuickAccessDataViewModel();
								wkData.Order = qa.order;
								// Policy URL entries get a fresh random Guid on every call, so
								// their Uid differs between loads and cannot match the same entry
								// across calls.
								wkData.Uid = Guid.NewGuid().ToString();
								wkData.Name = qa.label;
								// ImagePath is a relative path built from the file name only. For
								// example, a filePath ending in a.png with useTouch true gives
								// ../touchicon/a.png, and an empty filePath gives null.
								if (useTouch)
								{
									wkData.ImagePath = "../touchicon/" + Path.GetFileName(filePath);
								}
								else if (!string.IsNullOrEmpty(filePath))
								{
									wkData.ImagePath = "../favicon/" + Path.GetFileName(filePath);
								}
								else
								{
									wkData.ImagePath = null;
								}
								wkData.ImageData = bi;
								// Command holds the raw URL string from the item, not the parsed
								// Uri.
								wkData.Command = qa.URL;
								wkData.IsBoomarkLink = true;
								wkData.Visible = iVisible;
								// IsDefaultBoomark is set only on entries built from policy URLs
								// or the default list; personal bookmark entries never set it.
								wkData.IsDefaultBoomark = true;

								// データ追加
								addList.Add(wkData);
							}
						}
						// お気に入り情報
						else if (this.GrobalInfo.AllowPrivateBookmark)
						{
							// Policy input without a URL is looked up by label in the first
							// personal bookmark root, but only when private bookmarks are allowed.
							// PersonalBookmarkData must then hold at least one element. A
							// disallowed or unmatched label adds nothing and logs nothing.
							var findBookmarkItem = this.SearchBookmarkItem(PersonalBookmarkData[0], qa.label);
							if (findBookmarkItem != null)
							{
								// ディレクトリ情報
								if (findBookmarkItem.IsDirectory)
								{
									// A matched folder takes Uid and Name from the bookmark rather
									// than the label. Its Command is a ClickItem call carrying the
									// folder's ItemUid, it uses Type 1, and it is always visible.
									var wkData = new QuickAccessDataViewModel();
									wkData.Uid = findBookmarkItem.ItemUid;
									wkData.Name = findBookmarkItem.ItemTitle;
									wkData.ImagePath = "image/qa_folder_256px.png";
									wkData.ImageData = DefaultDirImage;
									wkData.Command = string.Format("ClickItem('ssbp:dir/{0}');", findBookmarkItem.ItemUid);
									wkData.IsBoomarkLink = true;
									wkData.Visible = true;
									wkData.Type = 1;
									wkData.Order = qa.order;
									addList.Add(wkData);
								}
								// ブックマーク情報
								else
								{
									Uri urlInfo = null;
									// A matched bookmark goes through the same icon lookup as a
									// policy URL, keyed on the bookmark's ItemUrl. It keeps the
									// bookmark's ItemUid as Uid and is not flagged
									// IsDefaultBoomark.
									if (!Uri.TryCreate(findBookmarkItem.ItemUrl, UriKind.RelativeOrAbsolute, out urlInfo))
									{
										// 変換出来ない
									}
									else
									{
										string filePath = "";
										bool useTouch = true;
										BitmapImage bi = DefaultFaviconImage;
										QuickAccessDataViewModel wkData;

										try
										{
											// アプリ側ファイル(タッチアイコン)
											if (!WpfCommonLib.SysUtil.IsExistsUrlIconFile(GrobalInfo.TouchIconDirPath, findBookmarkItem.ItemUrl, out filePath, true))
											{
												// アプリ側ファイル(ファビコン)
												WpfCommonLib.SysUtil.IsExistsUrlIconFile(GrobalInfo.FaviconDirPath, findBookmarkItem.ItemUrl, out filePath, true);
												useTouch = false;
											}

											if (!String.IsNullOrEmpty(filePath))
											{
												using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
												{
													var len = fs.Length;
													var bytes = new byte[len];
													fs.Read(bytes, 0, bytes.Length);
													fs.Close();
													var ms = new MemoryStream(bytes);

													var image = new BitmapImage();
													image.BeginInit();
													image.CacheOption = BitmapCacheOption.OnLoad;
													image.CreateOptions = BitmapCreateOptions.None;
													image.StreamSource = ms;
													image.EndInit();
													image.Freeze();

													bi = image;
												}
											}
										}
										catch
										{
											// イメージファイル読み込み失敗の場合はデフォルト
											useTouch = false;
											bi = DefaultFaviconImage;
										}
										wkData = new QuickAccessDataViewModel();
										wkData.Order = qa.order;
										wkData.Uid = findBookmarkItem.ItemUid;
										wkData.Name = findBookmarkItem.ItemTitle;
										if (useTouch)
										{
											wkData.ImagePath = "../touchicon/" + Path.GetFileName(filePath);
										}
										else if (!string.IsNullOrEmpty(filePath))
										{
											wkData.ImagePath = "../favicon/" + Path.GetFileName(filePath);
										}
										else
										{
											wkData.ImagePath = null;
										}
										wkData.ImageData = bi;
										wkData.Command = findBookmarkItem.ItemUrl;
										wkData.IsBoomarkLink = true;
										wkData.Visible = true;
										wkData.Type = 1;

										// データ追加
										addList.Add(wkData);
									}
								}
							}
						}
					}
					#endregion
					#region ポリシー、カスタマイズ設定両方でのチェック
					else if (qa.type == 0)
					{
						// ポリシー情報
						var sameNameItem = addList.FirstOrDefault(p => p.Name == qa.label);
						// User-data input is split by type: type 0 names an entry in
						// m_DefaultQaDataList, type 1 a personal bookmark, and any other type is
						// ignored. The duplicate check again only warns and does not prevent the
						// add.
						if (sameNameItem != null)
						{
							// ポリシー情報からすでに追加済み
							logger.WriteWarnLog("duplicate data.[{0}]", qa.label);
						}

						// デフォルト情報から取得
						var wkAdd = m_DefaultQaDataList.QuickAccessDataList.FirstOrDefault(p => p.Name == qa.label);
						// The item is resolved by Name against the default list, and a label with
						// no match adds nothing. The default entry's Command serves as the URL for
						// both the icon lookup and the new entry's Command, while Name and order
						// come from the item.
						if (wkAdd != null)
						{
							Uri urlInfo = null;
							if (!Uri.TryCreate(wkAdd.Command, UriKind.RelativeOrAbsolute, out urlInfo))
							{
								// 変換出来ない
							}
							else
							{
								string filePath = "";
								bool useTouch = true;
								BitmapImage bi = DefaultFaviconImage;
								QuickAccessDataViewModel wkData;

								try
								{
									// アプリ側ファイル(タッチアイコン)
									if (!WpfCommonLib.SysUtil.IsExistsUrlIconFile(GrobalInfo.TouchIconDirPath, wkAdd.Command, out filePath, true))
									{
										// アプリ側ファイル(ファビコン)
										WpfCommonLib.SysUtil.IsExistsUrlIconFile(GrobalInfo.FaviconDirPath, wkAdd.Command, out filePath, true);
										useTouch = false;
									}

									if (!String.IsNullOrEmpty(filePath))
									{
										using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
										{
											var len = fs.Length;
											var bytes = new byte[len];
											fs.Read(bytes, 0, bytes.Length);
											fs.Close();
											var ms = new MemoryStream(bytes);

											var image = new BitmapImage();
											image.BeginInit();
											image.CacheOption = BitmapCacheOption.OnLoad;
											image.CreateOptions = BitmapCreateOptions.None;
											image.StreamSource = ms;
											image.EndInit();
											image.Freeze();

											bi = image;
										}
									}
								}
								catch
								{
									// イメージファイル読み込み失敗の場合はデフォルト
									useTouch = false;
									bi = DefaultFaviconImage;
								}

								wkData = new QuickAccessDataViewModel();
								wkData.Order = qa.order;
								// As with policy URLs, a new random Uid is assigned on each call.
								wkData.Uid = Guid.NewGuid().ToString();
								wkData.Name = qa.label;
								if (useTouch)
								{
									wkData.ImagePath = "../touchicon/" + Path.GetFileName(filePath);
								}
								else if (!string.IsNullOrEmpty(filePath))
								{
									wkData.ImagePath = "../favicon/" + Path.GetFileName(filePath);
								}
								else
								{
									wkData.ImagePath = null;
								}
								wkData.ImageData = bi;
								wkData.Command = wkAdd.Command;
								wkData.IsBoomarkLink = true;
								// Unlike bookmark entries, this one honours iVisible, so a hidden
								// flag on the user-data item carries over.
								wkData.Visible = iVisible;
								wkData.IsDefaultBoomark = true;

								// データ追加
								addList.Add(wkData);
							}
						}
					}
					else if (qa.type == 1)
					{
						// Type 1 repeats the policy bookmark lookup: it requires
						// AllowPrivateBookmark and a non-empty PersonalBookmarkData, and an
						// unmatched label is skipped without logging.
						if (this.GrobalInfo.AllowPrivateBookmark)
						{
							var findBookmarkItem = this.SearchBookmarkItem(PersonalBookmarkData[0], qa.label);
							if (findBookmarkItem != null)
							{
								// ディレクトリ情報
								if (findBookmarkItem.IsDirectory)
								{
									var wkData = new QuickAccessDataViewModel();
									wkData.Uid = findBookmarkItem.ItemUid;
									wkData.Name = findBookmarkItem.ItemTitle;
									wkData.ImagePath = "image/qa_folder_256px.png";
									wkData.ImageData = DefaultDirImage;
									wkData.Command = string.Format("ClickItem('ssbp:dir/{0}');", findBookmarkItem.ItemUid);
									wkData.IsBoomarkLink = true;
									wkData.Visible = true;
									wkData.Type = 1;
									wkData.Order = qa.order;
									addList.Add(wkData);
								}
								// ブックマーク情報
								else
								{
									Uri urlInfo = null;
									if (!Uri.TryCreate(findBookmarkItem.ItemUrl, UriKind.RelativeOrAbsolute, out urlInfo))
									{
										// 変換出来ない
									}
									else
									{
										string filePath = "";
										bool useTouch = true;
										BitmapImage bi = DefaultFaviconImage;
										QuickAccessDataViewModel wkData;

										try
										{
											// アプリ側ファイル(タッチアイコン)
											if (!WpfCommonLib.SysUtil.IsExistsUrlIconFile(GrobalInfo.TouchIconDirPath, findBookmarkItem.ItemUrl, out filePath, true))
											{
												// アプリ側ファイル(ファビコン)
												WpfCommonLib.SysUtil.IsExistsUrlIconFile(GrobalInfo.FaviconDirPath, findBookmarkItem.ItemUrl, out filePath, true);
												useTouch = false;
											}

											if (!String.IsNullOrEmpty(filePath))
											{
												using (var fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
												{
													var len = fs.Length;
													var bytes = new byte[len];
													fs.Read(bytes, 0, bytes.Length);
													fs.Close();
													var ms = new MemoryStream(bytes);

													var image = new BitmapImage();
													image.BeginInit();
													image.CacheOption = BitmapCacheOption.OnLoad;
													image.CreateOptions = BitmapCreateOptions.None;
													image.StreamSource = ms;
													image.EndInit();
													image.Freeze();

													bi = image;
												}
											}
										}
										catch
										{
											// イメージファイル読み込み失敗の場合はデフォルト
											useTouch = false;
											bi = DefaultFaviconImage;
										}
										wkData = new QuickAccessDataViewModel();
										wkData.Order = qa.order;
										// Uid comes from the bookmark, so the same bookmark keeps
										// the same Uid across calls, unlike the Guid-based
										// entries.
										wkData.Uid = findBookmarkItem.ItemUid;
										wkData.Name = findBookmarkItem.ItemTitle;
										if (useTouch)
										{
											wkData.ImagePath = "../touchicon/" + Path.GetFileName(filePath);
										}
										else if (!string.IsNullOrEmpty(filePath))
										{
											wkData.ImagePath = "../favicon/" + Path.GetFileName(filePath);
										}
										else
										{
											wkData.ImagePath = null;
										}
										wkData.ImageData = bi;
										wkData.Command = findBookmarkItem.ItemUrl;
										wkData.IsBoomarkLink = true;
										wkData.Visible = true;
										wkData.Type = 1;

										// データ追加
										addList.Add(wkData);
									}
								}
							}
						}
					}
					#endregion
				}
			}
		}
	}
}
