/*
 * Turns the current user's Internet Settings proxy on and off, sets its server address and reads
 * it back, all through registry values. ProxyUtils holds the key path and passes each read and
 * write to RegUtils, which opens the chosen hive, reads or writes one value, and after each write
 * calls User32Utils and WinINetUtils. EnableProxy and DisableProxy also patch the binary
 * DefaultConnectionSettings value under the Connections subkey. GetProxyName reads the address
 * only after checking GetProxyStatus.
 */
using System;
using System.Net.NetworkInformation;
using System.Management;
using Microsoft.Win32;

namespace IPChum
{
    public class ProxyUtils
    {
        /// <summary>
        /// One instance serves every read and write of this object; RegUtils keeps no state between
        /// calls.
        /// </summary>
        private RegUtils _regUtils = new RegUtils();
        /// <summary>
        /// Relative to HKEY_CURRENT_USER; the trailing backslash lets "Connections" be appended
        /// directly to form the subkey path.
        /// </summary>
        private string IERegKey = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings\";

        /// <summary>
        /// ProxyUtils构造函数：初始化注册表操作类
        /// 用于对于代理的一些操作，如设置代理等
        /// </summary>
        public ProxyUtils() { }
        /// <summary>
        /// 设置代理服务器名称
        /// </summary>
        /// <param name="ProxyAddress">IP地址</param>
        public void SetProxyName(String ProxyAddress)
        {
            String sRealKey = "ProxyServer";

            // A string value is stored as REG_SZ by RegistryKey.SetValue.
            _regUtils.SetKeyValue(RegUtils.RegKeyType.CurrentUser, IERegKey, sRealKey, ProxyAddress);
        }
        /// <summary>
        /// 激活代理服务器设置
        /// </summary>
        /// <param name="ProxyAddress">IP地址</param>
        public void EnableProxy(String ProxyAddress)
        {
            String sRealKey = "ProxyEnable";
            Object resultObj = null;
            String sResult = String.Empty;
            // 判断当前是否已经设置好相同的代理设置
            _regUtils.GetKeyValue(RegUtils.RegKeyType.CurrentUser, IERegKey, "ProxyServer", out resultObj);
            if (resultObj != null)
            {
                sResult = (String)resultObj;
            }
            // Rewrites ProxyServer only when it differs, so an unchanged address costs no extra
            // write and no extra notification.
            if (sResult != ProxyAddress)
            {
                // 设置代理服务器参数
                SetProxyName(ProxyAddress);
            }
            // 启动代理
            _regUtils.SetKeyValue(RegUtils.RegKeyType.CurrentUser, IERegKey, sRealKey, 1);
            // Cleared so a missing DefaultConnectionSettings value cannot leave the old
            // ProxyServer string in resultObj.
            resultObj = null;

            // 启动高级代理设置
            byte[] szData;
            char[] szChar;
            String sChar = null;
            String szRealKey = IERegKey + @"Connections";
            _regUtils.GetKeyValue(RegUtils.RegKeyType.CurrentUser, szRealKey, "DefaultConnectionSettings", out resultObj);
            if (resultObj != null)
            {
                szData = (byte[])resultObj;
                szChar = new char[szData.Length];

                for (int i = 0; i < szData.Length; i++)
                {
                    if (i == 8)
                    {
                        szData[i] = 3;
                    }
                    szChar[i] = (char)szData[i];
                }

                sChar = new string(szChar);

                // The old address is replaced inside the blob only if it was non-empty and appears
                // there; otherwise only the index-8 change is written.
                if (sResult.Length > 0 && sChar.IndexOf(sResult) >= 0)
                {
                    szChar[12] = (char)ProxyAddress.Length;
                    // Code page 28591 (ISO-8859-1) maps chars 0–255 back to the same byte values,
                    // so the round trip keeps every byte. When the new address is a different
                    // length, every later byte shifts.
                    _regUtils.SetKeyValue(RegUtils.RegKeyType.CurrentUser, szRealKey, "DefaultConnectionSettings", System.Text.Encoding.GetEncoding(28591).GetBytes(new string(szChar).Replace(sResult, ProxyAddress)));
                }
                else
                {
                    _regUtils.SetKeyValue(RegUtils.RegKeyType.CurrentUser, szRealKey, "DefaultConnectionSettings", System.Text.Encoding.GetEncoding(28591).GetBytes(new string(szChar)));
                }
            }
        }
        /// <summary>
        /// 关闭代理服务器设置
        /// </summary>
        public void DisableProxy()
        {
            String sRealKey = "ProxyEnable";

            _regUtils.SetKeyValue(RegUtils.RegKeyType.CurrentUser, IERegKey, sRealKey, 0);

            // 启动默认设置
            byte[] szData;
            Object resultObj = null;
            String szRealKey = IERegKey + @"Connections";
            _regUtils.GetKeyValue(RegUtils.RegKeyType.CurrentUser, szRealKey, "DefaultConnectionSettings", out resultObj);
            if (resultObj != null)
            {
                szData = (byte[])resultObj;
                // Only index 8 is changed, to 1, and the loop stops there. Blobs of 8 bytes or
                // fewer are written back unchanged.
                for (int i = 0; i < szData.Length; i++)
                {
                    if (i == 8)
                    {
                        szData[i] = 1;
                        break;
                    }
                }
                // Written back as raw bytes, with no string conversion as in EnableProxy.
                _regUtils.SetKeyValue(RegUtils.RegKeyType.CurrentUser, szRealKey, "DefaultConnectionSettings", szData);
            }
        }
        /// <summary>
        /// 获取代理服务器名称
        /// </summary>
        /// <returns>IP地址</returns>
        public String GetProxyName()
        {
            // While the proxy is off, "" is returned even if a ProxyServer value is stored.
            if (this.GetProxyStatus() == 0)
            {
                return "";
            }

            String sRealKey = "ProxyServer";
            Object resultObj = null;
            _regUtils.GetKeyValue(RegUtils.RegKeyType.CurrentUser, IERegKey, sRealKey, out resultObj);

            if (resultObj == null)
            {
                return "";
            }
            else
            {
                return (String)resultObj;
            }
        }
        /// <summary>
        /// 获取代理状态
        /// </summary>
        /// <returns>0关闭 1打开</returns>
        public int GetProxyStatus()
        {
            String sRealKey = "ProxyEnable";
            Object resultObj = null;
            _regUtils.GetKeyValue(RegUtils.RegKeyType.CurrentUser, IERegKey, sRealKey, out resultObj);

            if (resultObj == null)
            {
                return 0;
            }
            else
            {
                // ProxyEnable must be stored as a DWORD, because unboxing any other type to int
                // throws InvalidCastException.
                return (int)resultObj;
            }
        }
    }

