/*
 * Serves a few fixed pages over HTTP on a loopback port so the crawler tests have real responses
 * to fetch. The constructor fills the page table, starts an HttpListener on Root and runs Serve on
 * a background thread. Serve answers one request at a time until Dispose closes the listener.
 * Refused points at a second free port where nothing listens, so requests to it fail to connect.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WebUtil.Tests
{
    /// <summary>
    /// テスト用の小さなサイト(127.0.0.1の空いたポートで配信する)
    /// </summary>
    public class TestSite : IDisposable
    {
        public readonly string Root;
        /// <summary>
        /// This initializer runs before the constructor body, so Refused is already set when
        /// index.html is built from it.
        /// </summary>
        public readonly string Refused = "http://127.0.0.1:" + FreePort() + "/x.html";
        /// <summary>
        /// Each request overwrites this, so tests read it right after a call to see the user agent
        /// that call sent.
        /// </summary>
        public string LastUserAgent;
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> pages = new Dictionary<string, string>();

        public TestSite()
        {
            Root = "http://127.0.0.1:" + FreePort() + "/";
            pages["/index.html"] = "<a href=\"page1.html\">1</a><a href=\"sub/\">s</a><a href=\"missing.html\">m</a>"
                + "<a href=\"mailto:a@b.c\">@</a><img src=\"logo.png\"><a href=\"redirect.html\">r</a><a href=\"" + Refused + "\">x</a>";
            pages["/page1.html"] = "<a href=\"index.html\">top</a>";
            pages["/sub/"] = "<a href=\"../page1.html#top\">up</a>";
            pages["/revisit.html"] = "<a href=\"./sub/\">s</a><a href=\"page1.html\">1</a>";
            pages["/ctrl.html"] = "\u0001<a href=\"a.html\">";
            pages["/links.html"] = "<a href=\"a.html\"><a href=\"#top\"><a href=\"javascript:go('x')\"><!-- <a href=\"c.html\"> -->"
                + "<body background=bg.gif><applet code='c.class'><form action=\"f.cgi\"><q cite=\"q.html\">"
                + "<img src=\"s.png\" dynsrc=\"d.avi\" longdesc=\"ld.html\" lowsrc=\"l.png\">";
            listener.Prefixes.Add(Root);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Binding to port 0 lets the system pick an unused port, which is read and then released.
        /// </summary>
        private static int FreePort()
        {
            TcpListener tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            return port;
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose closes the listener, which ends both the loop and
                // the thread.
                try { context = listener.GetContext(); } catch { return; }
                HttpListenerResponse res = context.Response;
                string path = context.Request.Url.AbsolutePath, page;
                LastUserAgent = context.Request.UserAgent;
                byte[] body = new byte[0];
                if (path == "/redirect.html")
                {
                    // This answers with 302 Found and a Location that points at page1.html.
                    res.Redirect(Root + "page1.html");
                }
                else if (path == "/logo.png")
                {
                    res.ContentType = "image/png";
                    res.Headers.Add("Last-Modified", "Tue, 01 Dec 2026 10:00:00 GMT");
                    body = new byte[] { 0x89, 0x50, 0x4e, 0x47, 0x0d };
                }
                else if (pages.TryGetValue(path, out page))
                {
                    res.ContentType = "text/html";
                    body = Encoding.UTF8.GetBytes(page);
                }
                else
                {
                    // Any other path gets a 404 with an empty body.
                    res.StatusCode = 404;
                }
                // The length is set before the body is written, so the response carries a
                // Content-Length header.
                res.ContentLength64 = body.Length;
                res.OutputStream.Write(body, 0, body.Length);
                res.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
