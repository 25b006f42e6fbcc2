using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace WpfCommonLib
{
  /// <summary>
  /// Win32 calls that FilePathHelper makes on long (\\?\ prefixed) paths.
  /// </summary>
  public static class NativeMethodsHelper
  {
    public static class Kernel32
    {
      [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
      [return: MarshalAs(UnmanagedType.Bool)]
      public static extern bool DeleteFile(string lpFileName);

      /// <summary>
      /// Text of the last Win32 error of this thread.
      /// </summary>
      public static string GetLastErrorMessage()
      {
        return GetErrorMessage(Marshal.GetLastWin32Error());
      }

      /// <summary>
      /// System text of a Win32 error code, e.g. 206 gives the "file name too long" message.
      /// </summary>
      public static string GetErrorMessage(int errorCode)
      {
        return new Win32Exception(errorCode).Message;
      }
    }
  }
}
