namespace WebSave.Core.Service
{
    /// <summary>
    /// 转换工具
    /// </summary>
    public enum PDFConvertDLLEnum
    {
        /// <summary>
        /// 本地转换。
        /// </summary>
        ephtmltopdf,
        /// <summary>
        /// 使用“pdfcrowd”(http://pdfcrowd.com)的转换方式
        /// </summary>
        /// <remarks>远程转换，转换效果较好</remarks>
        pdfcrowd,
        /// <summary>
        /// 使用“pdfcrowd”(http://pdfcrowd.com)的转换方式的第二种方式
        /// </summary>
        /// <remarks>远程转换,转换效果较好</remarks>
        pdfcrowd2
    }
}
