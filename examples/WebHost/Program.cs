// Example host: Debian's xsp4 dies at start on this Mono, so this console program does the host's
// part and no more. It serves the site folder (default: MonthlySettlement) with System.Web.Hosting's
// ApplicationHost behind an HttpListener on 127.0.0.1, GET and POST.
// Usage: mono MonthlySettlement/bin/WebHost.exe [port, default 8080] [site folder]
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Hosting;

namespace WebHost
{
    /// <summary>
    /// Serves one request at a time: GetContext blocks, and each response is closed before the next
    /// request is taken.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            string strPort = args.Length > 0 ? args[0] : "8080";
            // By default, the site is the parent of the exe's folder, e.g.
            // MonthlySettlement/bin/WebHost.exe serves MonthlySettlement.
            string strSite = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
            // Relative paths in this process then resolve against the site folder.
            Directory.SetCurrentDirectory(strSite);
            // Creates an ASP.NET app domain rooted at the site under virtual path "/" and returns
            // a remoting proxy to a Host inside it. The type is loaded from the site's bin folder,
            // which is why the exe lives there.
            Host objHost = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", strSite);
            HttpListener listener = new HttpListener();
            // Only requests to the loopback address match this prefix.
            listener.Prefixes.Add("http://127.0.0.1:" + strPort + "/");
            listener.Start();
            Console.WriteLine("Serving " + strSite + " at http://127.0.0.1:" + strPort + "/Business/MonthlySettlement.aspx");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    byte[] body;
                    using (MemoryStream input = new MemoryStream())
                    {
                        // The body is read in full, because Request hands it to ASP.NET as
                        // entirely preloaded.
                        context.Request.InputStream.CopyTo(input);
                        body = input.ToArray();
                    }
                    int iStatus;
                    string[] headers;
                    // The path goes without its leading slash and the query without "?"; Request
                    // adds the slash back.
                    byte[] output = objHost.Process(context.Request.HttpMethod, context.Request.Url.AbsolutePath.TrimStart('/'), context.Request.Url.Query.TrimStart('?'),
                        context.Request.ContentType, context.Request.Headers["Cookie"], body, out iStatus, out headers);
                    context.Response.StatusCode = iStatus;
                    // Each header is "Name: value", split at the first colon only so that values
                    // containing colons stay whole. Length and chunking are left for HttpListener
                    // to set from what is written.
                    foreach (string header in headers)
                    {
                        string[] pair = header.Split(new[] { ':' }, 2);
                        if (pair[0] != "Content-Length" && pair[0] != "Transfer-Encoding")
                            context.Response.AddHeader(pair[0], pair[1].Trim());
                    }
                    context.Response.OutputStream.Write(output, 0, output.Length);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    // Any failure while processing is printed and answered with status 500.
                    context.Response.StatusCode = 500;
                }
                // Reached after success and after failure alike, so every request gets a closed
                // response.
                context.Response.Close();
            }
        }
    }

    /// <summary>
    /// Lives in the site's app domain and is called from Main through the proxy.
    /// </summary>
    public class Host : MarshalByRefObject
    {
        /// <summary>
        /// Hands one request to HttpRuntime, then blocks on Done until EndOfRequest fires, since
        /// the runtime may finish the request on another thread. It returns the buffered status,
        /// headers and body.
        /// </summary>
        public byte[] Process(string strVerb, string strPage, string strQuery, string strContentType, string strCookie, byte[] body, out int iStatus, out string[] headers)
        {
            MemoryStream output = new MemoryStream();
            Request request = new Request(strVerb, strPage, strQuery, strContentType, strCookie, body, output);
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne();
            iStatus = request.Status;
            headers = request.Headers.ToArray();
            return output.ToArray();
        }

        /// <summary>
        /// A null lease never expires, so the proxy stays valid however long Main waits between
        /// requests.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>
    /// Overrides SimpleWorkerRequest so that the verb, body, cookie, content type and response all
    /// come from these fields instead of the base class's defaults.
    /// </summary>
    public class Request : SimpleWorkerRequest
    {
        private readonly string strVerb, strPage, strQuery, strContentType, strCookie;
        private readonly byte[] body;
        private readonly Stream output;
        public int Status = 200;
        public List<string> Headers = new List<string>();
        public System.Threading.ManualResetEvent Done = new System.Threading.ManualResetEvent(false);

        /// <summary>
        /// The base class gets TextWriter.Null because the response body goes to the output stream
        /// through SendResponseFromMemory.
        /// </summary>
        public Request(string verb, string page, string query, string contentType, string cookie, byte[] requestBody, Stream responseBody)
            : base(page, query, TextWriter.Null)
        {
            strVerb = verb;
            // E.g. "Business/MonthlySettlement.aspx" becomes "/Business/MonthlySettlement.aspx".
            strPage = "/" + page;
            strQuery = query;
            strContentType = contentType;
            strCookie = cookie;
            body = requestBody;
            output = responseBody;
        }

        public override string GetHttpVerbName() { return strVerb; }
        public override string GetUriPath() { return strPage; }
        public override string GetFilePath() { return strPage; }
        public override string GetPathInfo() { return ""; }
        /// <summary>
        /// "/page.aspx?a=1", or no "?" when the query is empty.
        /// </summary>
        public override string GetRawUrl() { return strPage + (strQuery == "" ? "" : "?" + strQuery); }
        /// <summary>
        /// Joins the application's physical root with the page path minus its leading slash.
        /// </summary>
        public override string GetFilePathTranslated() { return HttpRuntime.AppDomainAppPath + strPage.Substring(1); }
        public override string GetRemoteAddress() { return "127.0.0.1"; }
        public override string GetLocalAddress() { return "127.0.0.1"; }
        public override byte[] GetPreloadedEntityBody() { return body; }
        /// <summary>
        /// Tells the runtime it never needs to read more body beyond the preloaded bytes.
        /// </summary>
        public override bool IsEntireEntityBodyIsPreloaded() { return true; }
        /// <summary>
        /// Only the code is kept; the description is dropped.
        /// </summary>
        public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }
        public override void SendKnownResponseHeader(int index, string value) { Headers.Add(GetKnownResponseHeaderName(index) + ": " + value); }
        public override void SendUnknownResponseHeader(string name, string value) { Headers.Add(name + ": " + value); }
        public override void SendResponseFromMemory(byte[] data, int length) { output.Write(data, 0, length); }
        /// <summary>
        /// Releases the wait in Host.Process.
        /// </summary>
        public override void EndOfRequest() { Done.Set(); }

        /// <summary>
        /// A negative length means everything from offset to the end, e.g. offset 200 in a
        /// 1000-byte file sends 800 bytes.
        /// </summary>
        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (FileStream file = File.OpenRead(filename))
            {
                file.Seek(offset, SeekOrigin.Begin);
                byte[] data = new byte[length < 0 ? file.Length - offset : length];
                file.Read(data, 0, data.Length);
                output.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Only these three request headers are answered; every other header reads as null. The
        /// length follows the body, e.g. "0" for an empty GET.
        /// </summary>
        public override string GetKnownRequestHeader(int index)
        {
            switch (index)
            {
                case HeaderContentType: return strContentType;
                case HeaderContentLength: return body.Length.ToString();
                case HeaderCookie: return strCookie;
                default: return null;
            }
        }
    }
}
