// Stand-in for the mshtml interop assembly (Microsoft.mshtml), which no registry serves.
// Only the three interfaces and the members that WpfCommonLib's ScriptErrorEventArgs reads.
namespace mshtml
{
    /// <summary>HTML document: the window that holds it.</summary>
    public interface IHTMLDocument2
    {
        IHTMLWindow2 parentWindow { get; }
    }

    /// <summary>Browser window: the event being handled at the moment, null when none.</summary>
    public interface IHTMLWindow2
    {
        object @event { get; }
    }

    /// <summary>Event object: reads a named attribute of the event (errorLine, errorMessage, ...).</summary>
    public interface IHTMLEventObj2
    {
        object getAttribute(string strAttributeName, int lFlags = 0);
    }
}
