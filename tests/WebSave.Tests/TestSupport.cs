using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using WebSave.Core.Service;
using WebSave.Core.Service.WebPageSave;
using WebSave.Core.WCF;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WebSave.Tests
{
    static class TestSupport
    {
        /// <summary>The stand-in's folder of other hosts' pages: pages/HOST/PATH.</summary>
        public static readonly string Pages = Path.Combine(Path.GetTempPath(), "websave-pages-" + Guid.NewGuid().ToString("N"));

        static readonly Lazy<bool> standIn = new Lazy<bool>(() =>
        {
            new PdfcrowdServer.PdfcrowdServer("tester", "right-key", 10, Pages).Start(9250);
            TrustStandIn();
            return true;
        });

        /// <summary>Trusts the certificate that the stand-in made beside it (standin.crt) for the pages it answers over HTTPS.</summary>
        static void TrustStandIn()
        {
            string standIn = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "standin.crt")).GetCertHashString();
            // Replaces the callback for the whole process. It accepts a certificate with no policy
            // error, or one whose hash equals standin.crt's.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                errors == SslPolicyErrors.None || certificate.GetCertHashString() == standIn;
        }

        /// <summary>Run as a program (mono WebSave.Tests.exe) while a stand-in started from this folder runs: checks for a new version
        /// and runs the update, as MainWindow's menu does.</summary>
        static void Main()
        {
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:9251");
            TrustStandIn();
            VersionCheck check = new VersionCheck();
            if (check.HasNewVersion())
            {
                Console.WriteLine(check.RunUpdate());
            }
        }

        /// <summary>Starts the pdfcrowd.com stand-in and points the fixed hosts of the code at it, as the proxy
        /// (port 9250, or 9251 for the pages it answers over HTTPS).</summary>
        public static void UseStandIn(int port = 9250)
        {
            Assert.True(standIn.Value);
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port, true);
        }

        /// <summary>The text of today's error log.</summary>
        public static string Log()
        {
            // One log file per day, so a run spanning midnight reads a different file than it
            // measured before.
            string file = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "/SaveWebPage/RunLog/" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
            return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
        }

        /// <summary>Saves the settings as the settings window does, with a new empty save folder.</summary>
        public static ConfigModel Configure(PDFConvertDLLEnum convertDLL = PDFConvertDLLEnum.ephtmltopdf)
        {
            ConfigModel config = ConfigService.GetConfig();
            // A new folder per call keeps file-name checks to this test's own files. The trailing
            // "/" lets callers append file names directly.
            config.SavePath = Path.Combine(Path.GetTempPath(), "websave-" + Guid.NewGuid().ToString("N")) + "/";
            config.ConvertDLL = convertDLL;
            config.Pdfcrowd_UserName = "tester";
            config.Pdfcrowd_APIKEY = "right-key";
            Assert.True(ConfigService.SaveConfig(config));
            return config;
        }

        /// <summary>Writes a page on this machine and gives its file:// address.</summary>
        public static string Page(string text)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".html");
            File.WriteAllText(file, "<html><body><h1>" + text + "</h1></body></html>");
            return new Uri(file).AbsoluteUri;
        }

        /// <summary>Asks the service to save the page and waits for TaskService to report the finish.</summary>
        public static SaveEventArg Save(string url, string title)
        {
            var done = new TaskCompletionSource<SaveEventArg>();
            // Only this URL's finish counts. TrySetResult keeps a second report for the same URL
            // from throwing.
            EventHandler<SaveEventArg> handler = (sender, e) => { if (e.URL == url) done.TrySetResult(e); };
            TaskService.GetInstance().SaveCompleteEvent += handler;
            try
            {
                Assert.Equal("Add Task OK", new SaveWCF().SaveWebPage(url, title));
                Assert.True(done.Task.Wait(TimeSpan.FromMinutes(1)), "no SaveCompleteEvent");
                return done.Task.Result;
            }
            finally
            {
                // Unsubscribed so handlers from earlier tests do not pile up on the singleton.
                TaskService.GetInstance().SaveCompleteEvent -= handler;
            }
        }

        public static string PdfText(string file)
        {
            // Needs pdftotext on the PATH. "-" sends the text to standard output, and the quotes
            // keep paths with spaces whole.
            var start = new ProcessStartInfo("pdftotext", "\"" + file + "\" -") { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(start))
            {
                return process.StandardOutput.ReadToEnd();
            }
        }
    }
}
