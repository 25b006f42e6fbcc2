/*
 * Callback returning an int status; fills pbSecurityId's buffer and updates pcbSecurityId by ref.
 */
using System;

namespace SecureBrowserUserControl
{
    public delegate int GetSecurityIdEventHandler(string pwszUrl, IntPtr pbSecurityId, ref uint pcbSecurityId, uint dwReserved);
}
