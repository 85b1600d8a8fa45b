/*
 * Tests WebTool's offline helpers: encoding detection and title reading on files, splitting and
 * joining URLs, scope checks, local save paths and shortcut parsing. xUnit creates a new instance
 * for each test, so each test gets its own random temp folder, and Dispose deletes it with its
 * contents. Detect turns the detected Encoding into its code page so results compare as numbers,
 * with null meaning no encoding was chosen.
 */
using System;
using System.IO;
using System.Text;
using Xunit;
using WebUtil;

namespace WebUtil.Tests
{
    public class LocalJobTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public LocalJobTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        private string Write(string name, byte[] bytes)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        private int? Detect(params byte[] bytes)
        {
            // Every call overwrites the same t.txt. Encoding.ASCII, code page 20127, is the
            // fallback that comes back when nothing else is decided.
            Encoding enc = WebTool.encodingAutoDetect(Write("t.txt", bytes), Encoding.ASCII);
            return enc == null ? (int?)null : enc.CodePage;
        }

        [Fact]
        public void EncodingIsToldApartByItsBytes()
        {
            // Byte order marks decide the first three cases. Without a mark, alternating zero
            // bytes still give 1200.
            Assert.Equal(65001, Detect(0xef, 0xbb, 0xbf, 0x41, 0x42));
            Assert.Equal(1200, Detect(0xff, 0xfe, 0x41, 0x00));
            Assert.Equal(1201, Detect(0xfe, 0xff, 0x00, 0x41));
            Assert.Equal(1200, Detect(0x41, 0x00, 0x42, 0x00, 0x43, 0x00));
            // Control bytes mixed into the text make detection return null.
            Assert.Null(Detect(0x41, 0x01, 0x02, 0x03, 0x42));
            // An escape-sequence input and two multibyte runs without escapes each map to a
            // different code page. Valid UTF-8 sequences without a mark give 65001.
            Assert.Equal(50220, Detect(0x1b, 0x24, 0x42, 0x46, 0x7c, 0x1b, 0x28, 0x42));
            Assert.Equal(932, Detect(0x93, 0xfa, 0x96, 0x7b, 0x8c, 0xea));
            Assert.Equal(51932, Detect(0xc6, 0xfc, 0xcb, 0xdc, 0xb8, 0xec));
            Assert.Equal(65001, Detect(0xe6, 0x97, 0xa5, 0xe6, 0x9c, 0xac, 0xe8, 0xaa, 0x9e));
            // Plain ASCII letters, and a UTF-8 mark with nothing after it, both fall back to the
            // Encoding.ASCII that was passed in.
            Assert.Equal(20127, Detect(0x68, 0x65, 0x6c, 0x6c, 0x6f));
            Assert.Equal(20127, Detect(0xef, 0xbb, 0xbf));
        }

        [Fact]
        public void TitleIsReadFromTheFirst2048Characters()
        {
            // Tag names match whatever their case, and attributes on the title tag are allowed.
            Assert.Equal("Top page", WebTool.readTitle(Write("a.html", Encoding.ASCII.GetBytes("<html><TITLE lang=en>Top page</Title>")), Encoding.UTF8));
            Assert.Equal("", WebTool.readTitle(Write("b.html", Encoding.ASCII.GetBytes("<html><body>no title</body>")), Encoding.UTF8));
            // 2048 spaces push the title past the read window, so it is not found. A missing file
            // also gives an empty string.
            Assert.Equal("", WebTool.readTitle(Write("c.html", Encoding.ASCII.GetBytes(new string(' ', 2048) + "<title>late</title>")), Encoding.UTF8));
            Assert.Equal("", WebTool.readTitle(Path.Combine(folder, "none.html"), Encoding.UTF8));
        }

        [Fact]
        public void UrlIsTakenApart()
        {
            string url = "http://www.example.com/dir/page.html?q=1#part";
            Assert.Equal("http://www.example.com", WebTool.extractUrlDomain(url));
            Assert.Equal("www.example.com", WebTool.extractUrlDomainName(url));
            Assert.Equal("http://www.example.com/dir/page.html", WebTool.trimQueriesBookmark(url));
            Assert.Equal("http://www.example.com/dir/page.html?q=1", WebTool.trimBookmark(url));
            Assert.Equal("page.html", WebTool.extractUrlName(url));
            Assert.Equal("html", WebTool.extractUrlExt(url));
            Assert.Equal("q=1", WebTool.extractUrlQueries(url));
            Assert.Equal("part", WebTool.extractUrlBookmark(url));
            Assert.Equal("http://www.example.com/dir", WebTool.extractUrlPath(url));
            Assert.True(WebTool.isHttpUrl("HTTPS://example.com/"));
            Assert.False(WebTool.isHttpUrl("mailto:a@example.com"));

            // With no path the name is empty, a relative path still gives its last segment, a URL
            // ending in a slash has no extension, and a bare file name has no domain.
            Assert.Equal("www.example.com", WebTool.extractUrlDomainName("http://www.example.com"));
            Assert.Equal("", WebTool.extractUrlName("http://www.example.com"));
            Assert.Equal("b.htm", WebTool.extractUrlName("a/b.htm"));
            Assert.Equal("", WebTool.extractUrlExt("http://www.example.com/dir/"));
            Assert.Equal("", WebTool.extractUrlDomain("page.html"));
        }

