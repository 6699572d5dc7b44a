// Stand-in for the pdfcrowd.com service, which can't be had here: a small web server of this project's that
// answers what the pdfcrowd client stand-in (stubs/pdfcrowd) and SaveToPDF.Use_pdfcrowd2 send to the
// pdfcrowd.com host. It knows one account (user name, key, tokens), converts with the same converter as the
// local one (stubs/ExpertPdf.HtmlToPdf, on wkhtmltopdf) and is reached as the HTTP proxy. Other hosts' pages
// that the code names (the maker's update page) it answers from its folder pages/HOST/PATH.
// Start: mono PdfcrowdServer.exe PORT USERNAME KEY TOKENS
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using ExpertPdf.HtmlToPdf;

namespace PdfcrowdServer
{
    public class PdfcrowdServer
    {
        readonly HttpListener listener = new HttpListener();
        readonly ConcurrentDictionary<string, string> sessionFiles = new ConcurrentDictionary<string, string>();
        readonly string userName;
        readonly string apiKey;
        readonly string pages;
        int tokens;

        public PdfcrowdServer(string userName, string apiKey, int tokens, string pages)
        {
            this.userName = userName;
            this.apiKey = apiKey;
            this.tokens = tokens;
            this.pages = pages;
        }

        static void Main(string[] args)
        {
            new PdfcrowdServer(args[1], args[2], int.Parse(args[3]), AppDomain.CurrentDomain.BaseDirectory + "pages").Start(int.Parse(args[0]));
            Console.WriteLine("pdfcrowd.com stand-in on port {0}, account {1}, {2} tokens", args[0], args[1], args[3]);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port)
        {
            listener.Prefixes.Add("http://*:" + port + "/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Answer(context));
                }
            }) { IsBackground = true }.Start();
        }

        void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            try
            {
                NameValueCollection form;
                using (StreamReader reader = new StreamReader(context.Request.InputStream))
                {
                    form = HttpUtility.ParseQueryString(reader.ReadToEnd());
                }
                string path = context.Request.Url.AbsolutePath;
                string page = pages + "/" + context.Request.Url.Host + path;
                if (path == "/session/json/convert/uri/")
                {
                    string id = Guid.NewGuid().ToString("N");
                    string json = "{\"status\":\"error\",\"url\":\"\"}";
                    try
                    {
                        sessionFiles[id] = Convert(form["src"]);
                        json = "{\"status\":\"ok\",\"url\":\"http://" + context.Request.Url.Host + "/session/pdf/" + id + ".pdf\"}";
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                    }
                    Send(response, HttpStatusCode.OK, "application/json", Encoding.UTF8.GetBytes(json));
                }
                else if (path.StartsWith("/session/pdf/") && sessionFiles.TryGetValue(Path.GetFileNameWithoutExtension(path), out string file))
                {
                    Send(response, HttpStatusCode.OK, "application/pdf", File.ReadAllBytes(file));
                }
                else if (path.StartsWith("/api/"))
                {
                    if (form["username"] != userName || form["key"] != apiKey)
                    {
                        Send(response, HttpStatusCode.Forbidden, "text/plain", Encoding.UTF8.GetBytes("Wrong user name or API key."));
                    }
                    else if (path == "/api/user/tokens/")
                    {
                        Send(response, HttpStatusCode.OK, "text/plain", Encoding.UTF8.GetBytes(tokens.ToString()));
                    }
                    else if (tokens > 0)
                    {
                        byte[] pdf = File.ReadAllBytes(Convert(form["src"]));
                        Interlocked.Decrement(ref tokens);
                        Send(response, HttpStatusCode.OK, "application/pdf", pdf);
                    }
                    else
                    {
                        Send(response, HttpStatusCode.PaymentRequired, "text/plain", Encoding.UTF8.GetBytes("No tokens left."));
                    }
                }
                else if (File.Exists(page))
                {
                    Send(response, HttpStatusCode.OK, "text/html", File.ReadAllBytes(page));
                }
                else
                {
                    Send(response, HttpStatusCode.NotFound, "text/plain", Encoding.UTF8.GetBytes("Not found: " + context.Request.Url));
                }
            }
            catch (Exception e)
            {
                Send(response, HttpStatusCode.InternalServerError, "text/plain", Encoding.UTF8.GetBytes(e.Message));
            }
        }

        static string Convert(string url)
        {
            string file = Path.Combine(Path.GetTempPath(), "pdfcrowd-" + Guid.NewGuid().ToString("N") + ".pdf");
            new PdfConverter().SavePdfFromUrlToFile(url, file);
            Console.WriteLine("converted {0}", url);
            return file;
        }

        static void Send(HttpListenerResponse response, HttpStatusCode status, string contentType, byte[] body)
        {
            response.StatusCode = (int)status;
            response.ContentType = contentType;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }
    }
}
