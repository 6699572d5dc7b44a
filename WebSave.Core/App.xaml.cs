/*
 * Sets up process-wide handling so that unhandled exceptions show their message in a message box,
 * and registers the executable to start automatically with a "MinShow" argument. It also starts a
 * background loop that every three minutes forces a garbage collection and asks Windows to trim
 * the working set. GetRunningInstance finds another copy of the same executable, and IsFirstRun
 * builds on it.
 */
using System;
using System.Windows;
using WebSave.Core.Service.Utility;
using System.Windows.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace WebSave.Core
{
    /// <summary>
    /// App,xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public App()
        {      

           #region 系统全局未处理异常捕获

            // This handler covers exceptions from any thread, while the dispatcher handler on the
            // next line only sees exceptions from the UI thread.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            DispatcherUnhandledException += App_DispatcherUnhandledException; 
            #endregion

            // The value stored for autorun is the executable path followed by " MinShow" as its
            // argument.
            CommonHelp.SetAutoRun(true, System.Windows.Forms.Application.ProductName, System.Windows.Forms.Application.ExecutablePath + " MinShow");

            // BeginInvoke runs ClearMemoryThread on a thread-pool thread; since that method never
            // returns, the pool thread stays occupied for the life of the process.
            Action action = new Action(ClearMemoryThread);
            action.BeginInvoke(null, null);
        }

        /// <summary>
        /// Returns true when GetRunningInstance finds no other process running the same executable.
        /// </summary>
        public bool IsFirstRun()
        {
            return GetRunningInstance() == null;
        }

        /// <summary>
        /// 获取正在运行的实例，没有运行的实例返回null;
        /// </summary>
        public Process GetRunningInstance()
        {
            Process currentProcess = Process.GetCurrentProcess();
            string fileName = currentProcess.MainModule.FileName;

            // Same-named processes are filtered by a case-insensitive full-path match and a
            // different Id, so an identically named exe from another folder is not counted; the
            // first match wins.
            Process[] processes = Process.GetProcessesByName(currentProcess.ProcessName);

            //遍历与当前进程名称相同的进程列表
            foreach (Process process in processes)
            {
                //如果实例已经存在则忽略当前进程 
                if (process.MainModule.FileName.ToLower() == fileName.ToLower() && process.Id != currentProcess.Id)
                {
                    return process;
                }
            }
            return null;
        }

        void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Exception ex = e.Exception;
            if (ex != null)
                MessageBox.Show(ex.Message);
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
                MessageBox.Show(ex.Message);
        }

        public void ClearMemoryThread()
        {
            while (true)
            {
                // 3 * 60 * 1000 = 180000 ms between passes.
                System.Threading.Thread.Sleep(3 * 60 * 1000);//3分钟清理一次
                // Any exception from a pass is discarded so the loop keeps running.
                try
                {
                    ClearMemory();
                }
                catch
                {

                }
            }
        }

        [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize")]
        public static extern int SetProcessWorkingSetSize(IntPtr process, int minSize, int maxSize);
        public static void ClearMemory()
        {
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Passing -1 for both sizes asks Windows to remove as many pages as possible from
                // the process working set.
                SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, -1, -1);
            }
        }
    }
}
