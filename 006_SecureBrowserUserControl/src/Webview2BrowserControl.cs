using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using System.IO;
using WpfCommonLib;
using System.Windows.Forms.Integration;
using System.Windows.Interop;

using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;
using System.Windows.Threading;
using System.Net;

namespace SecureBrowserUserControl
{
    /// <summary>
    /// webview2のcookie情報
    /// </summary>
    public class Webview2Cookie
    {
        /// <summary>
        /// url Host
        /// </summary>
        public Uri Url
        {
            set; get;
        }
        /// <summary>
        /// name
        /// </summary>
        public string Name
        {
            set; get;
        }
        /// <summary>
        /// value
        /// </summary>
        public string Value
        {
            set; get;
        }
        /// <summary>
        /// host like microsoft.com
        /// </summary>
        public string Host
        {
            get
            {
                if (Url == null)
                {
                    return "";
                }
                return Url.Host;
            }
        }

        /// <summary>
        /// cookieのpath
        /// </summary>
        public string Path
        {
            get
            {
                if (Url == null)
                {
                    return "";
                }
                // Only the path is returned; the query and fragment are not included.
                return Url.GetComponents(
                    UriComponents.Path | UriComponents.KeepDelimiter,
                    UriFormat.SafeUnescaped);
            }
        }
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public Webview2Cookie(string url,string name,string val)
        {
            Uri ret;
            if (Uri.TryCreate(url, UriKind.RelativeOrAbsolute, out ret))
            {
                Url = ret;
            }
            Name = name;
            Value = val;
        }
    }

    /// <summary>
    /// webview2 History JSON Class
    /// </summary>
    [DataContract()]
    public class Webview2HistoryData
    {
        /// <summary>
        /// 現在表示中のhistoryのindex
        /// </summary>
        [DataMember(Name = "currentIndex")]
        public int CurrentIndex
        {
            // CurrentIndex is a position within Entries.
            get;
            set;
        }

        /// <summary>
        /// history articles
        /// </summary>
        [DataMember(Name = "entries")]
        public NavigationEntry[] Entries
        {
            get;
            set;
        }

        /// <summary>
        /// history of article info class elements
        /// </summary>
        [DataContract()]
        public class NavigationEntry
        {
            /// <summary>
            /// ID
            /// </summary>
            [DataMember(Name = "id")]
            public int Id
            {
                get;
                set;
            }

            /// <summary>
            /// Title
            /// </summary>
            [DataMember(Name = "title")]
            public string Title
            {
                get;
                set;
            }

            /// <summary>
            /// 表示タイプ
            /// </summary>
            [DataMember(Name = "transitionType")]
            public string TransitionType
            {
                get;
                set;
            }

            /// <summary>
            /// URL
            /// </summary>
            [DataMember(Name = "url")]
            public string Url
            {
                get;
                set;
            }

            /// <summary>
            /// user typed URL
            /// </summary>
            [DataMember(Name = "userTypedURL")]
            public string UserTypedURL
            {
                get;
                set;
            }
        } //class NavigationEntry
    } // webview2HistoryData

    /// <summary>
    /// webview2 proxy auth JSON Class
    /// </summary>
    [DataContract()]
    public class ProxyAuthInfo
    {
        /// <summary>
        /// user name
        /// </summary>
        [DataMember(Name = "User")]
        public string User
        {
            get;
            set;
        }

        /// <summary>
        /// password
        /// </summary>
        [DataMember(Name = "Password")]
        public string Password
        {
            get;
            set;
        }
    } //ProxyAuthInfo

	/// <summary>
	/// webview2 Cookie JSON Class
	/// https://learn.microsoft.com/dotnet/api/microsoft.web.webview2.core.corewebview2cookie
	/// </summary>
	[DataContract()]
	public class BrowserCookies
	{
		/// <summary>
		/// Editable cookie property.Cookie's domain.
		/// </summary>
		[DataMember(Name = "Domain")]
		public string Domain
		{
			get;
			set;
		}

		/// <summary>
		/// Editable cookie property.Cookie's expiration date, in seconds, from Jan 1, 1601.
		/// </summary>
		[DataMember(Name = "Expires")]
		public long Expires
		{
			get;
			set;
		}

		/// <summary>
		/// Editable cookie property.true if cookie is an http only cookie.
		/// </summary>
		[DataMember(Name = "IsHttpOnly")]
		public bool IsHttpOnly
		{
			get;
			set;
		}

		/// <summary>
		/// Editable cookie property.True if the cookie is secure; otherwise, false.
		/// </summary>
		[DataMember(Name = "IsSecure")]
		public bool IsSecure
		{
			get;
			set;
		}

		/// <summary>
		/// True if this is a session cookie.
		/// </summary>
		[DataMember(Name = "IsSession")]
		public bool IsSession
		{
			get;
			set;
		}


		/// <summary>
		/// Cookie name.
		/// </summary>
		[DataMember(Name = "Name")]
		public string Name
		{
			get;
			set;
		}


		/// <summary>
		/// Editable cookie property.Cookie's path.
		/// </summary>
		[DataMember(Name = "Path")]
		public string Path
		{
			get;
			set;
		}

		/// <summary>
		/// Whether the cookie is applied with same site restriction.
		/// </summary>
		[DataMember(Name = "SameSite")]
		public int SameSite
		{
			// SameSite holds the numeric value of the cookie's SameSite kind, not its name.
			get;
			set;
		}

		/// <summary>
		/// Cookie value
		/// </summary>
		[DataMember(Name = "Value")]
		public string Value
		{
			get;
			set;
		}

	} //BrowserCookies

} //namespace
