/*
 * Service operations that queue page-save requests, open the settings window, and serve Chrome
 * extension update data and the .crx file. Save requests wrap the URL and title in a TaskModel and
 * add it to the TaskService singleton, returning a status string. Window work goes through
 * MainWindow.SettingWindow's Dispatcher, so it runs on that window's thread whichever thread
 * handles the call.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using WebSave.Core.Service.WebPageSave;
using WebSave.Core.Service.Utility;
using System.Windows.Forms;
using System.Xml;
using System.IO;

namespace WebSave.Core.WCF
{
    public class SaveWCF : ISaveWCF
    {
        /// <summary>
        /// 测试
        /// </summary>
        public void DoWork()
        {
            // DoWork only opens the settings window.
            OpenSetting();
        }

        /// <summary>
        /// Returns "Add Task OK" as soon as the task is queued, without waiting for the save
        /// itself; any exception is logged and "Add Task Error" is returned.
        /// </summary>
        public string SaveWebPage(string url, string title)
        {
            string reString = "";
            try
            {
                TaskModel taskModel = new TaskModel()
                {
                    URL = url,
                    Title = title,
                };

                TaskService.GetInstance().AddTask(taskModel);


                reString = "Add Task OK";
            }
            catch (Exception ex)
            {
                reString = "Add Task Error";
                LogService.LogError(ex.ToString());
            }
            return reString;
        }

        /// <summary>
        /// 保存网页
        /// </summary>
        /// <param name="url"></param>
        /// <param name="title"></param>
        /// <returns></returns>
        public string SaveWebPage2(string url, string title)
        {
            string reString = "";
            try
            {
                TaskModel taskModel = new TaskModel()
                {
                    URL = url,
                    Title = title,
                };

                TaskService.GetInstance().AddTask(taskModel);

                reString = "Add Task OK";

                // The notice needs the settings window's dispatcher, so it only appears when that
                // window exists; the task is queued either way.
                if (MainWindow.SettingWindow != null)
                {
                    // Invoke blocks the call until the notice has been created and shown.
                    MainWindow.SettingWindow.Dispatcher.Invoke(new Action(() =>
                    {
                        SaveNotice win = new SaveNotice(url);
                        win.Show();

                    }));
                }

            }
            catch (Exception ex)
            {
                reString = "Add Task Error";
                LogService.LogError(ex.ToString());
            }
            return reString;
        }

        public void OpenSetting()
        {
            // Does nothing when the settings window has not been created.
            if (MainWindow.SettingWindow != null)
            {
                MainWindow.SettingWindow.Dispatcher.Invoke(new Action(() =>
                {
                    MainWindow.SettingWindow.Show();
                    // The configuration is reloaded each time the window is opened.
                    MainWindow.SettingWindow.LoadConfig();

                    // A minimized window is restored first so that Activate brings it up visibly.
                    if (MainWindow.SettingWindow.WindowState == System.Windows.WindowState.Minimized)
                        MainWindow.SettingWindow.WindowState = System.Windows.WindowState.Normal;

                    MainWindow.SettingWindow.Activate();

                }));
            }
        }

        /// <summary>
        /// 获取更新
        /// </summary>
        /// <returns></returns>
        public XmlElement GetUpdateXML()
        {
            // Template for the update2 response format that Chrome reads for extension updates;
            // {0} is the app id, {1} the download location, and {2} the version.
            string xmlStr = "<?xml version='1.0' encoding='UTF-8'?><gupdate xmlns='http://www.google.com/update2/response' protocol='2.0'><app appid='{0}'><updatecheck codebase='{1}' version='{2}' /></app></gupdate>";

            // The download location points back at this service's DownLoadCRX operation.
            xmlStr = string.Format(xmlStr, "YOUR_EXTENSION_ID", MainWindow.ServiceURL + "/DownLoadCRX", Service.VersionCheck.ChromeExVersion);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlStr);
            return xmlDoc.DocumentElement;
        }

        /// <summary>
        /// 下载CRX
        /// </summary>
        /// <returns></returns>
        public Stream DownLoadCRX()
        {
            string dirPath = AppDomain.CurrentDomain.BaseDirectory;
            // Returns null when the .crx file is absent from the application directory.
            string fileName = dirPath + @"\SaveWebPage.crx";
            if (File.Exists(fileName))
            {
                OutgoingWebResponseContext ctx = WebOperationContext.Current.OutgoingResponse;
                // FileShare.ReadWrite lets other processes keep the file open while the returned
                // stream is sent as the response body.
                FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // The content type and the Length header are set from the file before the stream
                // is returned.
                ctx.ContentType = "application/force-download";
                ctx.ContentLength = fs.Length;
                return fs;
            }
            return null;
        }
    }
}
