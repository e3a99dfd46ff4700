// Stand-in of SimpleRSS, which no registry here serves: downloads feeds and reads the titles of
// their items (RSS) or entries (Atom).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace SimpleRSS
{
    public class feed
    {
        public string title { get; set; }
    }

    public static class RSS
    {
        /// <summary>
        /// One feed per item title of every URL, in order. A URL that fails to download or parse
        /// adds nothing; the call never throws.
        /// </summary>
        public static List<feed> getFeeds(List<string> urls)
        {
            var feeds = new List<feed>();
            foreach (string url in urls ?? new List<string>())
            {
                try
                {
                    string xml;
                    using (var client = new WebClient { Encoding = Encoding.UTF8 })
                    {
                        xml = client.DownloadString(url);
                    }
                    feeds.AddRange(XDocument.Parse(xml).Descendants()
                        .Where(e => e.Name.LocalName == "item" || e.Name.LocalName == "entry")
                        .Select(e => e.Elements().FirstOrDefault(t => t.Name.LocalName == "title"))
                        .Where(t => t != null)
                        .Select(t => new feed { title = t.Value.Trim() }));
                }
                catch (Exception e)
                {
                    Console.WriteLine("RSS FEED FAILED: " + url + " " + e.Message);
                }
            }
            return feeds;
        }
    }
}
