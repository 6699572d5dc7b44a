using WebSave.Core.Service;
using WebSave.Core.Service.WebPageSave;
using Xunit;
using static WebSave.Tests.TestSupport;

namespace WebSave.Tests
{
    public class PdfcrowdTests
    {
        public PdfcrowdTests()
        {
            UseStandIn();
        }

        [Fact]
        public void Pdfcrowd_SavesThePdfOfTheServiceAndUsesAToken()
        {
            ConfigModel config = Configure(PDFConvertDLLEnum.pdfcrowd);
            int tokens = new SaveToPDF().Get_pdfcrowd_numTokens();

            SaveEventArg result = Save(Page("converted by pdfcrowd"), "Crowd");

            Assert.Equal(1, result.ResultCode);
            Assert.Contains("converted by pdfcrowd", PdfText(config.SavePath + "Crowd.pdf"));
            Assert.Equal(tokens - 1, new SaveToPDF().Get_pdfcrowd_numTokens());
        }

        [Fact]
        public void Pdfcrowd_WrongKey_IsLoggedAndTheLocalConverterSaves()
        {
            ConfigModel config = Configure(PDFConvertDLLEnum.pdfcrowd);
            config.Pdfcrowd_APIKEY = "wrong-key";
            Assert.True(ConfigService.SaveConfig(config));
            int logLength = Log().Length;

            SaveEventArg result = Save(Page("converted locally"), "Local");

            Assert.Equal(1, result.ResultCode);
            Assert.Contains("converted locally", PdfText(config.SavePath + "Local.pdf"));
            Assert.Contains("Wrong user name or API key.", Log().Substring(logLength));
            // The wrong key is still saved, so the token query is refused as well and is expected
            // to give 0.
            Assert.Equal(0, new SaveToPDF().Get_pdfcrowd_numTokens());
        }

        [Fact]
        public void Pdfcrowd2_SavesThePdfDownloadedFromTheSessionUrl()
        {
            ConfigModel config = Configure(PDFConvertDLLEnum.pdfcrowd2);
            int logLength = Log().Length;

            SaveEventArg result = Save(Page("converted by pdfcrowd2"), "Session");

            Assert.Equal(1, result.ResultCode);
            Assert.Contains("converted by pdfcrowd2", PdfText(config.SavePath + "Session.pdf"));
            Assert.Equal(string.Empty, Log().Substring(logLength));
        }
    }
}
