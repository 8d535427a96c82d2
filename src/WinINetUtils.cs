/*
 * Tells WinINet that the proxy settings in the registry have changed and makes it reread them.
 */
using System;
using System.Runtime.InteropServices;

namespace IPChum
{
    /// <summary>
    /// 通过wininet.dll通知WinINet代理设置已改动
    /// </summary>
    internal static class WinINetUtils
    {
        private const int INTERNET_OPTION_REFRESH = 37;
        private const int INTERNET_OPTION_SETTINGS_CHANGED = 39;

        [DllImport("wininet.dll", SetLastError = true)]
        private static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);

        /// <summary>
        /// 通知设置已改动并刷新，使新的代理设置生效
        /// </summary>
        internal static void Notify_OptionSettingChanges()
        {
            // A zero handle applies each option globally instead of to one connection; the bool
            // results are not checked.
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0);
            // Refresh comes after the change notice so that the proxy data is reread once it has
            // been marked changed.
            InternetSetOption(IntPtr.Zero, INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);
        }
    }
}
