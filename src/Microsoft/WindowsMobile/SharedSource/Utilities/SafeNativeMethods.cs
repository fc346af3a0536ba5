/*
 * Declares P/Invoke entry points for the Windows CE registry functions in coredll.dll. Each
 * returns a Win32 error code, which is zero on success, and handles from the open and create calls
 * must be released with RegCloseKey.
 */
namespace Microsoft.WindowsMobile.SharedSource.Utilities
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    public sealed class SafeNativeMethods
    {
        [DllImport("coredll.dll", EntryPoint = "RegOpenKeyEx")]
        public static extern int RegOpenKeyEx(
            IntPtr hKey,
            string lpSubKey,
            int ulOptions,
            int samDesired,
            ref IntPtr phkResult);

        [DllImport("coredll.dll", EntryPoint = "RegCloseKey")]
        public static extern int RegCloseKey(
            IntPtr hKey);

        [DllImport("coredll.dll", EntryPoint = "RegDeleteKey")]
        public static extern int RegDeleteKey(
            IntPtr hKey,
            string lpSubKey);

        /// <summary>
        /// lpdwDisposition reports whether a new key was created or an existing one was opened.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "RegCreateKeyEx")]
        public static extern int RegCreateKeyEx(
            IntPtr hKey,
            string lpSubKey,
            int reserved,
            string lpClass,
            int dwOptions,
            int samDesired,
            IntPtr lpSecurityAttributes,
            ref IntPtr phkResult,
            ref IntPtr lpdwDisposition);

        /// <summary>
        /// dbData is the number of bytes of lpData to store, and dwType tells how those bytes are
        /// read.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "RegSetValueEx")]
        public static extern int RegSetValueEx(
            IntPtr hKey,
            string lpValueName,
            int reserved,
            int dwType,
            byte[] lpData,
            int dbData);

        /// <summary>
        /// lpcbData holds the buffer size in bytes on entry and the size of the data on return; if
        /// the buffer is too small the call fails and reports the size needed.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "RegQueryValueEx")]
        public static extern int RegQueryValueEx(
            IntPtr hKey,
            string lpValueName,
            int reserved,
            ref int dwType,
            byte[] lpData,
            ref int lpcbData);

        /// <summary>
        /// lpcName gives the StringBuilder capacity in characters and is overwritten with the name
        /// length, so it must be reset before each call; keys are enumerated by raising dwIndex
        /// from 0 until the call stops returning success.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "RegEnumKeyEx")]
        public static extern int RegEnumKeyEx(
            IntPtr hKey,
            int dwIndex,
            StringBuilder lpName,
            ref int lpcName,
            IntPtr lpReserved,
            IntPtr lpClass,
            IntPtr lpcbClass,
            IntPtr lpftLastWriteTime);
    }
}
