namespace DWCTRLLib
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The coclass interface: the default dispinterface joined with the event interface, created
    /// as DwCtrlClass.
    /// </summary>
    [ComImport, Guid("029702B5-2CAD-11D4-8666-00E0293E6895"), CoClass(typeof(DwCtrlClass))]
    public interface DwCtrl : _DDwCtrl, _DDwCtrlEvents_Event
    {
    }

    /// <summary>
    /// The control's source dispinterface; its IID is the one the event provider looks up.
    /// </summary>
    [ComImport, Guid("029702B6-2CAD-11D4-8666-00E0293E6895"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface _DDwCtrlEvents
    {
    }

    /// <summary>
    /// The managed event interface of _DDwCtrlEvents, served by _DDwCtrlEvents_EventProvider.
    /// </summary>
    [ComEventInterface(typeof(_DDwCtrlEvents), typeof(_DDwCtrlEvents_EventProvider)), TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface _DDwCtrlEvents_Event
    {
    }
}