    /// <summary>
    /// 通过这个类操作注册表，支持读取和设置注册表
    /// </summary>
    internal class RegUtils
    {
        internal RegUtils() { }

        /// <summary>
        /// 定义注册表类型枚举
        /// </summary>
        internal enum RegKeyType
        {
            /// <summary>
            /// 属性HKEY_CURRENT_USER
            /// </summary>
            CurrentUser = 1,
            /// <summary>
            /// 属性HKEY_LOCAL_MACHINE
            /// </summary>
            LocalMachine = 2
        }

        /// <summary>
        /// 获取注册表指定值，若不存在则返回null
        /// </summary>
        /// <param name="KeyType">HKEY_CURRENT_USER或HKEY_LOCAL_MACHINE</param>
        /// <param name="RegKey">注册表地址</param>
        /// <param name="Name">注册值名称</param>
        /// <param name="Value">读取的数值</param>
        internal void GetKeyValue(RegKeyType KeyType, string RegKey, string Name, out object Value)
        {
            Microsoft.Win32.RegistryKey regKey = null;
            switch (KeyType)
            {
                case RegKeyType.CurrentUser:
                    regKey = Microsoft.Win32.Registry.CurrentUser;
                    break;
                case RegKeyType.LocalMachine:
                    regKey = Microsoft.Win32.Registry.LocalMachine;
                    break;
                default:
                    break;
            }
            // This method never creates the subkey; without it, Value is null.
            regKey = regKey.OpenSubKey(RegKey);
            // When the subkey exists but the name does not, GetValue also gives null.
            Value = regKey?.GetValue(Name);
            regKey?.Close();
        }
        /// <summary>
        /// 设置注册表指定值
        /// </summary>
        /// <param name="KeyType">HKEY_CURRENT_USER或HKEY_LOCAL_MACHINE</param>
        /// <param name="RegKey">注册表地址</param>
        /// <param name="Name">注册值名称</param>
        /// <param name="Value">写数值</param>
        internal void SetKeyValue(RegKeyType KeyType, String RegKey, String Name, Object Value)
        {
            Microsoft.Win32.RegistryKey regKey = null;
            switch (KeyType)
            {
                case RegKeyType.CurrentUser:
                    regKey = Microsoft.Win32.Registry.CurrentUser;
                    break;
                case RegKeyType.LocalMachine:
                    regKey = Microsoft.Win32.Registry.LocalMachine;
                    break;
                default:
                    break;
            }
            // The subkey must already exist and be writable. This method does not create it.
            regKey = regKey.OpenSubKey(RegKey, true);
            // RegistryKey.SetValue picks the registry type from the runtime type: int becomes
            // DWORD, byte[] becomes BINARY, and string becomes SZ.
            regKey.SetValue(Name, Value);
            regKey.Close();

            // 通知Windows组件改动设置生效（实时更新）
            User32Utils.Notify_SettingChange();
            WinINetUtils.Notify_OptionSettingChanges();
        }
    }
}
