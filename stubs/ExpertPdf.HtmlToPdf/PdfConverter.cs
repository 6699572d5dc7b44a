// Stand-in for ExpertPdf.HtmlToPdf, a commercial HTML-to-PDF library that no registry serves: the members
// SaveToPDF sets. The conversion is handed on to wkhtmltopdf (Debian's package), with the page size,
// the margins (points) and the footer page number; a failed conversion throws with wkhtmltopdf's message.
using System;
using System.Diagnostics;
using System.Linq;

namespace ExpertPdf.HtmlToPdf
{
    /// <summary>
    /// Builds one wkhtmltopdf command line from the options, runs it and waits for it to exit; the
    /// page number goes in the right footer only when ShowFooter and ShowPageNumber are both set,
    /// and the thrown message is stderr's last line.
    /// </summary>
    public enum PdfPageSize { A4 }

    public enum PdfCompressionLevel { Normal }

    public class PdfDocumentOptions
    {
        public bool EmbedFonts { get; set; }
        public bool ShowHeader { get; set; }
        public bool GenerateSelectablePdf { get; set; }
        public PdfPageSize PdfPageSize { get; set; }
        public PdfCompressionLevel PdfCompressionLevel { get; set; }
        public bool ShowFooter { get; set; }
        public int LeftMargin { get; set; }
        public int RightMargin { get; set; }
        public int TopMargin { get; set; }
        public int BottomMargin { get; set; }
    }

    public class PdfFooterOptions
    {
        public bool DrawFooterLine { get; set; }
        public string PageNumberText { get; set; }
        public bool ShowPageNumber { get; set; }
    }

    public class PdfConverter
    {
        public PdfDocumentOptions PdfDocumentOptions { get; } = new PdfDocumentOptions();
        public PdfFooterOptions PdfFooterOptions { get; } = new PdfFooterOptions();
        public bool AvoidTextBreak { get; set; }

        public void SavePdfFromUrlToFile(string url, string outFile)
        {
            PdfDocumentOptions o = PdfDocumentOptions;
            string args = string.Format("--quiet --page-size {0} -L {1}pt -R {2}pt -T {3}pt -B {4}pt",
                o.PdfPageSize, o.LeftMargin, o.RightMargin, o.TopMargin, o.BottomMargin);
            if (o.ShowFooter && PdfFooterOptions.ShowPageNumber)
            {
                args += " --footer-right \"" + PdfFooterOptions.PageNumberText + "[page]\"";
            }
            ProcessStartInfo start = new ProcessStartInfo("wkhtmltopdf", args + " \"" + url + "\" \"" + outFile + "\"")
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(start))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new Exception(error.Trim().Split('\n').Last());
                }
            }
        }
    }
}
