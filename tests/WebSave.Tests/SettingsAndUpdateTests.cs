using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using WebSave.Core;
using WebSave.Core.Service;
using WebSave.Core.Service.WebPageSave;
using WebSave.Core.WCF;
using Xunit;
using static WebSave.Tests.TestSupport;

namespace WebSave.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void SavedSettings_AreWhatGetConfigGivesNextOnceTheFileChanged()
        {
            var saved = new ConfigModel
            {
                SavePath = "/tmp/" + Guid.NewGuid().ToString("N") + "/",
                ConvertDLL = PDFConvertDLLEnum.pdfcrowd2,
                Pdfcrowd_UserName = "name",
                Pdfcrowd_APIKEY = "key",
                SaveType = SaveTypeEnum.PDF
            };

            Assert.True(ConfigService.SaveConfig(saved));
            ConfigModel read = ConfigService.GetConfig();
            // GetConfig may still give the earlier settings until the file change is noticed, so
            // it is read again every 50 ms, for at most 100 tries, about five seconds.
            for (int i = 0; i < 100 && read.SavePath != saved.SavePath; i++)
            {
                Thread.Sleep(50);
                read = ConfigService.GetConfig();
            }

            Assert.Equal(saved.SavePath, read.SavePath);
            Assert.Equal(PDFConvertDLLEnum.pdfcrowd2, read.ConvertDLL);
            Assert.Equal("name", read.Pdfcrowd_UserName);
            Assert.Equal("key", read.Pdfcrowd_APIKEY);
            Assert.Equal(SaveTypeEnum.PDF, read.SaveType);
        }

        [Fact]
        public void ConverterDescriptions_NameLocalOrRemote()
        {
            Assert.Equal("本地转换。", ConfigService.GetPDFConvertDLLEnumDescribe(PDFConvertDLLEnum.ephtmltopdf));
            Assert.Equal("远程转换。", ConfigService.GetPDFConvertDLLEnumDescribe(PDFConvertDLLEnum.pdfcrowd));
            Assert.Equal("远程转换。", ConfigService.GetPDFConvertDLLEnumDescribe(PDFConvertDLLEnum.pdfcrowd2));
        }
    }

    /// <summary>
    /// The class fixture opens one host for all tests in the class and closes it after the last.
    /// </summary>
    public class ExtensionUpdateTests : IClassFixture<ExtensionUpdateTests.HostedService>
    {
        /// <summary>SaveWCF hosted as MainWindow hosts it.</summary>
        public class HostedService : IDisposable
        {
            readonly ServiceHost host = new ServiceHost(typeof(SaveWCF));

            public HostedService()
            {
                var endpoint = new ServiceEndpoint(ContractDescription.GetContract(typeof(ISaveWCF), typeof(SaveWCF)), new WebHttpBinding(), new EndpointAddress(MainWindow.ServiceURL));
                // WebScriptEnablingBehavior wraps JSON replies in a "d" member, which is why a
                // download with no package reads {"d":null}.
                endpoint.Behaviors.Add(new WebScriptEnablingBehavior());
                host.Description.Endpoints.Add(endpoint);
                host.Open();
            }

            public void Dispose()
            {
                host.Close();
            }
        }

        [Fact]
        public void UpdateXml_PointsChromeAtTheCrxDownload()
        {
            string xml = new WebClient().DownloadString(MainWindow.ServiceURL + "/GetUpdateXML");

            Assert.Contains("<gupdate", xml);
            Assert.Contains("codebase=\"http://localhost:9240/SaveService/DownLoadCRX\"", xml);
            Assert.Contains("version=\"1.1.7.80\"", xml);
        }

        [Fact]
        public void DownLoadCRX_SendsTheCrxBesideTheProgramAndNothingWithoutIt()
        {
            string crx = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SaveWebPage.crx");
            byte[] bytes = { 0x43, 0x72, 0x32, 0x34, 0, 1, 2, 3 };
            // The test expects these exact bytes back; the file is deleted in finally, so the
            // later request finds no package.
            File.WriteAllBytes(crx, bytes);
            var web = new WebClient();
            try
            {
                Assert.Equal(bytes, web.DownloadData(MainWindow.ServiceURL + "/DownLoadCRX"));
                Assert.Equal("application/force-download", web.ResponseHeaders["Content-Type"]);
            }
            finally
            {
                File.Delete(crx);
            }

            Assert.Equal("{\"d\":null}", web.DownloadString(MainWindow.ServiceURL + "/DownLoadCRX"));
        }
    }

    public class VersionCheckTests
    {
        readonly string updatePage = Pages + "/update.example/PdfNewVersion/index.html";

        public VersionCheckTests()
        {
            UseStandIn(9251);
            Directory.CreateDirectory(Path.GetDirectoryName(updatePage));
        }

        void Publish(string latestVersion, string downLoadURL = "https://update.example/WebSave.Setup.exe")
        {
            // The version data is a JSON object between the two markers, with page HTML around
            // them.
            File.WriteAllText(updatePage, "<p>#SaveWebPage_VersionCheck_Begin#{\"LatestVersion\":\"" + latestVersion
                + "\",\"UpdateInfo\":\"\",\"LatestDownLoadURL\":\"" + downLoadURL + "\"}#SaveWebPage_VersionCheck_End#</p>");
        }

        [Fact]
        public void NewerVersionOnTheUpdatePage_IsNew()
        {
            Publish("1.2.9.0");
            Assert.True(new VersionCheck().HasNewVersion());
        }

        [Fact]
        public void NewerVersionWithAPlainHttpDownload_IsNotOffered()
        {
            Publish("1.2.9.0", "http://update.example/WebSave.Setup.exe");
            // A newer version is still refused when its download address is plain http.
            Assert.False(new VersionCheck().HasNewVersion());
        }

        [Fact]
        public void RunUpdate_StartedInAnotherFolder_StartsTheUpdaterBesideTheProgram()
        {
            Publish("1.2.9.0");
            var start = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebSave.Tests.exe"))
                { WorkingDirectory = Path.GetTempPath(), UseShellExecute = false, RedirectStandardOutput = true };
            using (Process program = Process.Start(start))
            {
                Assert.Contains("WebSave.AutoUpdateV1.0 stand-in, given: https://update.example/WebSave.Setup.exe", program.StandardOutput.ReadToEnd());
            }
        }

        [Fact]
        public void SameVersion_IsNotNew()
        {
            // Publishing the running version itself must not count as new.
            Publish(VersionCheck.Version);
            Assert.False(new VersionCheck().HasNewVersion());
        }

        [Fact]
        public void NoAnswer_IsNotNewAndIsLogged()
        {
            File.Delete(updatePage);
            int logLength = Log().Length;

            Assert.False(new VersionCheck().HasNewVersion());
            Assert.Contains("检查更新异常", Log().Substring(logLength));
        }
    }
}
