/*
 * Feed item whose text fields are kept as given.
 */
using System;

namespace jalvivo.Models
{
    public class RSSItem
    {
        public string Title { get; set; }
        public string PubDate { get; set; }

        public string PubDateFormatted
        {
            get {
                // Parses with the current culture and shows day/month/year. Any failure, including
                // a null PubDate, returns PubDate unchanged.
                try
                {
                    var d = DateTime.Parse(PubDate);
                    return d.ToString("dd/MM/yyyy");
                } catch
                {
                    return PubDate;
                }
            }
        }
        public string Creator { get; set; }
        public string Link { get; set; }
        public string Description { get; set; }
        public string Image { get; set; }
    }
}
