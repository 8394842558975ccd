/*
 * Downloads an RSS feed over HTTP, parses it as XML and turns each item element into an RSSItem.
 * The image for an item is the src of the first img tag found in its text. A failure anywhere in
 * download, parsing or mapping yields an empty list instead of an exception.
 */
using jalvivo.Helpers;
using jalvivo.Models;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Essentials;

namespace jalvivo.Services
{
    public class RSSService
    {
        public async Task<List<RSSItem>> GetItemsFromServer(string feedUrl)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    // TryAddWithoutValidation sets these headers without the typed header checks,
                    // and they apply to this single request.
                    client.DefaultRequestHeaders.TryAddWithoutValidation("Accept", "text/html,application/xhtml+xml,application/xml");
                    client.DefaultRequestHeaders.TryAddWithoutValidation("Accept-Encoding", "gzip, deflate");
                    client.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", "Mozilla/5.0 (Windows NT 6.2; WOW64; rv:19.0) Gecko/20100101 Firefox/19.0");
                    client.DefaultRequestHeaders.TryAddWithoutValidation("Accept-Charset", "ISO-8859-1");

                    var data = await client.GetStringAsync(feedUrl);

                    // XDocument.Parse throws on malformed XML, which lands in the catch below.
                    var xml = System.Xml.Linq.XDocument.Parse(data);
                    // The creator element sits in its own XML namespace, so it must be looked up
                    // with this prefix, not by bare name.
                    XNamespace dc = "http://purl.org/dc/elements/1.1/";

                    // Descendants finds item elements at any depth. If any item lacks title,
                    // pubDate, creator, link or description, Element returns null and reading
                    // Value throws, so the whole feed comes back empty.
                    return xml.Descendants("item")
                            .Select(item => new RSSItem
                            {

                                Title = item.Element("title").Value,
                                PubDate = item.Element("pubDate").Value,
                                Creator = item.Element(dc + "creator").Value,
                                Link = item.Element("link").Value,
                                Description = item.Element("description").Value,
                                Image = getFirstImage(item.Value)
                            }).ToArray().ToList();
                }
            }
            catch (Exception)
            {
                return new List<RSSItem>();
            }
        }

        /// <summary>
        /// The regex matches lazily, so it takes the first img tag and the first quoted src inside
        /// it. Single and double quotes are both accepted, and case is ignored. For text containing
        /// &lt;img class="a" src="b.jpg"&gt;, the result is b.jpg.
        /// </summary>
        string getFirstImage(string searchFrom)
        {
            // Change the src attribute with a regex based on your needs
            var image = System.Text.RegularExpressions.Regex.Match(searchFrom, "<img.+?src=[\"'](.+?)[\"'].*?>",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase).Groups[1].Value;
            // When nothing matches, Groups[1].Value is already an empty string.
            if (image == null)
                image = "";
            return image;
        }



    }
}
