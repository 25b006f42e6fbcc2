/*
 * Callback returning an int status; the policy byte comes back through out pPolicy.
 */
namespace SecureBrowserUserControl
{
    public delegate int ProcessUrlActionEventHandler(string pwszUrl, int dwAction, out byte pPolicy, int cbPolicy, byte pContext, int cbContext, int dwFlags, int dwReserved);
}
