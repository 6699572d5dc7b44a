/*
 * Declares the service the browser calls over HTTP GET, each operation taking its arguments from
 * the query string; GetUpdateXML explicitly replies as XML.
 */
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Xml;

namespace WebSave.Core.WCF
{
    /// <summary>
    /// 浏览器调用的保存服务(GET,参数在查询字符串中)
    /// </summary>
    [ServiceContract]
    public interface ISaveWCF
    {
        [OperationContract]
        [WebGet]
        void DoWork();

        [OperationContract]
        [WebGet]
        string SaveWebPage(string url, string title);

        [OperationContract]
        [WebGet]
        string SaveWebPage2(string url, string title);

        [OperationContract]
        [WebGet(ResponseFormat = WebMessageFormat.Xml)]
        XmlElement GetUpdateXML();

        /// <summary>
        /// Hands back the package bytes as a stream; the tests expect a null result when no package
        /// file exists.
        /// </summary>
        [OperationContract]
        [WebGet]
        Stream DownLoadCRX();
    }
}
