/*
 * Event data for one finished save: the page URL, the title actually used, a result code and a
 * message.
 */
using System;


namespace WebSave.Core.Service.WebPageSave
{
    public class SaveEventArg : EventArgs
    {
        /// <summary>
        /// SaveToPDF passes 1 with a fixed success text, or 0 with the exception's message.
        /// </summary>
        public SaveEventArg(string url, string title, int resultCode, string resultMsg)
        {
            this.URL = url;
            this.Title = title;
            this.ResultCode = resultCode;
            this.ResultMsg = resultMsg;
        }

        /// <summary>
        /// 网页地址
        /// </summary>
        public string URL { get; set; }

        /// <summary>
        /// PDF标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 结果码 1成功 0失败
        /// </summary>
        public int ResultCode { get; set; }

        /// <summary>
        /// 结果消息
        /// </summary>
        public string ResultMsg { get; set; }
    }
}
