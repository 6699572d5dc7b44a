/*
 * Runs whole saves through the service with the local converter into a fresh empty folder, then
 * checks the PDF's text, how files are named, and the failure reported for an unreachable page.
 */
using System.IO;
using System.Linq;
using WebSave.Core.Service.WebPageSave;
using Xunit;
using static WebSave.Tests.TestSupport;

namespace WebSave.Tests
{
    public class SaveTests
    {
        [Fact]
        public void SaveWebPage_WritesThePageAsPdfInTheSaveFolder()
        {
            string savePath = Configure().SavePath;
            string url = Page("Hello from WebSave");

            // The slash is dropped from the title, so "My/Page" is saved as MyPage.pdf.
            SaveEventArg result = Save(url, "My/Page");

            Assert.Equal(1, result.ResultCode);
            Assert.Contains("Hello from WebSave", PdfText(savePath + "MyPage.pdf"));
        }

        [Fact]
        public void FileName_TakenNamesGetOneAndEmptyTitleATimestamp()
        {
            string savePath = Configure().SavePath;

            Assert.Equal(1, Save(Page("first"), "Same").ResultCode);
            Assert.Equal(1, Save(Page("second"), "Same").ResultCode);
            Assert.Equal(1, Save(Page("third"), "Same").ResultCode);
            Assert.Contains("second", PdfText(savePath + "Same(1).pdf"));
            // Each clash appends (1) to the name already taken, so the third save becomes
            // Same(1)(1), not Same(2).
            Assert.Contains("third", PdfText(savePath + "Same(1)(1).pdf"));

            Assert.Equal(1, Save(Page("untitled"), "").ResultCode);
            // Single relies on Configure giving a new empty folder, which leaves the untitled save
            // as the only file without Same in its name.
            string stamped = Path.GetFileName(Directory.GetFiles(savePath).Single(f => !f.Contains("Same")));
            Assert.Matches(@"^\d{8}_\d{6}\.pdf$", stamped);
        }

        [Fact]
        public void PageThatCannotBeConverted_EndsInFailureWithTheMessage()
        {
            Configure();

            SaveEventArg result = Save("file:///no/such/page.html", "Missing");

            Assert.Equal(0, result.ResultCode);
            Assert.Contains("network error", result.ResultMsg);
        }
    }
}
