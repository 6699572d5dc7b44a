/*
 * Saves a web page as a PDF file in the configured folder, using a local converter or one of two
 * remote pdfcrowd methods. DoSave strips characters that are invalid in file names from the title
 * and picks an unused file path through GetFileName. It then dispatches on the configured
 * ConvertDLL. When a remote conversion throws, the local Use_ephtmltopdf conversion runs on the
 * same path as a fallback. The outcome is reported through SaveCompleteEvent with code 1 or 0, and
 * failures are also written to the log. Settings come from ConfigService.GetConfig each time they
 * are needed.
 */
using System;
using System.IO;
using System.Threading;
using ExpertPdf.HtmlToPdf;
using System.Net;
using WebSave.Core.Service.Utility;
using WebSave.Core.Service.Utility.Serialize;
using System.Web;
using pdfcrowd;
using WebSave.Core.Service.Model;

namespace WebSave.Core.Service.WebPageSave
{
    class SaveToPDF : IWebPageSave
    {
        public event EventHandler<SaveEventArg> SaveCompleteEvent;

        public SaveToPDF()
        { 
        }

        public void DoSave(string URL, string title)
        {
            try
            {
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    // A null title throws here and is reported as a failure. A title that is empty
                    // after stripping gets a timestamp name in GetFileName.
                    title = title.Replace(c.ToString(), string.Empty);
                }
                string outFile = GetFileName(title);

                switch (ConfigService.GetConfig().ConvertDLL)
                {
                    case PDFConvertDLLEnum.pdfcrowd:
                        try
                        {
                            Use_pdfcrowd(URL, outFile);
                        }
                        catch (Exception ex)
                        {
                            // The fallback runs before the logging call. If the fallback also
                            // throws, the remote error is never logged, and the outer catch
                            // reports the fallback's exception instead.
                            Use_ephtmltopdf(URL, outFile);
                            LogService.LogError("使用pdfcrowd转换异常：" + ex.ToString());
                        }
                        break;
                    case PDFConvertDLLEnum.pdfcrowd2:
                        try
                        {
                            Use_pdfcrowd2(URL, outFile);
                        }
                        catch (Exception ex)
                        {
                            Use_ephtmltopdf(URL, outFile);
                            LogService.LogError("使用pdfcrowd2转换异常：" + ex.ToString());
                        }
                        break;
                    case PDFConvertDLLEnum.ephtmltopdf:
                    default:
                        Use_ephtmltopdf(URL, outFile);
                        break;
                }

                // The sender is the SaveTypeEnum.PDF value, not this object. TaskService
                // subscribes in its constructor and forwards the sender unchanged.
                SaveCompleteEvent(SaveTypeEnum.PDF, new SaveEventArg(URL, title, 1, "成功"));
            }
            catch (Exception e)
            {
                SaveCompleteEvent(SaveTypeEnum.PDF, new SaveEventArg(URL, title, 0, e.Message));
                LogService.LogError(e.ToString());
            }            
        }

        /// <summary>
        /// 使用pdfcrowd的第二种方式
        /// </summary>
        public void Use_pdfcrowd2(string URL, string outFile)
        {
            WebRequest httpWebRequest = WebRequest.Create("http://pdfcrowd.com/session/json/convert/uri/");

            // UrlEncode leaves only ASCII characters, so postData.Length, which counts characters,
            // equals the number of bytes the writer sends.
            URL = HttpUtility.UrlEncode(URL);
            String postData = "src=" + URL;

            httpWebRequest.ContentType = "application/x-www-form-urlencoded";
            httpWebRequest.ContentLength = postData.Length;
            httpWebRequest.Method = "POST";
            // Timeout is in milliseconds, so 60000 gives the request and response one minute.
            httpWebRequest.Timeout = 60000;

            //写数据到流中
            using (Stream stream = httpWebRequest.GetRequestStream())
            {
                // Disposing the writer closes the request stream, which completes the body before
                // GetResponse is called.
                using (StreamWriter streamWriter = new StreamWriter(stream))
                {
                    streamWriter.Write(postData);
                }
            }

            PdfcrowdResultModel prm;
            using (HttpWebResponse webResp = (HttpWebResponse)httpWebRequest.GetResponse())
            {
                if (webResp.StatusCode == HttpStatusCode.OK)
                {
                    using (StreamReader sr = new StreamReader(webResp.GetResponseStream()))
                    {
                        String str = sr.ReadToEnd();

                        prm = JSON.Deserialize<PdfcrowdResultModel>(str);
                    }
                }
                else
                {
                    // GetResponse already throws WebException for error status codes, so this
                    // branch covers other non-OK replies. Either way, DoSave falls back to the
                    // local converter.
                    throw new pdfcrowd.Error("Use_pdfcrowd2未知异常", webResp.StatusCode);
                }
            }

            // The status is compared case-insensitively. On "ok", the PDF is downloaded from the
            // returned url into outFile.
            if (prm.status.ToLower() == "ok")
            {
                //转换成功并且保存在pdfcrowd(pdfcrowd的生成条数+1)，下载文件到本地
                WebClient myWebClient = new WebClient();
                myWebClient.DownloadFile(prm.url, outFile);
            }
            else
            {
                throw new Exception("Use_pdfcrowd2未知异常,PdfcrowdResultModel.status:" + prm.status);
            }
        }