        [Fact]
        public void RelativeLinksResolveAgainstABase()
        {
            string baseUrl = "http://example.com/a/b/";
            Assert.Equal("http://example.com/x.html", WebTool.combineUrl(baseUrl, "/x.html"));
            Assert.Equal("http://example.com/a/b/x.html", WebTool.combineUrl(baseUrl, "./x.html"));
            Assert.Equal("http://example.com/a/x.html", WebTool.combineUrl(baseUrl, "../x.html"));
            // A base without a trailing slash is treated as a folder, so x.html lands inside b and
            // ../../ climbs to the root.
            Assert.Equal("http://example.com/x.html", WebTool.combineUrl("http://example.com/a/b", "../../x.html"));
            Assert.Equal("http://example.com/a/b/x.html", WebTool.combineUrl("http://example.com/a/b", "x.html"));
            // An absolute link replaces the base entirely, even when the scheme and host differ.
            Assert.Equal("https://other.com/y", WebTool.combineUrl(baseUrl, "https://other.com/y"));
        }

        [Fact]
        public void ScopeIsDecidedByHostFolderAndMainDomain()
        {
            Assert.True(WebTool.isSameUrlDomain("http://Example.com/a.html", "http://example.com/b/"));
            Assert.False(WebTool.isSameUrlDomain("http://www.example.com/", "http://example.com/"));

            // A base ending in a file name is cut to its folder. A folder base must match at a
            // segment boundary, so docs2 is not inside docs.
            Assert.True(WebTool.isIncludedInBaseUrl("http://example.com/docs/a.html", "http://example.com/docs/index.html"));
            Assert.True(WebTool.isIncludedInBaseUrl("http://example.com/docs/a.html", "http://example.com/docs"));
            Assert.False(WebTool.isIncludedInBaseUrl("http://example.com/docs2/a.html", "http://example.com/docs"));

            // For .net the last two labels are compared and for .co.jp the last three, so
            // subdomains of one name match while different names do not.
            Assert.True(WebTool.isSameUrlMainDomain("http://www.example.com/", "http://shop.example.com/"));
            Assert.False(WebTool.isSameUrlMainDomain("http://example.net/", "http://other.net/"));
            Assert.True(WebTool.isSameUrlMainDomain("http://www.example.co.jp/", "http://shop.example.co.jp/"));
            Assert.False(WebTool.isSameUrlMainDomain("http://example.co.jp/", "http://other.co.jp/"));
            Assert.True(WebTool.isSameUrlMainDomain("http://example.co.jp/", "http://www.example.co.jp/"));
        }

        [Fact]
        public void LocalPathIsBuiltFromTheUrl()
        {
            string baseUrl = "http://example.com/";
            // The relative part uses backslashes as written. A folder URL takes the default name,
            // a host outside the base gets its own folder, and a query's question mark becomes an
            // underscore with the default extension added.
            Assert.Equal(Path.Combine("out", "a\\b.htm"), WebTool.getLocalPath("out", "http://example.com/a/b.htm", baseUrl, "index.htm", ".htm"));
            Assert.Equal(Path.Combine("out", "a\\index.htm"), WebTool.getLocalPath("out", "http://example.com/a/", baseUrl, "index.htm", ".htm"));
            Assert.Equal(Path.Combine("out", "other.com\\c.php_x=1.htm"), WebTool.getLocalPath("out", "http://other.com/c.php?x=1", baseUrl, "index.htm", ".htm"));
        }

        [Fact]
        public void ShortcutGivesItsUrlLine()
        {
            // The url= line is returned without its key. A shortcut without that line, or a
            // missing file, gives an empty string.
            Assert.Equal("http://example.com/a.html", WebTool.getUrlFromShortcut(Write("a.url", Encoding.ASCII.GetBytes("[InternetShortcut]\r\nurl=http://example.com/a.html\r\nIconIndex=0\r\n"))));
            Assert.Equal("", WebTool.getUrlFromShortcut(Write("b.url", Encoding.ASCII.GetBytes("[InternetShortcut]\r\n"))));
            Assert.Equal("", WebTool.getUrlFromShortcut(Path.Combine(folder, "none.url")));
        }
    }
}
