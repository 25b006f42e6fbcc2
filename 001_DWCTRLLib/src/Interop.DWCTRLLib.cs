/*
 * Declares the managed COM interop types for a document viewer control: an event sink helper, a
 * creatable control class whose methods pass straight to the native object, and sets of integer
 * constants that callers send to those methods or read back from them. A caller creates
 * DwCtrlClass, loads a file through LoadFile or a LoadFileEx variant, then drives paging, zoom,
 * rotation, printing, toolbars and edit state on that same instance. Every parameter and result is
 * a plain int or bool, so enum values must be cast to int going in, and results cast back to
 * compare. The sink helper's cookie is the only managed state held by any type here.
 */
namespace DWCTRLLib
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// FHidden keeps this type out of type library browsers, and ClassInterfaceType.None means no
    /// class interface is generated, so COM sees it only as _DDwCtrlEvents.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _DDwCtrlEvents_SinkHelper : _DDwCtrlEvents
    {
        /// <summary>
        /// Public and mutable, so any code holding the helper can read or change it; the
        /// constructor sets it to zero.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// Internal, so only code inside this assembly can create a helper; library consumers
        /// cannot.
        /// </summary>
        internal _DDwCtrlEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
        }
    }
    /// <summary>
    /// ComImport with this Guid makes new DwCtrlClass() ask COM for the class registered under that
    /// ID, and creation fails at runtime if it is not registered. ComSourceInterfaces takes
    /// interface names separated and ended by null characters; here it names only _DDwCtrlEvents.
    /// FCanCreate lets clients instantiate it, and FControl marks it as a control for hosting in a
    /// window.
    /// </summary>
    [ComSourceInterfaces("DWCTRLLib._DDwCtrlEvents\0\0"), Guid("029702B7-2CAD-11D4-8666-00E0293E6895"), ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl)]
    [ComImport]
    public class DwCtrlClass : _DDwCtrl, DwCtrl, _DDwCtrlEvents_Event
    {
        /// <summary>
        /// Every member has no body: InternalCall has the runtime route each call to the underlying
        /// COM object. PreserveSig keeps the declared return type as the real result, so a false or
        /// an int comes back as a plain value for the caller to check.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(3)]
        public virtual extern bool LoadFile([MarshalAs(UnmanagedType.BStr)] string szFilePath);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(4)]
        public virtual extern bool CloseFile();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(5)]
        public virtual extern bool Rotate90();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(6)]
        public virtual extern bool Rotate180();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(7)]
        public virtual extern bool Rotate270();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(8)]
        public virtual extern void GotoFirstPage();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(9)]
        public virtual extern void GotoLastPage();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(10)]
        public virtual extern void GotoNextPage();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(11)]
        public virtual extern void GotoPreviousPage();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(12)]
        public virtual extern void SetShowAnnotation(bool bShow);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(13)]
        public virtual extern void SetZoom(int nPercent);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(14)]
        public virtual extern void SetZoomWithWidth();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(15)]
        public virtual extern void SetZoomWithHeight();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x10)]
        public virtual extern void SetZoomWithPage();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x11)]
        public virtual extern void PrintWithDialog();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x12)]
        public virtual extern void AboutBox();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x13)]
        public virtual extern void SetCurrentPage(int nPage);
        /// <summary>
        /// DispIds rise by one per member from 3, written sometimes in decimal and sometimes in
        /// hex: DispId(20) equals 0x14 and sits between 0x13 and 0x15, and DispId(40) equals 0x28.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(20)]
        public virtual extern void ShowStandardToolBar(bool bShow);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x15)]
        public virtual extern void ShowSheafBar(bool bShow);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x16)]
        public virtual extern void ShowStatusBar(bool bShow);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x17)]
        public virtual extern bool IsStandardToolBarVisible();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x18)]
        public virtual extern bool IsSheafBarVisible();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x19)]
        public virtual extern bool IsStatusBarVisible();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x1a)]
        public virtual extern int GetCurrentPage();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x1b)]
        public virtual extern int GetZoom();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x1c)]
        public virtual extern int GetZoomType();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x1d)]
        public virtual extern void PrintNoDialog();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(30)]
        public virtual extern bool IsSheafViewMode();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x1f)]
        public virtual extern void SetSheafViewMode(bool bSheaf);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x20)]
        public virtual extern bool IsCharDrawAdvance();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x21)]
        public virtual extern void SetCharDrawAdvance(bool bDrawAdvance);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x22)]
        public virtual extern bool LoadFileEx([MarshalAs(UnmanagedType.BStr)] string szFilePath, int lLoadParam);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x23)]
        public virtual extern int GetThumbnailImageHandle(int nPage, [ComAliasName("stdole.OLE_HANDLE")] int phDIB);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x24)]
        public virtual extern int GetDocumentInformation(int nType, ref int pnVal);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x25)]
        public virtual extern int GetPageInformation(int nPage, int nType, ref int pnVal);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x26)]
        public virtual extern int SetBaseViewPosition(int nPositionType);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x27)]
        public virtual extern int SetBaseViewPagePoint(int nPositionType, int x, int y);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(40)]
        public virtual extern int GetBaseViewPosition(ref int pnPositionType);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x29)]
        public virtual extern int GetBaseViewPagePoint(int nPositionType, ref int pnHorPos, ref int pnVerPos);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x2a)]
        public virtual extern int SaveDocument();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x2b)]
        public virtual extern int SetEditMode(int nMode);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x2c)]
        public virtual extern int GetEditMode(ref int pnMode);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x2d)]
        public virtual extern bool LoadFileExW([MarshalAs(UnmanagedType.BStr)] string szFilePath, int lLoadParam);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x2e)]
        public virtual extern int SetToolBarBtnShow(int nFuncID, int nState);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x2f)]
        public virtual extern int UpdateToolBarBtn();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x30)]
        public virtual extern int SetMenuItemShow(int nFuncID, int nState);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(0x31)]
        public virtual extern int SetContextMenuShow(bool bShow);
    }

    /// <summary>
    /// The four corners are numbered 0 to 3 in declaration order, so reordering them changes the
    /// ints sent to native code.
    /// </summary>
    public enum XdwCtrlBasePosition
    {
        XDWCTRL_BASEPOSITION_TOPLEFT,
        XDWCTRL_BASEPOSITION_TOPRIGHT,
        XDWCTRL_BASEPOSITION_BOTTOMLEFT,
        XDWCTRL_BASEPOSITION_BOTTOMRIGHT
    }

    /// <summary>
    /// Six colors numbered 0 to 5; the name matches the XDWCTRL_DI_BINDERCOLOR query.
    /// </summary>
    public enum XdwCtrlBinderColor
    {
        XDWCTRL_BINDER_COLOR_0,
        XDWCTRL_BINDER_COLOR_1,
        XDWCTRL_BINDER_COLOR_2,
        XDWCTRL_BINDER_COLOR_3,
        XDWCTRL_BINDER_COLOR_4,
        XDWCTRL_BINDER_COLOR_5
    }

    /// <summary>
    /// FREE is 0, then each paper size is listed portrait first and landscape second. So A4
    /// landscape is 4 and B5 landscape is 10.
    /// </summary>
    public enum XdwCtrlBinderSize
    {
        XDWCTRL_SIZE_FREE,
        XDWCTRL_SIZE_A3_PORTRAIT,
        XDWCTRL_SIZE_A3_LANDSCAPE,
        XDWCTRL_SIZE_A4_PORTRAIT,
        XDWCTRL_SIZE_A4_LANDSCAPE,
        XDWCTRL_SIZE_A5_PORTRAIT,
        XDWCTRL_SIZE_A5_LANDSCAPE,
        XDWCTRL_SIZE_B4_PORTRAIT,
        XDWCTRL_SIZE_B4_LANDSCAPE,
        XDWCTRL_SIZE_B5_PORTRAIT,
        XDWCTRL_SIZE_B5_LANDSCAPE
    }

    /// <summary>
    /// Twelve values numbered 0 to 11 in order; for example, JPEG is 5. The name matches the
    /// XDWCTRL_PI_COMPRESSTYPE query.
    /// </summary>
    public enum XdwCtrlCompressType
    {
        XDWCTRL_COMPRESS_NORMAL,
        XDWCTRL_COMPRESS_LOSSLESS,
        XDWCTRL_COMPRESS_HIGHQUALITY,
        XDWCTRL_COMPRESS_HIGHCOMPRESS,
        XDWCTRL_COMPRESS_NOCOMPRESS,
        XDWCTRL_COMPRESS_JPEG,
        XDWCTRL_COMPRESS_PACKBITS,
        XDWCTRL_COMPRESS_G4,
        XDWCTRL_COMPRESS_MRC_NORMAL,
        XDWCTRL_COMPRESS_MRC_HIGHQUALITY,
        XDWCTRL_COMPRESS_MRC_HIGHCOMPRESS,
        XDWCTRL_COMPRESS_MRC
    }

    /// <summary>
    /// Numbered 0 to 8. DOCTYPE (3), BINDERCOLOR (7) and BINDERSIZE (8) match by name the
    /// XdwCtrlDocType, XdwCtrlBinderColor and XdwCtrlBinderSize enums.
    /// </summary>
    public enum XdwCtrlDocInfoParam
    {
        XDWCTRL_DI_PAGES,
        XDWCTRL_DI_VERSION,
        XDWCTRL_DI_ORIGINALDATA,
        XDWCTRL_DI_DOCTYPE,
        /// <summary>
        /// PERMISSION is 4; its name matches XdwCtrlPermission, whose values are bit flags.
        /// </summary>
        XDWCTRL_DI_PERMISSION,
        XDWCTRL_DI_SHOWANNOTATIONS,
        XDWCTRL_DI_DOCUMENTS,
        XDWCTRL_DI_BINDERCOLOR,
        XDWCTRL_DI_BINDERSIZE
    }

    public enum XdwCtrlDocType
    {
        XDWCTRL_DT_DOCUMENT,
        XDWCTRL_DT_BINDER
    }

    public enum XdwCtrlEditMode
    {
        XDWCTRL_EM_VIEW,
        XDWCTRL_EM_EDIT
    }

    /// <summary>
    /// Every member except NOERROR (0) is negative, because its high bit is set when read as a
    /// signed 32-bit int. Cast when comparing these against int results.
    /// </summary>
    public enum XdwCtrlError
    {
        XDWCTRL_E_NOERROR = 0,
        XDWCTRL_E_INVALIDARG = -2147024809,
        XDWCTRL_E_CANCELED = -2147221499,
        XDWCTRL_E_FILE_NOT_FOUND = -2147024894,
        XDWCTRL_E_ACCESSDENIED = -2147024891,
        XDWCTRL_E_BAD_FORMAT = -2147024885,
        XDWCTRL_E_OUTOFMEMORY = -2147024882,
        XDWCTRL_E_WRITE_FAULT = -2147024867,
        XDWCTRL_E_SHARING_VIOLATION = -2147024864,
        XDWCTRL_E_DISKFULL = -2147024857,
        XDWCTRL_E_INVALID_NAME = -2147024773,
        XDWCTRL_E_NEWFORMAT = -2146566140,
        XDWCTRL_E_SAVEDLOCALLY = -2146565888,
        XDWCTRL_E_DURING_COMMUNICATION = -2146565887,
        XDWCTRL_E_UNEXPECTED = -2147418113
    }

    /// <summary>
    /// Starts explicitly at 1, and each later member adds one: COPYSAVE is 1, PRINT is 4 and the
    /// last, ANNOTATION, is 47. Inserting a member here shifts every value after it.
    /// </summary>
    public enum XdwCtrlFunctionID
    {
        XDWCTRL_FN_COPYSAVE = 1,
        XDWCTRL_FN_SAVE,
        XDWCTRL_FN_SIGNANDSAVE,
        XDWCTRL_FN_PRINT,
        XDWCTRL_FN_EDIT,
        XDWCTRL_FN_COPY,
        XDWCTRL_FN_SELECTALL,
        XDWCTRL_FN_ROTATE,
        XDWCTRL_FN_FIND,
        XDWCTRL_FN_FINDPREV,
        XDWCTRL_FN_FINDNEXT,
        XDWCTRL_FN_SHOWSTDTB,
        XDWCTRL_FN_SHOWBDTB,
        XDWCTRL_FN_SHOWSTATUSB,
        XDWCTRL_FN_SHOWANN,
        XDWCTRL_FN_PAGEPROP,
        XDWCTRL_FN_SIGNLIST,
        XDWCTRL_FN_OCRTEXT,
        XDWCTRL_FN_POINTINGMODE,
        XDWCTRL_FN_SCROLLMODE,
        XDWCTRL_FN_TEXTMODE,
        XDWCTRL_FN_IMAGECOPY,
        XDWCTRL_FN_BROWSER,
        XDWCTRL_FN_DOCPROP,
        XDWCTRL_FN_DATAEXT,
        XDWCTRL_FN_SIGNSTATE,
        XDWCTRL_FN_FIRSTPAGE,
        XDWCTRL_FN_PREVPAGE,
        XDWCTRL_FN_NEXTPAGE,
        XDWCTRL_FN_LASTPAGE,
        XDWCTRL_FN_PAGEJUMP,
        XDWCTRL_FN_MAGNIFY,
        XDWCTRL_FN_VIEWPOS,
        XDWCTRL_FN_SETTINGS,
        XDWCTRL_FN_HELP,
        XDWCTRL_FN_HELPWEBSITE,
        XDWCTRL_FN_ABOUT,
        XDWCTRL_FN_THICKNESS,
        XDWCTRL_FN_SMOOTH,
        XDWCTRL_FN_FULLSCREEN,
        XDWCTRL_FN_UNDO,
        XDWCTRL_FN_CUT,
        XDWCTRL_FN_PASTE,
        XDWCTRL_FN_DELETE,
        XDWCTRL_FN_ATTRTB,
        XDWCTRL_FN_ANNTB,
        XDWCTRL_FN_ANNOTATION
    }

    /// <summary>
    /// HIDE is 0 and SHOW is 1, matching the nState argument.
    /// </summary>
    public enum XdwCtrlFunctionShow
    {
        XDWCTRL_FS_HIDE,
        XDWCTRL_FS_SHOW
    }

    /// <summary>
    /// Only two values are defined, 3 and 4; neither is a power of two.
    /// </summary>
    public enum XdwCtrlLoadParam
    {
        XDWCTRL_SILENTMODE = 3,
        XDWCTRL_COPYREAD = 4
    }

    /// <summary>
    /// Numbered 0 to 13, with the ORG and IMAGE variants after the basic width, height and
    /// resolution. PAGETYPE (2), COMPRESSTYPE (5) and DEGREE (7) match other enums by name.
    /// </summary>
    public enum XdwCtrlPageInfoParam
    {
        XDWCTRL_PI_WIDTH,
        XDWCTRL_PI_HEIGHT,
        XDWCTRL_PI_PAGETYPE,
        XDWCTRL_PI_HORRES,
        XDWCTRL_PI_VERRES,
        XDWCTRL_PI_COMPRESSTYPE,
        XDWCTRL_PI_ANNOTATIONS,
        XDWCTRL_PI_DEGREE,
        XDWCTRL_PI_ORGWIDTH,
        XDWCTRL_PI_ORGHEIGHT,
        XDWCTRL_PI_ORGHORRES,
        XDWCTRL_PI_ORGVERRES,
        XDWCTRL_PI_IMAGEWIDTH,
        XDWCTRL_PI_IMAGEHEIGHT
    }

    /// <summary>
    /// NULL is 0, FROMIMAGE is 1 and FROMAPPL is 2, matching the XDWCTRL_PI_PAGETYPE query.
    /// </summary>
    public enum XdwCtrlPageType
    {
        XDWCTRL_PGT_NULL,
        XDWCTRL_PGT_FROMIMAGE,
        XDWCTRL_PGT_FROMAPPL
    }

    /// <summary>
    /// Powers of two starting at 2, so values can be combined with | and tested with &amp;; for
    /// example, PRINT|COPY is 24. The enum has no [Flags] attribute, so ToString on a combination
    /// prints the number rather than the names.
    /// </summary>
    public enum XdwCtrlPermission
    {
        XDWCTRL_PERM_DOC_EDIT = 2,
        XDWCTRL_PERM_ANNO_EDIT = 4,
        XDWCTRL_PERM_PRINT = 8,
        XDWCTRL_PERM_COPY = 0x10
    }

    /// <summary>
    /// Each value is the angle in degrees itself (0, 90, 180, 270), not a consecutive index, so
    /// XDWCTRL_ROT_90 is 90, not 1.
    /// </summary>
    public enum XdwCtrlRotate
    {
        XDWCTRL_ROT_0,
        XDWCTRL_ROT_90 = 90,
        XDWCTRL_ROT_180 = 180,
        XDWCTRL_ROT_270 = 270
    }
}
