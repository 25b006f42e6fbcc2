/*
 * Callback returning an int status and writing a zone number out through pdwZone.
 */
namespace SecureBrowserUserControl
{
    public delegate int MapUrlToZoneEventHandler(string pwszUrl, out int pdwZone, int dwFlags);
}
