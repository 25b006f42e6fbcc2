/*
 * Lets .NET code drive a COM control through its IDispatch interface. Each call is sent by the
 * DispId number attached to it, not by its position in the interface, so the numbers must match
 * what the control exposes. No member has a managed body; the runtime forwards every call to the
 * underlying COM object. Return values come back as bool or int, and a few int methods also write
 * results into ref parameters.
 */
namespace DWCTRLLib
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;
    
    
    /// <summary>
    /// The Guid must match the interface ID the control publishes, because casting a COM object to
    /// this type asks that object for this exact ID. FHidden only keeps the interface out of type
    /// browsers, and InterfaceIsIDispatch routes every call through IDispatch by DispId.
    /// </summary>
    [ComImport()]
    [Guid("029702B5-2CAD-11d4-8666-00E0293E6895")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FHidden)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DDwCtrl
    {
        /// <summary>
        /// The path crosses to COM as a BSTR, a length-prefixed UTF-16 string. The bool result is
        /// whatever the control reports, and it is not turned into an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(3)]
        bool LoadFile([MarshalAs(UnmanagedType.BStr)] string szFilePath);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(4)]
        bool CloseFile();
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(5)]
        bool Rotate90();
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(6)]
        bool Rotate180();
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(7)]
        bool Rotate270();
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(8)]
        void GotoFirstPage();
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(9)]
        void GotoLastPage();
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(10)]
        void GotoNextPage();
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(11)]
        void GotoPreviousPage();
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(12)]
        void SetShowAnnotation(bool bShow);
        
        /// <summary>
        /// The int is handed to the control unchanged, so this side does no range checking on it.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(13)]
        void SetZoom(int nPercent);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(14)]
        void SetZoomWithWidth();
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(15)]
        void SetZoomWithHeight();
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(16)]
        void SetZoomWithPage();
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(17)]
        void PrintWithDialog();
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(18)]
        void AboutBox();
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(19)]
        void SetCurrentPage(int nPage);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(20)]
        void ShowStandardToolBar(bool bShow);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(21)]
        void ShowSheafBar(bool bShow);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(22)]
        void ShowStatusBar(bool bShow);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(23)]
        bool IsStandardToolBarVisible();
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(24)]
        bool IsSheafBarVisible();
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(25)]
        bool IsStatusBarVisible();
        
        /// <summary>
        /// The page number reported here uses the same numbering as the argument to SetCurrentPage
        /// at DispId 19. Both are plain ints with no conversion on the managed side.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(26)]
        int GetCurrentPage();
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(27)]
        int GetZoom();
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(28)]
        int GetZoomType();
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(29)]
        void PrintNoDialog();
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(30)]
        bool IsSheafViewMode();
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(31)]
        void SetSheafViewMode(bool bSheaf);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(32)]
        bool IsCharDrawAdvance();
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(33)]
        void SetCharDrawAdvance(bool bDrawAdvance);
        
        /// <summary>
        /// This takes the same path argument as LoadFile plus an int that is passed through as is.
        /// The extra int is the only difference in signature between the two.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(34)]
        bool LoadFileEx([MarshalAs(UnmanagedType.BStr)] string szFilePath, int lLoadParam);
        
        /// <summary>
        /// The handle is typed as a 32-bit int through the OLE_HANDLE alias and is passed by value.
        /// Because of that, the control cannot write a value back through it, and the int return is
        /// the only result the caller gets.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(35)]
        int GetThumbnailImageHandle(int nPage, [ComAliasName("stdole.OLE_HANDLE")] int phDIB);
        
        /// <summary>
        /// The caller's variable is passed by reference, so the control may overwrite it with the
        /// queried value. The int return is a separate result, and the caller must initialise the
        /// variable before the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(36)]
        int GetDocumentInformation(int nType, ref int pnVal);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(37)]
        int GetPageInformation(int nPage, int nType, ref int pnVal);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(38)]
        int SetBaseViewPosition(int nPositionType);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(39)]
        int SetBaseViewPagePoint(int nPositionType, int x, int y);
        
        /// <summary>
        /// This reads back into a ref variable what SetBaseViewPosition at DispId 38 accepts. The
        /// int return stays separate from that output.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(40)]
        int GetBaseViewPosition(ref int pnPositionType);
        
        /// <summary>
        /// Both ref ints may be overwritten on return, and the first argument is passed by value. A
        /// caller that reads only one coordinate must still supply variables for both.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(41)]
        int GetBaseViewPagePoint(int nPositionType, ref int pnHorPos, ref int pnVerPos);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(42)]
        int SaveDocument();
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(43)]
        int SetEditMode(int nMode);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(44)]
        int GetEditMode(ref int pnMode);
        
        /// <summary>
        /// The managed signature is identical to LoadFileEx; only the DispId differs. Each call
        /// therefore reaches a different member of the control, even though both marshal the path
        /// as a UTF-16 BSTR.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(45)]
        bool LoadFileExW([MarshalAs(UnmanagedType.BStr)] string szFilePath, int lLoadParam);
        
        /// <summary>
        /// The function ID and state pass through as raw ints. SetMenuItemShow at DispId 48 takes
        /// the same pair of arguments.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(46)]
        int SetToolBarBtnShow(int nFuncID, int nState);
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(47)]
        int UpdateToolBarBtn();
        
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(48)]
        int SetMenuItemShow(int nFuncID, int nState);
        
        /// <summary>
        /// Unlike the other show methods, this one takes a bool but returns an int result.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(49)]
        int SetContextMenuShow(bool bShow);
    }
}
