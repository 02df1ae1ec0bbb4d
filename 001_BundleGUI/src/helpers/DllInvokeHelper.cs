/*
 * Loads a native DLL by path when constructed and hands out managed delegates for its exports,
 * found with GetProcAddress and wrapped by Marshal.GetDelegateForFunctionPointer. The library is
 * released either by Free or by the finalizer.
 */
using System;
using System.Runtime.InteropServices;
namespace BundleGUI.helpers
{
    public class DllInvokeHelper
    {
        private IntPtr hLib;

        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
        private static extern IntPtr LoadLibrary(string path);

        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]
        private static extern IntPtr GetProcAddress(IntPtr lib, String funcName);

        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
        private static extern bool FreeLibrary(IntPtr lib);

        public DllInvokeHelper(String dllPath)
        {
            hLib = LoadLibrary(dllPath);
        }

        /// <summary>
        /// The finalizer also calls FreeLibrary; after Free it receives IntPtr.Zero.
        /// </summary>
        ~DllInvokeHelper()
        {
            FreeLibrary(hLib);
        }

        public void Free()
        {
            FreeLibrary(hLib);
            // Zeroing the handle means later Invoke calls look up exports with a null module
            // handle instead of the released one.
            hLib = IntPtr.Zero;
        }

        public Delegate Invoke(String APIName, Type t)
        {
            IntPtr api = GetProcAddress(hLib, APIName);
            // t must be a delegate type whose signature matches the export. The returned delegate
            // stays usable only while the library remains loaded.
            return (Marshal.GetDelegateForFunctionPointer(api, t));
        }
    }
}
