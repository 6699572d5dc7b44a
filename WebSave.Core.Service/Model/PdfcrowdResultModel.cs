using System.Runtime.Serialization;


namespace WebSave.Core.Service.Model
{
    /// <summary>
    ///  pdfcrowd的转换返回格式类
    /// </summary>
    [DataContract] 
    class PdfcrowdResultModel 
    {
        /// <summary>
        /// 临时文件网址
        /// </summary>
        [DataMember(Name = "url")]
        public string url { get; set; }

        /// <summary>
        /// 状态码
        /// </summary>
        [DataMember(Name = "status")]
        public string status { get; set; }
    }
}
