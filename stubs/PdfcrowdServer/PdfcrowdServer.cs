// Stand-in for the pdfcrowd.com service, which can't be had here: a small web server of this project's that
// answers what the pdfcrowd client stand-in (stubs/pdfcrowd) and SaveToPDF.Use_pdfcrowd2 send to the
// pdfcrowd.com host. It knows one account (user name, key, tokens), converts with the same converter as the
// local one (stubs/ExpertPdf.HtmlToPdf, on wkhtmltopdf) and is reached as the HTTP proxy. Other hosts' pages
// that the code names (the maker's update page) it answers over HTTPS, as the proxy on the next port, from its
// folder pages/HOST/PATH, with a certificate for update.example that it makes with openssl (standin.crt beside it).
// Start: mono PdfcrowdServer.exe PORT USERNAME KEY TOKENS
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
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
        /// <summary>
        /// The token count lives only in this process, so every start begins again at the count
        /// given on the command line, whereas a real pdfcrowd.com account keeps its balance when
        /// the service restarts.
        /// </summary>
        int tokens;
        X509Certificate2 certificate;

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
            Console.WriteLine("pdfcrowd.com stand-in on port {0}, account {1}, {2} tokens; pages over HTTPS on the next port", args[0], args[1], args[3]);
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

            certificate = MakeCertificate();
            TcpListener tls = new TcpListener(IPAddress.Loopback, port + 1);
            tls.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = tls.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ => AnswerPage(client));
                }
            }) { IsBackground = true }.Start();
        }

        static X509Certificate2 MakeCertificate()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            string pfx = Path.Combine(folder, "standin.pfx");
            if (!File.Exists(pfx))
            {
                Run("req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=update.example -addext subjectAltName=DNS:update.example -keyout standin.key -out standin.crt", folder);
                Run("pkcs12 -export -in standin.crt -inkey standin.key -out standin.pfx -passout pass: -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1", folder);
            }
            return new X509Certificate2(pfx, "");
        }

        static void Run(string arguments, string folder)
        {
            using (Process openssl = Process.Start(new ProcessStartInfo("openssl", arguments) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardError = true }))
            {
                openssl.StandardError.ReadToEnd();
                openssl.WaitForExit();
            }
        }

        /// <summary>Answers a CONNECT HOST:443 with the page pages/HOST/PATH over TLS.</summary>
        void AnswerPage(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream network = client.GetStream();
                    string[] request = ReadHead(network).Split(' ');
                    bool connect = request[0] == "CONNECT";
                    byte[] answer = Encoding.ASCII.GetBytes(connect ? "HTTP/1.1 200 Connection established\r\n\r\n"
                        : "HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                    network.Write(answer, 0, answer.Length);
                    if (!connect)
                    {
                        return;
                    }
                    using (SslStream ssl = new SslStream(network))
                    {
                        ssl.AuthenticateAsServer(certificate);
                        // Every host gets the same update.example certificate, where a real host
                        // presents its own, so only clients that accept this certificate by its
                        // hash, as TrustStandIn in the tests does, get past the TLS check for
                        // other names.
                        string page = pages + "/" + request[1].Split(':')[0] + ReadHead(ssl).Split(' ')[1];
                        bool found = File.Exists(page);
                        byte[] body = found ? File.ReadAllBytes(page) : Encoding.UTF8.GetBytes("Not found: " + page);
                        byte[] head = Encoding.ASCII.GetBytes((found ? "HTTP/1.1 200 OK" : "HTTP/1.1 404 Not Found")
                            + "\r\nContent-Type: text/html\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                        ssl.Write(head, 0, head.Length);
                        ssl.Write(body, 0, body.Length);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        /// <summary>Reads a request's lines up to the empty one.</summary>
        static string ReadHead(Stream stream)
        {
            StringBuilder head = new StringBuilder();
            int b;
            while (!head.ToString().EndsWith("\r\n\r\n") && (b = stream.ReadByte()) >= 0)
            {
                head.Append((char)b);
            }
            return head.ToString();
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
