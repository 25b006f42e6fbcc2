/*
 * Defines the event-argument classes that carry data for this control's events about tabs, page
 * location, password, status text, security state, control focus, context menus and bookmark-tree
 * selection, double-click and drop. Each class only holds values set by its constructors or by the
 * raiser afterwards, with no shared state and no logic. TreeItemDropEventArgs alone derives from
 * RoutedEventArgs, so it can travel as a WPF routed event, while the rest are plain EventArgs.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace SecureBrowserUserControl
{
    public class BackgroudLogoutTimerEventArgs : EventArgs
    {
        public bool IsStop { get; set; }

        public BackgroudLogoutTimerEventArgs(bool isStop)
        {
            IsStop = isStop;
        }
    }

    public class ContextMenuClickEventArgs : EventArgs
    {
        public ContextMenuClickEventArgs(MenuKind kind)
        {
            this.MenuKind = kind;
        }

        public MenuKind MenuKind
        {
            get;
            set;
        }
    }

    public class RequestControlFocusEventArgs : EventArgs
    {
        public Type FocusedControlType { get; set; }
        public int Index { get; set; }

        /// <summary>
        /// Index is left at 0 when this overload is used, so a handler cannot tell "no index" from
        /// index 0.
        /// </summary>
        public RequestControlFocusEventArgs(Type type)
        {
            FocusedControlType = type;
        }
        
        public RequestControlFocusEventArgs(Type type, int idx)
        {
            FocusedControlType = type;
            Index = idx;
        }
    }

    public class RequestLocationChangedEventArgs : EventArgs
    {
        public string Location { get; set; }
        public string Encode { get; set; }

        /// <summary>
        /// Encode is not set here and stays null unless the raiser assigns it.
        /// </summary>
        public RequestLocationChangedEventArgs(string location)
        {
            Location = location;
        }
    }

    public class RequestPasswordChangedEventArgs : EventArgs
    {
        public string Password { get; set; }

        public RequestPasswordChangedEventArgs(string pass)
        {
            Password = pass;
        }
    }

    public class RequestStatusTextChangedEventArgs : EventArgs
    {
        public string StatusText { get; set; }

        public RequestStatusTextChangedEventArgs(string text)
        {
            StatusText = text;
        }
    }

    public class RequestTabStateChangeEventArgs : EventArgs
    {
        public RequestTabState State { get; set; }
        public bool IsActive { get; set; }
        public string Url { get; set; }
        public int No { get; set; }
        public ImageSource Icon { get; set; }
        public AppType AppType { get; set; }
        public object TempObject { get; set; }

        /// <summary>
        /// OpenNewWindow機能で実際に画面が作られたタブかどうかのフラグ
        /// </summary>
        [DefaultValue(false)]
        public bool IsCreatedByNewWindowEvent { get; set; }

        /// <summary>
        /// DefaultValue is metadata for designers and serializers only and does not initialize the
        /// property, which is why every constructor below assigns false itself.
        /// </summary>
        [DefaultValue(false)]
        public bool IsUserAct { get; set; }

        public bool IsIconChange { get; set; }

        public bool IsDlClose { get; set; }

        /// <summary>
        /// All three constructors set this to -1, so a handler sees -1 unless the raiser assigns a
        /// number.
        /// </summary>
        public int BackupTabNo { get; set; }

        public RequestTabStateChangeEventArgs(RequestTabState state, int no)
        {
            State = state;
            No = no;
            IsUserAct = false;
            IsIconChange = false;
            IsDlClose = false;
            BackupTabNo = -1;
        }

        /// <summary>
        /// This overload leaves No at 0 and Icon null; handlers of states raised this way should
        /// read IsActive and Url instead.
        /// </summary>
        public RequestTabStateChangeEventArgs(RequestTabState state, bool isact, string url)
        {
            State = state;
            IsActive = isact;
            Url = url;
            IsUserAct = false;
            IsIconChange = false;
            IsDlClose = false;
            BackupTabNo = -1;
        }

        /// <summary>
        /// The title argument is stored in Url, so for this overload handlers read the title from
        /// Url, not a web address.
        /// </summary>
        public RequestTabStateChangeEventArgs(RequestTabState state, int no, ImageSource icon, string title)
        {
            State = state;
            No = no;
            Icon = icon;
            Url = title;
            IsUserAct = false;
            IsIconChange = false;
            IsDlClose = false;
            BackupTabNo = -1;
        }
    }

    public class RequestSecurityStateChangedEventArgs : EventArgs
    {
        public bool IsSecure { get; set; }
        /// <summary>
        /// Nullable, so null is a third answer besides true and false; the parameterless
        /// constructor leaves it null and IsSecure false.
        /// </summary>
        public bool? IsTrustSite { get; set; }

        public RequestSecurityStateChangedEventArgs()
        {

        }

        public RequestSecurityStateChangedEventArgs(bool isSecure, bool? isTrust)
        {
            IsSecure = isSecure;
            IsTrustSite = isTrust;
        }
    }

    public class SelectedTreeDataChangedEventArgs : EventArgs
    {
        public SelectedTreeDataChangedEventArgs(WpfCommonLib.TreeDataViewModel data)
        {
            TreeData = data;
        }

        public WpfCommonLib.TreeDataViewModel TreeData { get; set; }
    }

    public class TreeItemDoubleClickEventArgs : EventArgs
    {
        public TreeItemDoubleClickEventArgs(WpfCommonLib.TreeDataViewModel item)
        {
            SelItem = item;
            // IsOpenNewWindow is not assigned and stays false until the raiser sets it.
            IsOpenNewTab = false;
        }

        public WpfCommonLib.TreeDataViewModel SelItem { get; set; }
        public bool IsOpenNewTab { get; set; }
        public bool IsOpenNewWindow { get; set; }
    }

    public class TreeItemDropEventArgs : RoutedEventArgs
    {
        public TreeItemDropEventArgs(RoutedEvent eve, WpfCommonLib.TreeDataViewModel source, WpfCommonLib.TreeDataViewModel target, bool isBefore) 
        { 
            // RoutedEvent must be set before the args are passed to RaiseEvent, which throws when
            // it is null; taking it in the constructor keeps that from being forgotten.
            RoutedEvent = eve;
            SourceData = source;
            TargetData = target;
            IsInsertBefore = isBefore;
        }

        public WpfCommonLib.TreeDataViewModel SourceData { get; set; }
        public WpfCommonLib.TreeDataViewModel TargetData { get; set; }
        public bool IsInsertBefore { get; set; }
    }
} // namespace SecureBrowserUserControl
