/*
 * Loads a native library by path with LoadLibrary and lets subclasses bind its exports as typed
 * delegates through LoadFunction; Dispose frees the module with FreeLibrary.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace BST
{
    public abstract class DllLoader : IDisposable
    {
        private IntPtr _moduleHandle = IntPtr.Zero;

        /// <summary>
        /// A missing file gets its own message before LoadLibrary is tried; a zero handle from
        /// LoadLibrary also throws, so an instance that was constructed holds a loaded module.
        /// </summary>
        public DllLoader(string modulePath)
        {
            if (!File.Exists(modulePath))
            {
                throw new Exception(String.Format("\"{0}\" not found.", modulePath));
            }

            this._moduleHandle = LoadLibrary(modulePath);
            if (this._moduleHandle == IntPtr.Zero)
            {
                throw new Exception(String.Format("Failed to load \"{0}\"", modulePath));
            }
        }

        protected T LoadFunction<T>(string functionName)
        {
            if (this._moduleHandle == IntPtr.Zero)
            {
                throw new Exception(String.Format("The module is not loaded."));
            }

            IntPtr functionAddress = GetProcAddress(this._moduleHandle, functionName);
            if (functionAddress == IntPtr.Zero)
            {
                throw new Exception(String.Format("Failed to retrieve the address of \"{0}\"", functionName));
            }
            // T must be a delegate type matching the export's signature; casting through object
            // lets the generic T be returned from the Delegate.
            return (T)(object)Marshal.GetDelegateForFunctionPointer(functionAddress, typeof(T));
        }

        public void Dispose()
        {
            if (this._moduleHandle != IntPtr.Zero)
            {
                FreeLibrary(this._moduleHandle);
            }
        }

        [DllImport("kernel32", SetLastError = true)]
        static extern IntPtr LoadLibrary(string lpLibFileName);

        /// <summary>
        /// GetProcAddress takes export names only as ANSI strings, hence CharSet.Ansi.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Ansi, SetLastError = true)]
        static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        [DllImport("kernel32", SetLastError = true)]
        static extern bool FreeLibrary(IntPtr hLibModule);
    }
}
