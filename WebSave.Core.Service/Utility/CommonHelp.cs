/*
 * Static helpers that open a URL in a browser and turn automatic start at Windows logon on or off
 * through the Run registry key.
 */
using System.Diagnostics;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace WebSave.Core.Service.Utility
{
    public class CommonHelp
    {
        /// <summary>
        /// 用网页IE打开一个网址,URL:网址名称
        /// </summary> 
        /// <param name="URL">url的网址</param>
        public static void OpenExplore(string URL)
        {
            try
            {
                // Passing a URL as the file name lets the shell open it with the default handler.
                // If that throws, Internet Explorer is started directly with the URL, and a second
                // failure is ignored.
                Process.Start(URL);
            }
            catch
            {
                try
                {
                    Process.Start("IExplore.exe", URL);
                }
                catch
                { }
            }
        }
        
        /// <summary>
        /// 设置开机启动
        /// </summary>
        /// <param name="Started">是否开启</param>
        /// <param name="name">软件名称(英文)</param>
        /// <param name="path">exe的文件名称</param>
        public static void SetAutoRun(bool Started, string name, string path)
        {
            try
            {
                RegistryKey HKLM = Registry.LocalMachine;
                // Writing under HKEY_LOCAL_MACHINE normally needs administrator rights. Any
                // exception, including access denied, is swallowed by the catch, so the caller
                // gets no sign of failure.
                RegistryKey Run = HKLM.CreateSubKey(@"SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run\\");
                if (Started)
                {
                    Run.SetValue(name, path);
                    HKLM.Close();
                }
                else
                {
                    // The value is deleted only when it exists, so disabling autorun for a name
                    // that was never registered does nothing.
                    if (Run.GetValue(name) != null)
                    {
                        Run.DeleteValue(name);
                        HKLM.Close();
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// 启动谷歌浏览器
        /// </summary>
        public static void OpenChrome()
        {
            Process proc = new Process();
            proc.StartInfo.FileName = "chrome.exe"; 
            // This method has no try, so a failure to start chrome.exe throws to the caller.
            proc.Start();
        }

    }
}
