/*
 * Crawls web pages to a chosen depth and reports each visited URL with a status. investigateLinks
 * is the entry point. It skips URLs already recorded at an equal or greater depth, and calls
 * downloadAndGetLinks to fetch a page into a temporary file and pull link-like attribute values
 * out of it with ParseHTML. It then records the visit in the shared downloadedLinks lists, reports
 * it through the update delegate, and recurses into each resolved child with one less depth,
 * polling the canceled delegate between steps so a crawl can stop early. The other static helpers
 * split, join and compare URL strings by plain text search, guess a file's text encoding from its
 * leading bytes, and build local save paths.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Net;
using System.Collections;

namespace WebUtil
{
    /// <summary>
    /// Filled by getWebFileInfo; when the request fails every field keeps the default set by the
    /// constructor.
    /// </summary>
    public class WebFileInfo
    {
        public string url;          //ファイルのurl
        public long size;           //ファイルのサイズ
        public string contentType;  //ファイルのContentType
        public DateTime lastModified;      //ファイルの更新日時

        public WebFileInfo()
        {
            url = "";
            size = 0;
            contentType = "";
            lastModified = new DateTime();
        }

    }

    /// <summary>
    /// Four parallel lists in which entry i of each describes one recorded visit: the URL, the page
    /// it was found on, the status text and the depth left at that visit. investigateLinks appends
    /// to all four together so they stay the same length, and Clear empties all four.
    /// </summary>
    public class downloadedLinks
    {
        public List<string> links;
        public List<string> referredLinks;
        public List<string> status;
        public List<int> depth;

        public downloadedLinks()
        {
            links = new List<string>();
            referredLinks = new List<string>();
            status = new List<string>();
            depth = new List<int>();
        }

        public void Clear()
        {
            links.Clear();
            referredLinks.Clear();
            status.Clear();
            depth.Clear();
        }
    }

    /// <summary>
    /// Outcome of one fetch: it starts as Success and OK, downloadAndGetLinks overwrites it on
    /// redirect or failure, and getStatusText turns it into the text stored in downloadedLinks.
    /// </summary>
    public class webError
    {
        public WebExceptionStatus webStatus;
        public HttpStatusCode httpStatus;
        public string errorMessage;

        public webError()
        {
            httpStatus = HttpStatusCode.OK;
            webStatus = WebExceptionStatus.Success;
            errorMessage = "";
        }
    }

    /// <summary>
    /// 中止されたか(trueなら探索をやめる)
    /// </summary>
    public delegate bool ProgressCanceled();

    /// <summary>
    /// 調べたリンクの進捗を知らせる
    /// </summary>
    /// <param name="url">調べたURL</param>
    /// <param name="referredUrl">参照元のURL</param>
    /// <param name="status">状態</param>
    public delegate void UpdateProgressStatus(string url, string referredUrl, string status);

    /// <summary>
    /// WebToolクラス
    /// </summary>
    public class WebTool
    {
        /// <summary>
        /// DebugWrite
        /// </summary>
        /// <param name="text"></param>
        public static void DebugWrite(string text)
        {
            //ファイルリスナーを取得
            System.Diagnostics.DefaultTraceListener listener =
                (System.Diagnostics.DefaultTraceListener)
                System.Diagnostics.Debug.Listeners["Default"];
            //ログファイルを指定
            listener.LogFileName = @"c:\debug.txt";
            // The listener's log file is set again on every call; Debug.WriteLine is conditional
            // on the DEBUG symbol, so without it only that setup runs.
            System.Diagnostics.Debug.WriteLine(text);
        }

        /// <summary>
        /// Samples up to the first 6 KB of the file and returns, in this order: the preferred
        /// encoding for three bytes or fewer, an encoding named by a byte order mark, UTF-16 or
        /// null for samples with control bytes, ISO-2022-JP for JIS escape sequences, and otherwise
        /// whichever of EUC-JP, Shift-JIS and UTF-8 best fits the byte patterns.
        /// </summary>
        public static Encoding encodingAutoDetect(string fileName, Encoding preferredEncoding)
        {
            Encoding enc = preferredEncoding;

            // Read start file
            byte[] buf = new byte[6 * 1024];
            int readBytes;
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                try
                {
                    readBytes = fs.Read(buf, 0, 6 * 1024);
                }
                catch
                {
                    if (fs.Length - fs.Position < 6 * 1024)
                    {
                        readBytes = (int)(fs.Length - fs.Position);
                    }
                    else
                    {
                        readBytes = 6 * 1024;
                    }
                }
            }

            // Three bytes or fewer are too few to judge, so the caller's preference is returned
            // unchanged.
            if (readBytes <= 3) return enc;


            // Byte order marks are checked first, UTF-8's three bytes and then the two UTF-16
            // orders; ff fe is little-endian (Encoding.Unicode) and fe ff is big-endian.
            if (buf[0] == 0xef && buf[1] == 0xbb && buf[2] == 0xbf)
            {
                // UTF-8 BOM あり
                enc = Encoding.UTF8;
                return enc;
            }
            else if (buf[0] == 0xff && buf[1] == 0xfe)
            {
                // ff fehsU+FEFF(ZERO WIDTH NO-BREAK SPACE)
                enc = Encoding.Unicode;
                return enc;
            }
            else if (buf[0] == 0xfe && buf[1] == 0xff)
            {
                // fe ffhsU+FEFF(ZERO WIDTH NO-BREAK SPACE)
                enc = Encoding.BigEndianUnicode;
                return enc;
            }

            int fileSize = readBytes;
            int asciiCodeCount = 0;

            int unicodeNullCodeCount = 0;
            // Any byte at or below 0x06, or equal to 0x7f or 0xff, marks the sample as non-text. A
            // 0x00 that follows a byte at or below 0x7f and is not the last byte is also counted
            // as the high half of a little-endian UTF-16 character.
            for (int i = 0; i < fileSize; i++)
            {
                // バイナリコードかASCII
                if (buf[i] <= 0x06 || buf[i] == 0x7f || buf[i] == 0xff)
                {
                    asciiCodeCount++;
                    if (fileSize - 1 > i && buf[i] == 0x00 && i > 0 && buf[i - 1] <= 0x7f)
                    {
                        unicodeNullCodeCount++;
                    }
                }
            }

            // With any such byte present the result is UTF-16 little-endian if at least one such
            // zero was seen, otherwise null; downloadAndGetLinks turns a null into the preferred
            // encoding with ??.
            if (asciiCodeCount > 0)
            {
                if (unicodeNullCodeCount > 0)
                {
                    return Encoding.Unicode;
                }
                else
                {
                    return null;
                }
            }


            // SJIS or JIS or EUC or UTF-8
            byte word1, word2;

            // ESC シーケンス
            for (int i = 0; i < fileSize - 1; i++)
            {
                word1 = buf[i];
                word2 = buf[i + 1];

                // An escape byte followed by one of the listed JIS sequences selects code page
                // 50220 (ISO-2022-JP), and an escape followed by a byte of 0x80 or more returns
                // ASCII. Tests such as fileSize - 2 > i keep the look-ahead inside the bytes read,
                // and an escape that matches none of these is passed over.
                if (word1 == 0x1b)
                {
                    // Check ESC
                    if (word2 >= 0x80)
                    {
                        //SS2, SS3
                        return Encoding.ASCII;
                    }
                    else if (fileSize - 2 > i && word2 == 0x24 && buf[i + 2] == 0x40)
                    {
                        // JIS X 0208-1978
                        return Encoding.GetEncoding(50220);
                    }
                    else if (fileSize - 2 > i && word2 == 0x24 && buf[i + 2] == 0x42)
                    {
                        // JIS X 0208-1983
                        return Encoding.GetEncoding(50220);
                    }
                    else if (fileSize - 5 > i && word2 == 0x26 && buf[i + 2] == 0x40 &&
                       buf[i + 3] == 0x1b && buf[i + 4] == 0x24 && buf[i + 5] == 0x42)
                    {
                        // JIS X 0208-1990
                        return Encoding.GetEncoding(50220);
                    }
                    else if (fileSize - 3 > i && word2 == 0x24 && buf[i + 2] == 0x28 && buf[i + 3] == 0x44)
                    {
                        // JIS X 0212-1990
                        return Encoding.GetEncoding(50220);
                    }
                    else if (fileSize - 2 > i && word2 == 0x28 && (buf[i + 2] == 0x42 || buf[i + 2] == 0x4a))
                    {
                        // JIS X 0201-1976 Roman Set
                        return Encoding.GetEncoding(50220);
                    }
                    else if (fileSize - 2 > i && word2 == 0x28 && buf[i + 2] == 0x49)
                    {
                        // JIS X 0201-1976 Kana Set
                        return Encoding.GetEncoding(50220);
                    }
                }
            }

            // Each of the three scans below runs over the sample on its own, adding the byte
            // length of every pair or triple that fits that encoding's lead and trail ranges and
            // jumping past it; bytes that fit nothing are stepped over one at a time.
            int sjisCharCount = 0;

            // Shift-JIS のバイト並び
            // 0x81-0x9f, 0xe0-0xfc | 0x40-0x7e, 0x80-0xfc
            for (int i = 0; i < fileSize - 1; i++)
            {
                word1 = buf[i];
                word2 = buf[i + 1];
                if (((word1 >= 0x81 && word1 <= 0x9f) || (word1 >= 0xe0 && word1 <= 0xfc))
                 && ((word2 >= 0x40 && word2 <= 0x7e) || (word2 >= 0x80 && word2 <= 0xfc)))
                {
                    sjisCharCount += 2;
                    i++;
                }
            }


            int eucCharCount = 0;

            // EUC-JP のバイト並び
            // 0xa1-0xfe 0xa1-0xfe | 0xa1-0xdf || 0xa1-0xfe 0xa1-0xfe || 0x8f 0xa1-0xfe 0xa1-0xfe
            for (int i = 0; i < fileSize - 1; i++)
            {
                word1 = buf[i];
                word2 = buf[i + 1];
                // Two-byte code pairs, or 0x8e followed by a half-width kana byte, add 2; the 0x8f
                // prefix of a three-byte supplementary character adds 3.
                if (word1 >= 0xa1 && word1 <= 0xfe && word2 >= 0xa1 && word2 <= 0xfe || (word1 == 0x8e && word2 >= 0xa1 && word2 <= 0xdf))
                {
                    eucCharCount += 2;
                    i++;
                }
                else if (fileSize - 2 > i && word1 == 0x8f && word2 >= 0xa1 && word2 <= 0xfe && (buf[i + 2] >= 0xa1 && buf[i + 2] <= 0xfe))
                {
                    eucCharCount += 3;
                    i += 2;
                }
            }

            int utf8CharCount = 0;

            // UTF-8 のバイト並び
            // 0xc0-0xdf 0x80-0xbf | 0xe0-0xef 0x80-0xbf 0x80-0xbf
            for (int i = 0; i < fileSize - 1; i++)
            {
                word1 = buf[i];
                word2 = buf[i + 1];
                // Only two- and three-byte UTF-8 forms are counted; longer sequences add nothing
                // here.
                if (word1 >= 0xc0 && word1 <= 0xdf && (word2 >= 0x80 && word2 <= 0xbf))
                {
                    utf8CharCount += 2;
                    i++;
                }
                else if (fileSize - 2 > i && word1 >= 0xe0 && word1 <= 0xef
                    && (word2 >= 0x80 && word2 <= 0xbf)
                    && (buf[i + 2] >= 0x80 && buf[i + 2] <= 0xbf))
                {
                    utf8CharCount += 3;
                    i += 2;
                }
            }

            // The strictly largest count wins. For example, the bytes A4 A2 fit no Shift-JIS or
            // UTF-8 lead range but both lie in 0xa1-0xfe, giving EUC 2, Shift-JIS 0 and UTF-8 0,
            // so code page 51932 (EUC-JP) is chosen; 932 is Shift-JIS. Any tie for the top,
            // including all zero, falls back to the preferred encoding.
            if (eucCharCount > sjisCharCount && eucCharCount > utf8CharCount)
            {
                enc = Encoding.GetEncoding(51932);
            }
            else if (sjisCharCount > eucCharCount && sjisCharCount > utf8CharCount)
            {
                enc = Encoding.GetEncoding(932);
            }
            else if (utf8CharCount > eucCharCount && utf8CharCount > sjisCharCount)
            {
                enc = Encoding.UTF8;
            }
            else
            {
                enc = preferredEncoding;
            }

            return enc;
        }

        /// <summary>
        /// Reads at most the first 2048 characters and returns the text between the end of the
        /// first &lt;title...&gt; opening tag and the first &lt;/title, both found
        /// case-insensitively under the current culture. A read failure leaves the text empty, any
        /// missing marker returns an empty string, and the title is returned untrimmed.
        /// </summary>
        public static string readTitle(string fileName, Encoding preferredEncoding)
        {
            string text = "";
            try
            {
                char[] buf = new char[2 * 1024];
                // encodingAutoDetect opens and closes the file to sample its bytes before this
                // reader opens it again.
                using (StreamReader reader = new StreamReader(fileName, encodingAutoDetect(fileName, preferredEncoding)))
                {
                    reader.Read(buf, 0, 2 * 1024);
                    text = new String(buf);
                }
            }
            catch
            {
            }

            int titleStartPos = text.IndexOf("<title", StringComparison.CurrentCultureIgnoreCase);
            if (titleStartPos == -1) return "";
            // The search for '>' starts past '<title', so attributes in the opening tag are
            // skipped: for <title lang=x>Home</title> the result is Home.
            int titleEndPos = text.IndexOf(">", titleStartPos + 1);
            if (titleEndPos == -1) return "";
            int titleLastPos = text.IndexOf("</title", StringComparison.CurrentCultureIgnoreCase);
            if (titleLastPos == -1) return "";
            string title = text.Substring(titleEndPos + 1, titleLastPos - titleEndPos - 1);
            return title;

        }


        /// <summary>
        /// Urlからファイルのサイズ、Content-Typeなどの情報を取得する
        /// </summary>
        /// <param name="url">対象のURL</param>
        /// <returns></returns>
        public static WebFileInfo getWebFileInfo(string url)
        {
            //ファイルのサイズを表示する
            WebFileInfo fileInfo = new WebFileInfo();
            // The length, content type and Last-Modified value are copied from the response;
            // ContentLength is -1 when the server sends no length. On any exception the defaults
            // stay in place, and an error response is closed.
            try
            {
                WebRequest req = WebRequest.Create(url);
                HttpWebResponse res = (HttpWebResponse)req.GetResponse();
                fileInfo.size = res.ContentLength;        //サイズ
                fileInfo.contentType = res.ContentType;   //ContentType
                fileInfo.lastModified = res.LastModified; //ファイルの更新日
                res.Close();

            }
            catch (WebException e)
            {
                //エラーの応答も閉じる
                if (e.Response != null) e.Response.Close();
            }
            catch
            {
            }
            return fileInfo;
        }

        /// <summary>
        /// URLを訂正し、可能なら末尾にフォルダのスラッシュを追加する
        /// UserAgent指定
        /// </summary>
        /// <param name="url">訂正したいURL</param>
        /// <returns>訂正したURL</returns>
        public static string testBaseUrl(string url, int userAgentIndex)
        {
            string newUrl = url;
            try
            {
                //WebRequestの作成
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                webRequest.UserAgent =getUserAgent(userAgentIndex);

                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                string redirectedUrl = webResponse.ResponseUri.ToString();
                string redirectedPath = extractUrlPath(redirectedUrl);

                //フォルダかどうかを処理する
                if (newUrl.ToLower() == redirectedUrl.ToLower())
                {
                    newUrl = redirectedPath;
                }

                webResponse.Close();

            }
            catch (WebException e)
            {
                //エラーの応答も閉じる
                if (e.Response != null) e.Response.Close();
            }
            catch (Exception)
            {

            }
            return newUrl;
        }


        /// <summary>
        /// URLからドメイン名だけ取り出す
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string extractUrlDomain(string url)
        {
            string trimedUrl = trimQueriesBookmark(url);
            int i = trimedUrl.IndexOf("://");
            if (i == -1) return "";
            int i2 = trimedUrl.IndexOf('/', i + 4);
            if (i2 == -1) return trimedUrl;
            else return trimedUrl.Substring(0, i2);
        }

        /// <summary>
        /// URLからドメイン名だけ取り出す
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string extractUrlDomainName(string url)
        {
            string trimedUrl = trimQueriesBookmark(url);
            int i = trimedUrl.IndexOf("://");
            if (i == -1) return "";
            int i2 = trimedUrl.IndexOf('/', i + 4);
            if (i2 == -1) return trimedUrl.Substring(i + 3);
            else return trimedUrl.Substring(i + 3, i2 - i - 2).TrimEnd('/');
        }

        /// <summary>
        /// クエリとブックマークを取り出す
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string trimQueriesBookmark(string url)
        {
            // Cuts at the first '?', '&' or '#'. A match at position 0 is not cut because i > 0 is
            // required, and with no match the URL comes back unchanged.
            char[] c = { '?', '&', '#' };
            string trimedUrl = url;
            int i = url.IndexOfAny(c);
            if (i > 0) trimedUrl = url.Substring(0, i);
            return trimedUrl;
        }

        /// <summary>
        /// ブックマークを取り出す
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string trimBookmark(string url)
        {
            // Cuts at the first '#' unless it is the first character.
            string trimedUrl = url;
            int i = url.IndexOf('#');
            if (i > 0) trimedUrl = url.Substring(0, i);
            return trimedUrl;
        }
        /// <summary>
        /// URLからファイル名だけ取り出す
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string extractUrlName(string url)
        {
            string trimedUrl = trimQueriesBookmark(url);
            int i = trimedUrl.IndexOf("://");
            if (i == -1) i = -4;
            int i2 = trimedUrl.LastIndexOf('/');
            if (i + 2 >= i2) return "";
            return trimedUrl.Substring(i2 + 1);
        }

        /// <summary>
        /// Urlから拡張子を取り出す
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string extractUrlExt(string url)
        {
            string name = extractUrlName(url);
            int i = name.LastIndexOf(".");
            if (i == -1) return "";
            else return name.Substring(i + 1);
        }

        public static string extractUrlQueries(string url)
        {
            // Everything after the first '?' once any '#' part is removed; p?x=1&y=2#t gives
            // x=1&y=2.
            string trimedUrl = trimBookmark(url);
            int i = trimedUrl.IndexOf('?');
            if (i == -1) return "";
            else return trimedUrl.Substring(i + 1);
        }


        /// <summary>
        /// Urlのブックマークを取り出す
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string extractUrlBookmark(string url)
        {
            // Text after the last '#', or empty when there is none.
            int i = url.LastIndexOf('#');
            if (i == -1) return "";
            else return url.Substring(i + 1);
        }

        /// <summary>
        /// URLからパスだけ取り出す
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static string extractUrlPath(string url)
        {
            string trimedUrl = trimQueriesBookmark(url);

            int i = trimedUrl.LastIndexOf('/');

            if (i <= 0) return "";
            return trimedUrl.Substring(0, i);
        }


        /// <summary>
        /// BaseURLからRelativeなURLの絶対アドレスを求める
        /// </summary>
        /// <param name="baseUrl">http://aaa.com/bbb/のようなアドレス</param>
        /// <param name="relativeUrl">ccc/test.htmlのような相対アドレス</param>
        /// <returns></returns>
        public static string combineUrl(string baseUrl, string relativeUrl)
        {
            if (relativeUrl.Contains(":")) return relativeUrl;

            if (relativeUrl.StartsWith("/"))
            {
                return combineUrl(extractUrlDomain(baseUrl), relativeUrl.Substring(1));
            }
            else if (relativeUrl.StartsWith("./"))
            {
                return combineUrl(baseUrl, relativeUrl.Substring(2));
            }
            else if (relativeUrl.StartsWith("../"))
            {
                return combineUrl(extractUrlPath(baseUrl.TrimEnd('/')), relativeUrl.Substring(3));
            }
            else
            {
                // A slash is inserted only when the base doesn't already end in one.
                string slashConnector = baseUrl.EndsWith("/") ? "" : "/";
                return baseUrl + slashConnector + relativeUrl;
            }

        }

        /// <summary>
        /// Url1とUrl2がドメインが同じか(探索可能か)
        /// </summary>
        /// <param name="url1">調べるURL</param>
        /// <param name="url2">調べるURL</param>
        /// <returns>同じならtrue</returns>
        public static bool isSameUrlDomain(string url1, string url2)
        {
            // Compares the scheme-host-port prefixes ignoring case, so the http and https forms of
            // one host differ; two strings that both lack '://' both give empty and count as
            // equal.
            if (extractUrlDomain(url1).ToLower() == extractUrlDomain(url2).ToLower()) return true;
            return false;
        }

        /// <summary>
        /// Urlがbaseurlに含まれているか(BaseURLを含む下層階層か判定するのに使う)
        /// </summary>
        /// <param name="url"></param>
        /// <param name="baseUrl"></param>
        /// <returns></returns>
        public static bool isIncludedInBaseUrl(string url, string baseUrl)
        {
            string lowerBaseUrl = baseUrl.ToLower();
            if (extractUrlExt(baseUrl) != "")
            {
                //拡張子付きのファイルの場合、フォルダを抽出し、比較のためにスラッシュを付けておく
                lowerBaseUrl = extractUrlPath(lowerBaseUrl) + "/";
            }
            else if (extractUrlExt(baseUrl) == "" && !baseUrl.EndsWith("/"))
            {
                //フォルダ名が分かっていてスラッシュが付いていない場合には、比較のためにスラッシュを付けておく
                lowerBaseUrl += "/";
            }

            if (url.ToLower().StartsWith(lowerBaseUrl)) return true;

            return false;
        }

        public static bool isSameUrlMainDomain(string url, string baseUrl)
        {
            // Splits both host names at dots and counts matching labels from the right. The last
            // label of url, without any ':port', sets the threshold: 2 matching labels are enough
            // for the generic endings listed below, and 3 are needed for any other ending. For
            // a.b.com and c.b.com, com and b match, the counter reaches 2 and the result is true.
            // The test also succeeds when every label of the shorter name matched, as with b.com
            // against a.b.com.
            string[] urlDomains = extractUrlDomainName(url).ToLower().Split('.');
            string[] baseUrlDomains = extractUrlDomainName(baseUrl).ToLower().Split('.');

            int urlStart = urlDomains.Length - 1;
            int baseUrlStart = baseUrlDomains.Length - 1;
            int counter = 0;

            string tld = urlDomains[urlStart].IndexOf(':') > 0 ? urlDomains[urlStart].Substring(0, urlDomains[urlStart].IndexOf(':')) : urlDomains[urlStart];

            int thresholdDomain;

            if (tld == "com" || tld == "net" || tld == "org" || tld == "info" || tld == "biz" ||
                tld == "name" || tld == "pro" || tld == "aero" || tld == "coop" || tld == "museum" ||
                tld == "jobs" || tld == "travel" || tld == "mail" || tld == "cat" || tld == "post" ||
                tld == "asia" || tld == "mobi" || tld == "tel" || tld == "int" || tld == "gov" ||
                tld == "mil" || tld == "edu" || tld == "arpa")
            {
                thresholdDomain = 1;
            }
            else
            {
                thresholdDomain = 0;
            }


            for (counter = 0; urlStart - counter >= 0 && baseUrlStart - counter >= 0; counter++)
            {
                // Compare the domain names
                if (urlDomains[urlStart - counter] != baseUrlDomains[baseUrlStart - counter])
                    break;
            }

            // Check if we have cleared the common domain name of the base url.
            if (counter >= (3 - thresholdDomain) || counter > urlStart || counter > baseUrlStart) return true;

            return false;
        }

        /// <summary>
        /// 引数のURLが本当にWEBのURLかを見る
        /// </summary>
        /// <param name="url">チェックするURL</param>
        /// <returns>本当ならTrue</returns>
        public static bool isHttpUrl(string url)
        {
            return (url.ToLower().StartsWith("http://") || url.ToLower().StartsWith("https://"));
        }

        /// <summary>
        /// WEBのURLからローカルのどこに保存するかという文字列を作る
        /// %2Aなどの文字の置換も行う
        /// </summary>
        /// <param name="url">WEBからのURL</param>
        /// <param name="localFolder">保存先のローカルのフォルダ</param>
        /// <param name="defaultFileName">Defaultとして保存するファイル名</param>
        /// <param name="defaultHtmlExt">Defaultの拡張子</param>
        /// <returns></returns>
        public static string getLocalPath(string localFolder, string url, string baseUrl, string defaultFileName, string defaultHtmlExt)
        {
            char[] delimiter = { ',', ';', ':', '?', '"', '<', '>', '|' };
            string localPath = url;

            ////http:// --> hihi (//の検索)
            int i = localPath.IndexOf("//");
            if (i >= 0) localPath = localPath.Substring(i + 2);

            //Web上のファイル名を取り出す --> hhh.hhh.com/hhdjj/dsd/
            i = localPath.IndexOf("/");
            if (i >= 0) localPath = localPath.Substring(i + 1);

            if (!isSameUrlDomain(url, baseUrl))
            {
                //ドメインを追加する
                localPath = Path.Combine(extractUrlDomainName(url), localPath);
            }

            foreach (char c in delimiter)
            {
                localPath = localPath.Replace(c, '_');
            }
            //ディレクトリの区切り文字を\に変える
            localPath = localPath.Replace('/', '\\');
            //区切り文字がついていたら、ファイル名をそのまま後ろに
            if (localPath.EndsWith("\\") || localPath == "") localPath += defaultFileName;
            if (!localPath.EndsWith(".htm") && !localPath.EndsWith(".html")) localPath += defaultHtmlExt;
            return Path.Combine(localFolder, localPath);

        }

        /// <summary>
        /// シャートカットファイルからURLを取り出す
        /// </summary>
        /// <param name="shortcut"></param>
        /// <returns></returns>
        public static string getUrlFromShortcut(string shortcut)
        {
            // Reads the file line by line with the system default code page and returns the text
            // after the first line starting with url= in any case; when no such line exists or
            // reading throws, the result is empty.
            string url = "";
            try
            {
                using (System.IO.StreamReader reader = new System.IO.StreamReader(shortcut, Encoding.Default))
                {
                    string line = "";
                    while (reader.Peek() >= 0)
                    {
                        line = reader.ReadLine();
                        if (line.ToLower().StartsWith("url="))
                        {
                            url = line.Substring(4);
                            break;
                        }
                    }
                }
            }
            catch
            {
            }
            return url;
        }

        /// <summary>
        /// Depth-first crawl in which depth counts the levels still allowed: a call with depth 0
        /// still fetches its page and children get depth - 1, so a starting depth of 2 fetches
        /// three levels. A URL already recorded with equal or greater depth is skipped. One
        /// recorded with less depth has its stored depth raised and is fetched again, and that
        /// visit appends a new row. Every recursive call shares downloadedLinks, and update fires
        /// once per recorded visit.
        /// </summary>
        public static void investigateLinks(string url, string referredUrl, string baseUrl, int depth, bool searchWithInBaseURL, bool searchOtherSubDomains, bool cgiIgnoreArg, int userAgentIndex, ref downloadedLinks downloadedLinks, ProgressCanceled canceled, UpdateProgressStatus update, Encoding preferredEncoding)
        {
            int visitedIndex;
            List<string> children = new List<string>();
            webError webError;
            // Cancellation is checked first and again before each fetch and recursion, so a crawl
            // unwinds without recording more rows.
            if (canceled()) return;

            visitedIndex = downloadedLinks.links.IndexOf(url);
            if (visitedIndex != -1)
            {
                // A page first reached at depth 1 and later at depth 3 is fetched again because 1
                // < 3; reached again at depth 1 or 0, it is skipped.
                if (downloadedLinks.depth[visitedIndex] >= depth) return;
                else downloadedLinks.depth[visitedIndex] = depth;
            }

            DebugWrite(depth + " " + url + " " + DateTime.Now);

            // Negative depth ends the recursion, and non-web URLs are neither fetched nor
            // recorded.
            if (depth >= 0 && isHttpUrl(url))
            {
                children.Clear();
                webError = new webError();
                string sURL,sStatus;
                // A re-visit reaching this point has more depth left, so its links are parsed
                // again (isAlreadDownloaded is false).
                foreach (string link in downloadAndGetLinks(url, baseUrl, depth, searchWithInBaseURL, searchOtherSubDomains, false, userAgentIndex, ref webError, canceled, update, preferredEncoding))
                {
                    sURL = link;
                    if (canceled()) return;

                    //OCNの情報おかしいとは、\frame.cgi&https://　みたいなのが出てくるので、それはdelとして
                    if (cgiIgnoreArg && link.IndexOf('&') > 0) sURL = link.Substring(0, link.IndexOf('&'));

                    // downloadAndGetLinks can return the same value several times, so duplicates
                    // are dropped here.
                    if (children.Contains(sURL) == false) children.Add(sURL);
                }

                // The visit is recorded only after its page has been fetched and parsed but before
                // its children are visited, so a child that links back to this page finds this row
                // and stops.
                sStatus=WebTool.getStatusText(webError);
                downloadedLinks.links.Add(url);
                downloadedLinks.referredLinks.Add(referredUrl);
                downloadedLinks.status.Add(sStatus);
                downloadedLinks.depth.Add(depth);
                update(url, referredUrl, sStatus);



                // Sorting makes children get crawled in alphabetical order of their raw link text.
                children.Sort();
                foreach (string childSource in children)
                {

                    string child;

                    // A link with no extension and no trailing slash is treated as a folder and
                    // gets '/' appended, so docs becomes docs/; p.html and links already ending in
                    // '/' are left alone.
                    child = childSource + (WebTool.extractUrlExt(childSource) == "" && !childSource.EndsWith("/") ? "/" : "");
                    string parent = url + (url.EndsWith("/") ? "defaultFileName" : "");
                    string childUrl = WebTool.combineUrl(WebTool.extractUrlPath(parent), child);

                    // Eliminate bookmarks so links on a same page with a different bookmark will be avoided.
                    if (childUrl.Contains("#"))
                    {
                        childUrl = childUrl.Substring(0, childUrl.IndexOf('#'));
                    }
                    if (canceled()) return;
                    // The same downloadedLinks instance is passed down, so the visits of every
                    // branch are seen by the later checks.
                    investigateLinks(childUrl, url, baseUrl, depth - 1, searchWithInBaseURL, searchOtherSubDomains, cgiIgnoreArg, userAgentIndex, ref downloadedLinks, canceled, update, preferredEncoding);
                }
            }
        }

        /// <summary>
        /// htmlをダウンロードし、内容を全てtrxtに保存し、リンク一覧を取得する
        /// </summary>
        /// <param name="url">調べるhtmlのURL</param>
        /// <returns></returns>
        public static string[] downloadAndGetLinks(string url, string baseUrl, int depth, bool searchWithInBaseURL, bool searchOtherSubDomains, bool isAlreadDownloaded, int userAgentIndex, ref webError webError, ProgressCanceled canceled, UpdateProgressStatus update, Encoding preferredEncoding)
        {
            // Collects raw attribute values, not yet resolved against the page URL. Every exit
            // returns them as an array, which is empty when the call is canceled early, the
            // request fails or the page is filtered out; webError is filled in place for the
            // caller.
            ArrayList childHtmlList = new ArrayList();
            string outputTemp = "";
            string outputText = "";
            string contentType = "";
            bool crossDomainError = false;

            if (canceled()) return (string[])childHtmlList.ToArray(typeof(string));

            try
            {
                //WebRequestの作成
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                webRequest.UserAgent = getUserAgent(userAgentIndex);
                webRequest.AuthenticationLevel = System.Net.Security.AuthenticationLevel.MutualAuthRequested;
                //ログオン中のユーザーの資格情報は、探索するサイトのドメインにだけ渡す
                if (isSameUrlDomain(url, baseUrl)) webRequest.Credentials = CredentialCache.DefaultCredentials;

                // GetResponse follows redirects by default, so ResponseUri below can differ from
                // url; an HTTP error status arrives as a WebException with ProtocolError.
                HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse();
                contentType = webResponse.ContentType.ToLower();

                //取り敢えず見つけたhtmlを所定のフォルダに保存
                outputTemp = Path.GetTempFileName();
                
                try
                {
                    // GetTempFileName creates an empty file; it is removed here and written again
                    // only for an HTML body, and a directory of that name is also removed if
                    // present. Failures in both steps are ignored.
                    File.Delete(outputTemp);
                }
                catch
                {

                }
                try
                {
                    Directory.Delete(outputTemp);
                }
                catch
                {

                }

                DebugWrite(url + " --> " + outputTemp);

                // Only bodies whose content type starts with text/html are saved; for other types
                // nothing is written and the temp path is still deleted at the end.
                if (contentType.StartsWith("text/html"))
                {
                    DebugWrite("■downloaded■");
                    System.IO.Stream receiveStream = webResponse.GetResponseStream();
                    if (!Directory.Exists(Path.GetDirectoryName(outputTemp)))
                        Directory.CreateDirectory(Path.GetDirectoryName(outputTemp));
                    byte[] b = new byte[2048];
                    byte[] tempB = new byte[2048];
                    using (System.IO.FileStream writeStream = new System.IO.FileStream(
                        outputTemp, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                    {
                        while (true)
                        {
                            // A canceled copy stops here, and the cancellation check after the try
                            // block deletes the partial file.
                            if (canceled()) break;
                            int readBytes;
                            try
                            {
                                readBytes = receiveStream.Read(b, 0, 2048);
                            }
                            catch
                            {
                                if (receiveStream.Length - receiveStream.Position < 2048)
                                {
                                    readBytes = (int)(receiveStream.Length - receiveStream.Position);
                                }
                                else
                                {
                                    readBytes = 2048;
                                }
                                receiveStream.Seek(readBytes, System.IO.SeekOrigin.Current);
                                writeStream.Write(tempB, 0, readBytes);
                                continue;
                            }
                            // Read returns 0 only at the end of the stream.
                            if (readBytes == 0) break;
                            writeStream.Write(b, 0, readBytes);
                        }

                    }
                    receiveStream.Close();
                }

                //リダイレクトが発生したか
                if (isHttpUrl(webResponse.ResponseUri.ToString()))
                {
                    string redirectedUrl = webResponse.ResponseUri.ToString();

                    // The comparison is exact and case-sensitive. Any difference marks the visit
                    // as 302 Found, and a change of scheme, host or port also sets
                    // crossDomainError so that the saved page is not parsed for links.
                    if (redirectedUrl != url)
                    {
                        //リダイレクトが発生していた
                        webError.httpStatus = HttpStatusCode.Found;

                        if (!isSameUrlDomain(url, redirectedUrl))
                        {
                            crossDomainError = true;
                        }
                    }

                }



                webResponse.Close();



            }
            catch (System.Net.WebException e)
            {
                // The status and message are recorded; for ProtocolError the HTTP status code and
                // description from the error response replace them, and that response is closed.
                // No links are returned.
                webError.webStatus = e.Status;
                webError.errorMessage = e.Message;

                if (e.Status == WebExceptionStatus.ProtocolError)
                {
                    webError.httpStatus = ((HttpWebResponse)e.Response).StatusCode;
                    webError.errorMessage = ((HttpWebResponse)e.Response).StatusDescription;
                    e.Response.Close();
                }
                return (string[])childHtmlList.ToArray(typeof(string));
            }
            catch (Exception e)
            {
                //ダウンロードや保存に失敗したら、エラーとして残し、保存途中のファイルは調べない
                webError.webStatus = WebExceptionStatus.UnknownError;
                webError.errorMessage = e.Message;
                // Clearing contentType keeps the parsing step below from reading a file that may
                // be partial.
                contentType = "";
            }

            // A cancellation during the download deletes the temp file and returns no links.
            if (canceled())
            {
                try
                {
                    File.Delete(outputTemp);
                }
                catch
                {

                }
                return (string[])childHtmlList.ToArray(typeof(string));
            }

            //親htmlと同じドメインか確認URL比較
            if (isSameUrlMainDomain(url, baseUrl))
            {
                //BaseURLに含まれるか
                if (!searchWithInBaseURL || isIncludedInBaseUrl(url, baseUrl))
                {
                    //ドメインを探索するか
                    if ((searchOtherSubDomains) || (!searchOtherSubDomains && isSameUrlDomain(url, baseUrl)))
                    {
                        //もうダウンロードしているか
                        if (!isAlreadDownloaded)
                        {

                            // Reached only when the requested url, not a redirect target, passes
                            // three tests against baseUrl: same main domain, inside the base
                            // folder when searchWithInBaseURL is set, and the same exact domain
                            // unless searchOtherSubDomains is set; isAlreadDownloaded true also
                            // skips parsing.
                            if (contentType.StartsWith("text/html"))
                            {
                                // A null from encodingAutoDetect, returned for a binary-looking
                                // sample, falls back to preferredEncoding.
                                using (StreamReader sr = new StreamReader(outputTemp, encodingAutoDetect(outputTemp, preferredEncoding) ?? preferredEncoding))
                                {
                                    outputText = sr.ReadToEnd();
                                }
                            }

                            if (canceled())
                            {
                                try
                                {
                                    File.Delete(outputTemp);
                                }
                                catch
                                {

                                }
                                return (string[])childHtmlList.ToArray(typeof(string));
                            }

                            // An empty body or a redirect to another domain yields no links.
                            if (outputText != "" && !crossDomainError)
                            {

                                ParseHTML parse = new ParseHTML();
                                parse.Source = outputText;

                                //しらみつぶしに調べる
                                while (!parse.Eof())
                                {
                                    //Tagを取り出す
                                    char c = parse.Parse();
                                    // Parse returns '\0' only after reading a whole tag; every
                                    // other character is text and passes by.
                                    if (c == 0)
                                    {
                                        AttributeList tag = parse.GetTag();
                                        // Attributes are looked up by name ignoring case, and each
                                        // listed attribute that is present adds its value, so one
                                        // tag can add several. href values starting with '#'
                                        // (same-page anchors) are skipped, and for every attribute
                                        // a value containing a quote character is skipped. Values
                                        // are added as written, relative or absolute, and may
                                        // repeat.
                                        if (tag["href"] != null)
                                        {
                                            if (!tag["href"].Value.StartsWith("#") && !tag["href"].Value.Contains("'") && !tag["href"].Value.Contains("\""))
                                            {
                                                childHtmlList.Add(tag["href"].Value);

                                            }
                                        }
                                        if (tag["src"] != null && !tag["src"].Value.Contains("'") && !tag["src"].Value.Contains("\""))
                                        {
                                            childHtmlList.Add(tag["src"].Value);
                                        }
                                        if (tag["code"] != null && !tag["code"].Value.Contains("'") && !tag["code"].Value.Contains("\""))
                                        {
                                            childHtmlList.Add(tag["code"].Value);
                                        }
                                        if (tag["background"] != null && !tag["background"].Value.Contains("'") && !tag["background"].Value.Contains("\""))
                                        {
                                            childHtmlList.Add(tag["background"].Value);
                                        }
                                        if (tag["action"] != null && !tag["action"].Value.Contains("'") && !tag["action"].Value.Contains("\""))
                                        {
                                            childHtmlList.Add(tag["action"].Value);
                                        }
                                        if (tag["dynsrc"] != null && !tag["dynsrc"].Value.Contains("'") && !tag["dynsrc"].Value.Contains("\""))
                                        {
                                            childHtmlList.Add(tag["dynsrc"].Value);
                                        }
                                        if (tag["cite"] != null && !tag["cite"].Value.Contains("'") && !tag["cite"].Value.Contains("\""))
                                        {
                                            childHtmlList.Add(tag["cite"].Value);
                                        }
                                        if (tag["longdesc"] != null && !tag["longdesc"].Value.Contains("'") && !tag["longdesc"].Value.Contains("\""))
                                        {
                                            childHtmlList.Add(tag["longdesc"].Value);
                                        }
                                        if (tag["lowsrc"] != null && !tag["lowsrc"].Value.Contains("'") && !tag["lowsrc"].Value.Contains("\""))
                                        {
                                            childHtmlList.Add(tag["lowsrc"].Value);
                                        }
                                    }
                                    // Cancellation stops the scan but keeps the links found so
                                    // far.
                                    if (canceled()) break;
                                }

                            }
                        }
                    }
                }
            }

            // The temp file is deleted on every path that reaches here, HTML or not; a failed
            // delete is ignored.
            try
            {
                File.Delete(outputTemp);
            }
            catch
            {

            }
            return (string[])childHtmlList.ToArray(typeof(string));
        }


        /// <summary>
        /// Shows the HTTP status name unless the fetch failed for a reason other than an HTTP
        /// error, in which case the network status name appears in parentheses: a name lookup
        /// failure gives (NameResolutionFailure), a 404 gives NotFound and a normal fetch gives OK.
        /// </summary>
        public static string getStatusText(webError webError)
        {
            string sStatus = webError.httpStatus.ToString();
            if (webError.webStatus != WebExceptionStatus.ProtocolError && webError.webStatus != WebExceptionStatus.Success)
                sStatus = "(" + webError.webStatus.ToString() + ")";
                

            return sStatus;
        }

        /// <summary>
        /// Maps indexes 0 to 10 to fixed User-Agent header strings; any other index gives an empty
        /// string, which callers still assign to the request.
        /// </summary>
        public static string getUserAgent(int userAgentIndex)
        {
            string sUserAgent="";
            switch (userAgentIndex)
            {
                case 0:
                    sUserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1)";
                    break;
                case 1:
                    sUserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows XP)";
                    break;
                case 2:
                    sUserAgent = "Mozilla/4.0 (compatible; MSIE 5.5; Windows NT 5.0)";
                    break;
                case 3:
                    sUserAgent = "Mozilla/4.0 (compatible; MSIE 5.01; Windows NT 5.0)";
                    break;
                case 4:
                    sUserAgent = "Mozilla/5.0 (Windows; U; Windows NT 5.1; ja; rv:1.8.0.3) Gecko/20060426 Firefox/1.5.0.3";
                    break;
                case 5:
                    sUserAgent = "Mozilla/5.0 (Windows; U; Windows NT 5.1; ja-JP; rv:1.4) Gecko/20030624 Netscape/7.1 (ax)";
                    break;
                case 6:
                    sUserAgent = "Mozilla/5.0 (Windows; U; Windows NT 5.1; ja-JP; rv:0.9.4.1) Gecko/20020508 Netscape6/6.2.3";
                    break;
                case 7:
                    sUserAgent = "Opera/9.00 (Windows NT 5.1; U; ja)";
                    break;
                case 8:
                    sUserAgent = "Mozilla/5.0 (Macintosh; U; PPC Mac OS X 10_4_11; ja-jp) AppleWebKit/525.18 (KHTML, like Gecko) Version/3.1.2";
                    break;
                case 9:
                    sUserAgent = "Googlebot/2.1 (+http://www.googlebot.com/bot.html)";
                    break;
                case 10:
                    sUserAgent = "DoCoMo/2.0 F901iC(c100;TB;W23H12)";
                    break;
            }
            return sUserAgent;
        }
    }
}
