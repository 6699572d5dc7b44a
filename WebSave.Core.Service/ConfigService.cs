/*
 * Loads and saves the application settings as an XML file in the application's base directory, and
 * keeps the loaded object in the ASP.NET runtime cache. GetConfig returns the cached ConfigModel,
 * or else reads and deserializes the file, and it falls back to a fresh default model when the
 * file is missing or anything fails. SaveConfig serializes a model over the same file. Because the
 * cache entry depends on that file, a save makes the next GetConfig reread it.
 */
using System;
using System.IO;
using System.Text;
using WebSave.Core.Service.Utility;
using WebSave.Core.Service.Utility.Serialize;
using System.Xml.Serialization;
using System.Web.Caching;
using System.Web.Script.Serialization;

namespace WebSave.Core.Service
{
    /// <summary>
    /// 配置服务
    /// </summary>
    public class ConfigService
    {
        /// <summary>
        /// 获取配置的保存路径
        /// </summary>
        static readonly string ConfigFilePath = AppDomain.CurrentDomain.BaseDirectory + "WebSave.Core.BaseConfig.xml";

        /// <summary>
        /// 获取配置
        /// </summary>
        public static ConfigModel GetConfig()
        {
            ConfigModel result;
            try
            {
                // The cache holds this same object, so a caller that changes its properties
                // changes what every later GetConfig returns until the entry is dropped.
                result = System.Web.HttpRuntime.Cache["BaseConfig"] as ConfigModel;
                if (result == null)
                {
                    if (System.IO.File.Exists(ConfigFilePath))
                    {
                        using (FileStream stream = new FileStream(ConfigFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                            {
                                string configStr = sr.ReadToEnd();
                                result = XML.DeserializeXML<ConfigModel>(configStr);
                            }
                        }
                    }
                    else
                    {
                        // A missing file yields the defaults from ConfigModel's field
                        // initializers, and that default object is cached like a loaded one.
                        result = new ConfigModel();
                    }

                    //设置文件缓存
                    //文件缓存,创建一个文件缓存依赖项，依赖于配置文件，当用户修改了配置，使缓存失效，然后在从配置文件中读取出来。
                    var fileDepend = new CacheDependency(ConfigFilePath);
                    // The entry is removed when the file changes, or after 20 minutes without
                    // being read (sliding expiration). There is no fixed absolute expiry.
                    System.Web.HttpRuntime.Cache.Insert("BaseConfig", result, fileDepend, System.Web.Caching.Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(20));
                }
            }
            catch
            {
                // Any failure, such as malformed XML, returns defaults without caching them, so
                // the next call tries the file again.
                result = new ConfigModel();
            }

            return result;
        }

        /// <summary>
        /// 设置配置
        /// </summary>
        public static bool SaveConfig(ConfigModel model)
        {
            // Serialization runs outside the try, so a serialization exception reaches the caller
            // instead of producing false.
            string xmlStr = XML.SerializeXML(model);
            try
            {
                using (FileStream stream = new FileStream(ConfigFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    using (StreamWriter sw = new StreamWriter(stream, Encoding.UTF8))
                    {
                        sw.Write(xmlStr);
                        // Returning inside the using blocks still disposes the writer and the
                        // stream first, which flushes the text. If that flush throws, the catch
                        // below turns the result into false.
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 获取“转换工具”枚举的说明
        /// </summary>
        public static string GetPDFConvertDLLEnumDescribe(PDFConvertDLLEnum ConvertDLL)
        { 
            switch (ConvertDLL)
            {
                case PDFConvertDLLEnum.ephtmltopdf:
                    return "本地转换。";
                    case PDFConvertDLLEnum.pdfcrowd:
                    return "远程转换。";
                    case PDFConvertDLLEnum.pdfcrowd2:
                    return "远程转换。";
                default:
                    return "";
            }
        }
    }

    /// <summary>
    /// 配置对象
    /// </summary>
    public class ConfigModel
    {
        private bool isFirstUse = true;
        /// <summary>
        /// 是否软件首次运行
        /// </summary>
        public bool IsFirstUse { get { return isFirstUse; } set { isFirstUse = value; } }

        /// <summary>
        /// SaveToPDF.GetFileName joins SavePath to file names by plain string concatenation, so
        /// SavePath must keep its trailing backslash.
        /// </summary>
        private string savePath = @"C:\PDF\";
        /// <summary>
        /// PDF保存路径
        /// </summary>
        public string SavePath { get { return savePath; } set { savePath = value; } }

        /// <summary>
        /// This field has no initializer, so a new model uses ephtmltopdf, the enum's first member,
        /// whose value is zero.
        /// </summary>
        private PDFConvertDLLEnum convertDLL;

        /// <summary>
        /// 转换工具
        /// </summary>
        public PDFConvertDLLEnum ConvertDLL
        {
            get { return convertDLL; }
            set { convertDLL = value; }
        }

        private WebPageSave.SaveTypeEnum saveType;

        /// <summary>
        /// 另存类别
        /// </summary>
        public WebPageSave.SaveTypeEnum SaveType
        {
            get { return saveType; }
            set { saveType = value; }
        }

        private string pdfcrowd_UserName;

        /// <summary>
        /// pdfcrowd的用户名
        /// </summary>
        public string Pdfcrowd_UserName
        {
            get { return pdfcrowd_UserName; }
            set { pdfcrowd_UserName = value; }
        }

        private string pdfcrowd_APIKEY;

        /// <summary>
        /// pdfcrowd的APIKEY
        /// </summary>
        public string Pdfcrowd_APIKEY
        {
            get { return pdfcrowd_APIKEY; }
            set { pdfcrowd_APIKEY = value; }
        }
    }
}
