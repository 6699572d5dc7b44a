// Stand-in for the pdfcrowd client library, which no registry serves here: the members SaveToPDF calls.
// It posts the user name, key and page address to the pdfcrowd.com host and gives back what the service
// answers; a refusal becomes an Error with the service's status code and message. On this machine the
// host is answered by stubs/PdfcrowdServer, reached as the HTTP proxy.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;

namespace pdfcrowd
{
    public class Error : Exception
    {
        public Error(string message, HttpStatusCode statusCode) : base(message)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }

        public override string ToString()
        {
            return (int)StatusCode + " - " + base.ToString();
        }
    }

    public class Client
    {
        const string Host = "http://pdfcrowd.com";
        readonly string userName;
        readonly string apiKey;

        public Client(string userName, string apiKey)
        {
            this.userName = userName;
            this.apiKey = apiKey;
        }

        public void convertURI(string uri, Stream outStream)
        {
            byte[] pdf = Post("/api/pdf/convert/uri/", uri);
            outStream.Write(pdf, 0, pdf.Length);
        }

        public int numTokens()
        {
            return int.Parse(Encoding.UTF8.GetString(Post("/api/user/tokens/", null)));
        }

        byte[] Post(string path, string src)
        {
            NameValueCollection form = new NameValueCollection { { "username", userName }, { "key", apiKey } };
            if (src != null)
            {
                form.Add("src", src);
            }
            using (WebClient web = new WebClient())
            {
                try
                {
                    return web.UploadValues(Host + path, form);
                }
                catch (WebException e) when (e.Response is HttpWebResponse response)
                {
                    using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    {
                        throw new Error(reader.ReadToEnd(), response.StatusCode);
                    }
                }
            }
        }
    }
}
