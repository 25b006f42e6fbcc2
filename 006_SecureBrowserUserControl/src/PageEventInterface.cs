/*
 * ScriptInterface is exposed to COM with an auto-dual interface so that script in the hosted page
 * can call ClickItem and DropComplete, which forward straight to the owning BrowserControl.
 * AppleTouchIconData holds an apple-touch-icon URL and parses its size text into a
 * System.Drawing.Size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Runtime.InteropServices;
using System.Drawing.Drawing2D;
using System.Drawing;
using System.Windows.Media;
using System.Windows.Threading;

using System.Runtime.Serialization.Json;

namespace SecureBrowserUserControl
{
    // ブラウザから操作できるメソッド宣言
    [ClassInterface(ClassInterfaceType.AutoDual)]
	[ComVisible(true)]
	public class ScriptInterface
	{
		/// <summary>
		/// Set by the constructor and nulled by Dispose; each script call goes through it.
		/// </summary>
		BrowserControl m_BrowserCtrl;

		public ScriptInterface(BrowserControl browser)
		{
			m_BrowserCtrl = browser;
		}
		public void Dispose()
		{
			m_BrowserCtrl = null;
		}

        // ブラウザ表示されているHTML内のスクリプトに追加した処理が実行されます。
        public void ClickItem(string itemUrl)
        {
            m_BrowserCtrl.QuickAccessExecRaised(itemUrl);
        }

        // ブラウザ表示されているドラッグ・アンド・ドロップの完了時に実行されます。
        public void DropComplete(int st, int ed)
        {
            m_BrowserCtrl.QuickAccessDropCompleteRaised(st, ed);
        }
	}


	/// <summary>
	/// JSON内のappletouchiconのURLを格納する
	/// </summary>
	public class AppleTouchIconData
    {

		/// <summary>
		/// URL文字列
		/// </summary>
		public string	Url { get; set; }

	

		/// <summary>
		/// X,Y軸を格納する
		/// </summary>
		public System.Drawing.Size IconSize { get; set; }

		/// <summary>
		/// X int for each wpf
		/// </summary>
		public int X
        {
			get
            {
				return IconSize.Width;
            }
        }

		/// <summary>
		/// Y int for each wpf
		/// </summary>
		public int Y
		{
			get
			{
				return IconSize.Height;
			}
		}

		/// <summary>
		/// Only a lowercase x is accepted, so "180X180" fails the Contains check and IconSize stays
		/// unchanged.
		/// </summary>
		private char[] Sepa = new char[] { 'x' };
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public AppleTouchIconData()
		{

		}

		public void SetSize( string strSize )
        {
			if (string.IsNullOrEmpty(strSize))
				return;
			//param is like 180x180
			if (strSize.Contains("x") == false)
				return;

			// For example "180x180" splits into ["180","180"] and yields a 180 by 180 size, while
			// "1x2x3" splits into three parts and is ignored.
			string[] d = strSize.Split(Sepa);
			if (d.Length != 2)
				return;

			// Non-numeric or overflowing parts make int.Parse throw; the exception is swallowed
			// and IconSize keeps its previous value.
			try
			{
				IconSize = new System.Drawing.Size(int.Parse(d[0]), int.Parse(d[1]));
			}
			catch
            {
				//do nothing
			}
		}

	}

}
