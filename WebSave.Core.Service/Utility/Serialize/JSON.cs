/*
 * Thin wrappers around JavaScriptSerializer that create a new serializer for each call. They turn
 * objects into JSON strings and turn JSON strings back into a requested type.
 */
using System.Web.Script.Serialization;

namespace WebSave.Core.Service.Utility.Serialize
{
    /// <summary>
    /// JSON转换
    /// </summary>
    public static class JSON
    {
        /// <summary>
        /// 序列化
        /// </summary>
        public static string Serialize(object model)
        {
            JavaScriptSerializer json = new JavaScriptSerializer();
            return json.Serialize(model);
        }

        /// <summary>
        /// 反序列化
        /// </summary>
        public static T Deserialize<T>(string json)
        {
            JavaScriptSerializer jsonObject = new JavaScriptSerializer();
            return jsonObject.Deserialize<T>(json);
        }
    }
}
