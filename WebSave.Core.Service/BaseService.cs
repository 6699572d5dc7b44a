/*
 * Declares an empty base service class whose only member is a parameterless constructor, so it
 * carries no state or behavior.
 */
using WebSave.Core.Service.Utility.Serialize;
using WebSave.Core.Service.Utility;
using System.Xml.Serialization;
using System.Web.Caching;
using System.Web;

namespace WebSave.Core.Service
{
    /// <summary>
    /// 基础服务
    /// </summary>
    public class BaseService
    {
        public BaseService()
        { }
    }
}
