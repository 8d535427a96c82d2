/*
 * Broadcasts a setting-change message to all top-level windows so that running programs reread
 * their Internet Settings.
 */
using System;
using System.Runtime.InteropServices;

namespace IPChum
{
    /// <summary>
    /// 通过user32.dll通知所有顶层窗口设置已改动
    /// </summary>
    internal static class User32Utils
    {
        private static readonly IntPtr HWND_BROADCAST = new IntPtr(0xffff);
        private const uint WM_SETTINGCHANGE = 0x001A;
        private const uint SMTO_ABORTIFHUNG = 0x0002;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint Msg, UIntPtr wParam, String lParam, uint fuFlags, uint uTimeout, out UIntPtr lpdwResult);

        /// <summary>
        /// 广播WM_SETTINGCHANGE，让运行中的程序重新读取Internet Settings
        /// </summary>
        internal static void Notify_SettingChange()
        {
            UIntPtr result;
            // SMTO_ABORTIFHUNG with a 1000 ms timeout keeps a hung window from stalling the
            // broadcast; neither the return value nor result is read.
            SendMessageTimeout(HWND_BROADCAST, WM_SETTINGCHANGE, UIntPtr.Zero, "Internet Settings", SMTO_ABORTIFHUNG, 1000, out result);
        }
    }
}
