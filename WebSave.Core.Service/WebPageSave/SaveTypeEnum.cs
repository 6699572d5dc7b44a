namespace WebSave.Core.Service.WebPageSave
{
    /// <summary>
    /// 另存类别
    /// </summary>
    public enum SaveTypeEnum
    { 
        /// <summary>
        /// PDF格式
        /// </summary>
        PDF
    }
}
