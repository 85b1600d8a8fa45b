/*
 * Crawls a site from the URL in the first argument down to the depth in the second. Each link is
 * printed with its status, address and referring page, separated by tabs.
 */
using System;
using System.Text;
using WebUtil;

namespace WebUtilExample
{
    /// <summary>
    /// サイトを探索し、リンクとその状態を表示する
    /// 使い方: Example.exe START_URL DEPTH
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            string url = args[0];
            string baseUrl = WebTool.testBaseUrl(url, 0);
            downloadedLinks links = new downloadedLinks();
            // The cancel callback always returns false, so the crawl runs until the depth is used
            // up.
            WebTool.investigateLinks(url, "", baseUrl, int.Parse(args[1]), true, false, false, 0, ref links,
                () => false,
                (link, referredUrl, status) => Console.WriteLine(status + "\t" + link + "\t" + referredUrl),
                Encoding.UTF8);
        }
    }
}