        /// <summary>
        /// 使用pdfcrowd的第一种方式
        /// </summary>
        public void Use_pdfcrowd(string URL, string outFile)
        {
            Client client = new Client(ConfigService.GetConfig().Pdfcrowd_UserName, ConfigService.GetConfig().Pdfcrowd_APIKEY);
            // CreateNew throws if outFile already exists. GetFileName chose a path that did not
            // exist when it checked.
            using (FileStream outStream = new FileStream(outFile, FileMode.CreateNew))
            {
                client.convertURI(URL, outStream);
                outStream.Close();
            }
        }

        /// <summary>
        /// 获取pdfcrowd剩余生成数量
        /// </summary>
        public int Get_pdfcrowd_numTokens()
        {
            try
            {
                Client client = new Client(ConfigService.GetConfig().Pdfcrowd_UserName, ConfigService.GetConfig().Pdfcrowd_APIKEY);
                // Any failure is logged and returns 0, so callers cannot tell a failed query from
                // having no conversions left.
                return client.numTokens();
            }
            catch (pdfcrowd.Error error)
            {
                LogService.LogError("Get_pdfcrowd_numTokens异常:" + error.ToString());
                return 0;
            }
            catch (Exception ex)
            {
                LogService.LogError("Get_pdfcrowd_numTokens异常:" + ex.ToString());
                return 0;
            }
        }

        /// <summary>
        /// 使用ephtmltopdf的转换方式
        /// </summary>
        public void Use_ephtmltopdf(string URL, string outFile)
        {
            // Produces an A4 PDF with selectable text and small margins. It has no header, and its
            // footer shows only the page number, because the page number text is set to empty.
            PdfConverter pdfConverter = new PdfConverter();
            
            //设置不将完整字体嵌入PDF文件中
            pdfConverter.PdfDocumentOptions.EmbedFonts = false;
            //不显示页头
            pdfConverter.PdfDocumentOptions.ShowHeader = false;

            pdfConverter.PdfDocumentOptions.GenerateSelectablePdf = true; 
            pdfConverter.PdfDocumentOptions.PdfPageSize = PdfPageSize.A4;
            pdfConverter.PdfDocumentOptions.PdfCompressionLevel = PdfCompressionLevel.Normal;
            pdfConverter.PdfDocumentOptions.ShowFooter = true;
            pdfConverter.PdfFooterOptions.DrawFooterLine = false;
            pdfConverter.PdfDocumentOptions.LeftMargin = 5;
            pdfConverter.PdfDocumentOptions.RightMargin = 5;
            pdfConverter.PdfDocumentOptions.TopMargin = 15;
            pdfConverter.PdfDocumentOptions.BottomMargin = 5;
            pdfConverter.PdfFooterOptions.PageNumberText = "";
            pdfConverter.PdfFooterOptions.ShowPageNumber = true;
            
            pdfConverter.AvoidTextBreak = true;
            // The converter fetches URL itself and writes the result straight to outFile.
            pdfConverter.SavePdfFromUrlToFile(URL, outFile);
        }

        /// <summary>
        /// 获取PDF文件的保存目标,并检查是否存在同名文件,如没有则返回：保存路径+title
        /// </summary>
        /// <param name="title">建议的标题</param>
        public string GetFileName(string title)
        {
            if (string.IsNullOrEmpty(title))
            {
                // An empty or null title becomes the local date and time, down to seconds.
                title = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            }
            if (!Directory.Exists(ConfigService.GetConfig().SavePath))
            {
                Directory.CreateDirectory(ConfigService.GetConfig().SavePath);
            }
            // The path is built by plain concatenation, so SavePath must end with a path
            // separator.
            string outFile = ConfigService.GetConfig().SavePath + title;
            while (File.Exists(outFile + ".pdf"))
            {
                // The suffix is appended again on each pass. For example, if Report.pdf and
                // Report(1).pdf both exist, the result is Report(1)(1).pdf.
                outFile += "(1)";
            }
            outFile = outFile + ".pdf";

            return outFile;
        }
    }
}
