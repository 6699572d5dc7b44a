using System;
using System.Diagnostics;
using WebSave.Core.Service.Utility;
using WebSave.Core.Service.Utility.Serialize;
using System.Net;
using System.IO;

namespace WebSave.Core.Service
{
    /// <summary>
    /// 版本检查
    /// </summary>
    public class VersionCheck
    {
        public const string Version = "1.2.8.220";//SP5版本号要大于SP2的，！！！！！！由于之前没有数据，所以此版本号从SP5的升级版开始
        public const string ChromeExVersion = "1.1.7.80";//chrome扩展插件版本号

        private const string UpdateProcessName = "WebSave.AutoUpdateV1.0.exe";

        private VersionCheckModel versionCheckmodel;

        /// <summary>
        /// 判断是否有新版本
        /// </summary>
        /// <returns>是否有新版本</returns>
        public bool HasNewVersion()
        {
            try
            {
                string html = GetVersionCheckPageHtml();
                this.versionCheckmodel = AnalysisVersionCheckPageHtml(html);


                // The version check is plain string inequality, so any different value, older or
                // newer, counts as new.
                if (this.versionCheckmodel != null
                    && this.versionCheckmodel.LatestVersion != VersionCheck.Version
                    && !string.IsNullOrEmpty(this.versionCheckmodel.LatestDownLoadURL) && this.versionCheckmodel.LatestDownLoadURL.ToLower().StartsWith("https://"))
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Network and parsing errors are logged and reported as no update.
                LogService.LogError("检查更新异常：" + ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// 执行更新
        /// </summary>
        public string RunUpdate()
        {
            // GetProcessesByName expects a name without the .exe extension, which is why the
            // extension is removed here.
            Process[] ps = Process.GetProcessesByName(UpdateProcessName.Replace(".exe", ""));
            if (ps.Length > 0)
            {
                return "已有更新程序在运行";
            }

            Process.Start(AppDomain.CurrentDomain.BaseDirectory + UpdateProcessName, this.versionCheckmodel.LatestDownLoadURL);

            // The whole process exits right after the updater starts, so the return below is not
            // reached once Process.Start succeeds.
            Environment.Exit(0);
            return string.Empty;
        }

        /// <summary>
        /// 获取版本检查页的html
        /// </summary>
        /// <returns>页面html</returns>
        private string GetVersionCheckPageHtml()
        {
            string html =  string.Empty;
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create("https://update.example/PdfNewVersion/index.html");
            using (HttpWebResponse webResp = (HttpWebResponse)webRequest.GetResponse())
            {
                // A non-OK response that does not throw leaves the text empty, and the parser then
                // finds no match and returns null.
                if (webResp.StatusCode == HttpStatusCode.OK)
                {
                    using (StreamReader sr = new StreamReader(webResp.GetResponseStream()))
                    {
                        html = sr.ReadToEnd();
                    }
                }
            }
            return html;
        }

        /// <summary>
        /// 解析新版本页的html
        /// </summary>
        private VersionCheckModel AnalysisVersionCheckPageHtml(string strHtml)
        {
            string pattern = "#SaveWebPage_VersionCheck_Begin#.+#SaveWebPage_VersionCheck_End#";
            // Multiline only changes how ^ and $ match, so . still stops at line breaks. Both
            // markers and the JSON must therefore sit on one line, and the greedy .+ runs to the
            // last end marker on that line.
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(pattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Multiline);
            System.Text.RegularExpressions.MatchCollection mc = re.Matches(strHtml);
            if (mc.Count > 0)
            {
                string strMatchValue = mc[0].Value;// 获取匹配到的字符串


                //清理非法字符
                strMatchValue = strMatchValue.Replace("#SaveWebPage_VersionCheck_Begin#", "");
                // For example,
                // #SaveWebPage_VersionCheck_Begin#{"LatestVersion":"a"}#SaveWebPage_VersionCheck_End#
                // leaves {"LatestVersion":"a"} for the JSON parser.
                strMatchValue = strMatchValue.Replace("#SaveWebPage_VersionCheck_End#", "");

                return JSON.Deserialize<VersionCheckModel>(strMatchValue);
            }
            return null;
        }
    }

    /// <summary>
    /// 版本检查结果
    /// </summary>
    class VersionCheckModel
    {
        /// <summary>
        /// 最新版本
        /// </summary>
        public string LatestVersion { get; set; }
        /// <summary>
        /// 更新说明
        /// </summary>
        public string UpdateInfo { get; set; }
        /// <summary>
        /// 最新版本下载网址
        /// </summary>
        public string LatestDownLoadURL { get; set; }
    }
}
