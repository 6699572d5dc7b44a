/*
 * Appends error text to a daily log file in a folder under the user's Documents directory. The
 * folder is created once, when the class is first used, and any failure while writing is
 * swallowed.
 */
using System;
using System.Text;
using System.IO;


namespace WebSave.Core.Service.Utility
{
    /// <summary>
    /// 日志服务
    /// </summary>
    public class LogService
    {
        /// <summary>
        /// 日志文件夹的路径
        /// </summary>
        private static string logFolder;

        /// <summary>
        /// 静态构造函数,检查文件夹如果不存在则创建
        /// </summary>
        static LogService()
        {
            logFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\SaveWebPage\RunLog\";

            if (!System.IO.Directory.Exists(logFolder))
            {
                System.IO.Directory.CreateDirectory(logFolder);
            }
        }

        /// <summary>
        /// 记录错误信息
        /// </summary>
        /// <param name="msg"></param>
        public static void LogError(string msg)
        {
            try
            {
                msg = "\r\n---------------------------------------------------------------------------------\r\n" + msg + "\r\n";

                // There is one file per local calendar day, named by its year, month and day
                // digits, so every message from the same day lands in the same file.
                string filePath = logFolder + DateTime.Now.ToString("yyyyMMdd") + ".txt";

                // Append creates the file if it is absent, and FileShare.Write lets other writers
                // keep it open at the same time.
                using (FileStream stream = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.Write))
                {
                    // Encoding.Default is the system ANSI code page, so anyone reading the log
                    // must use that same code page.
                    using (StreamWriter sw = new StreamWriter(stream, Encoding.Default))
                    {
                        sw.Write(msg);
                    }
                }
            }
            catch
            { }
        }
    }
}
