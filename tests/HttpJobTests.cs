/*
 * Runs WebTool's network calls against the local TestSite. The tests cover a two-level crawl from
 * index.html, cancelling from inside the update callback, link extraction from single pages,
 * status for redirects and missing pages, file metadata and base-URL detection. xUnit builds one
 * TestSite for the whole class and passes it to the constructor, so every test shares the same
 * listener and pages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using Xunit;
using WebUtil;

namespace WebUtil.Tests
{
    public class HttpJobTests : IClassFixture<TestSite>
    {
        private readonly TestSite site;

        public HttpJobTests(TestSite site)
        {
            this.site = site;
        }

        /// <summary>
        /// Downloads one page at depth 1, with no cancelling and with progress callbacks ignored.
        /// The links come back as written in the page, not resolved against baseUrl.
        /// </summary>
        private string[] GetLinks(string url, string baseUrl, ref webError error)
        {
            return WebTool.downloadAndGetLinks(url, baseUrl, 1, true, false, false, 0, ref error, () => false, (u, r, s) => { }, Encoding.UTF8);
        }

        [Fact]
        public void CrawlRecordsEachVisitWithItsStatusAndTracesIt()
        {
            downloadedLinks links = new downloadedLinks();
            List<string> updates = new List<string>();
            // Debug output is captured so the crawl's trace lines, which give the depth and then
            // the URL, can be checked.
            StringWriter trace = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(trace);
            Debug.Listeners.Add(listener);
            try
            {
                WebTool.investigateLinks(site.Root + "index.html", "", site.Root, 2, true, false, false, 0, ref links,
                    () => false, (u, r, s) => updates.Add(s + " " + u + " " + r), Encoding.UTF8);
            }
            finally
            {
                // Removing the listener in finally keeps later tests from writing into this
                // writer.
                Debug.Listeners.Remove(listener);
            }

            string index = site.Root + "index.html";
            // The start page is reported with an empty referrer, and every other link is reported
            // once with index.html as its referrer. The mailto link and the links found on
            // page1.html and sub/ produce no updates.
            List<string> expected = new List<string>
            {
                "OK " + index + " ",
                "(ConnectFailure) " + site.Refused + " " + index,
                "OK " + site.Root + "logo.png " + index,
                "NotFound " + site.Root + "missing.html " + index,
                "OK " + site.Root + "page1.html " + index,
                HttpStatusCode.Found + " " + site.Root + "redirect.html " + index,
                "OK " + site.Root + "sub/ " + index,
            };
            Assert.Equal(expected, updates);
            for (int i = 0; i < links.links.Count; i++)
            {
                Assert.Equal(expected[i], links.status[i] + " " + links.links[i] + " " + links.referredLinks[i]);
                // The start page carries the full depth of 2, and each page found on it carries 1.
                Assert.Equal(i == 0 ? 2 : 1, links.depth[i]);
            }
            Assert.Equal(expected.Count, links.links.Count);
            Assert.Contains("2 " + index + " ", trace.ToString());
            // The mailto link is traced at depth 1 but is never reported or recorded.
            Assert.Contains("1 mailto:a@b.c ", trace.ToString());

            // page1.html is first reached at depth 0 through sub/, then again at depth 1: its links are followed then
            links = new downloadedLinks();
            WebTool.investigateLinks(site.Root + "revisit.html", "", site.Root, 2, true, false, false, 0, ref links, () => false, (u, r, s) => { }, Encoding.UTF8);
            // index.html is linked only from page1.html, so finding it shows that page1.html was
            // expanded on the second, deeper visit.
            Assert.Contains(index, links.links);
        }

        [Fact]
        public void CrawlStopsWhenCanceled()
        {
            downloadedLinks links = new downloadedLinks();
            bool stop = false;
            WebTool.investigateLinks(site.Root + "index.html", "", site.Root, 2, true, false, false, 0, ref links,
                () => stop, (u, r, s) => stop = true, Encoding.UTF8);

            Assert.Equal(new[] { site.Root + "index.html" }, links.links);
        }

        [Fact]
        public void DownloadListsTheLinksOfAPage()
        {
            webError error = new webError();
            string[] links = GetLinks(site.Root + "links.html", site.Root, ref error);

            // The links come from the href, background, code, action, cite, src, dynsrc, longdesc
            // and lowsrc attributes, in document order. The bookmark-only link, the javascript:
            // link and the commented-out link are dropped.
            Assert.Equal(new[] { "a.html", "bg.gif", "c.class", "f.cgi", "q.html", "s.png", "d.avi", "ld.html", "l.png" }, links);
            Assert.Equal("OK", WebTool.getStatusText(error));
            // A control character before the anchor does not stop extraction.
            Assert.Equal(new[] { "a.html" }, GetLinks(site.Root + "ctrl.html", site.Root, ref error));
        }

        [Fact]
        public void DownloadReportsRedirectsErrorsAndPagesOutOfScope()
        {
            webError redirected = new webError();
            // The redirect is followed to page1.html and that page's single link is returned,
            // while the status keeps the 302 Found.
            Assert.Equal(new[] { "index.html" }, GetLinks(site.Root + "redirect.html", site.Root, ref redirected));
            Assert.Equal(HttpStatusCode.Found, redirected.httpStatus);

            webError missing = new webError();
            Assert.Empty(GetLinks(site.Root + "missing.html", site.Root, ref missing));
            Assert.Equal(HttpStatusCode.NotFound, missing.httpStatus);
            Assert.Equal(WebExceptionStatus.ProtocolError, missing.webStatus);
            Assert.Equal("NotFound", WebTool.getStatusText(missing));

            webError outside = new webError();
            // links.html lies outside the sub/ base, so it yields no links.
            Assert.Empty(GetLinks(site.Root + "links.html", site.Root + "sub/", ref outside));
        }

        [Fact]
        public void FileInfoHoldsSizeTypeAndDate()
        {
            WebFileInfo info = WebTool.getWebFileInfo(site.Root + "logo.png");

            // Size, type and date come from the response headers that TestSite sets for logo.png,
            // and a 404 leaves contentType empty.
            Assert.Equal(5, info.size);
            Assert.Equal("image/png", info.contentType);
            Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc), info.lastModified.ToUniversalTime());
            Assert.Equal("", WebTool.getWebFileInfo(site.Root + "missing.html").contentType);
        }

        [Fact]
        public void BaseUrlIsTheFolderOnlyWhenTheUrlAnswersItself()
        {
            // sub/ answers itself, so the result is the folder without its trailing slash. The
            // request also carried the user agent for index 4.
            Assert.Equal(site.Root + "sub", WebTool.testBaseUrl(site.Root + "sub/", 4));
            Assert.Equal(WebTool.getUserAgent(4), site.LastUserAgent);
            // A URL that redirects or is missing comes back unchanged.
            Assert.Equal(site.Root + "redirect.html", WebTool.testBaseUrl(site.Root + "redirect.html", 4));
            Assert.Equal(site.Root + "missing.html", WebTool.testBaseUrl(site.Root + "missing.html", 4));
        }
    }
}
