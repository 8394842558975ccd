/*
 * SQLite-stored message with display helpers. Id is assigned by the database on insert.
 */
using System;
using SQLite;
using Xamarin.Forms;

namespace jalvivo.Models
{
    public class Notification
    {
        [PrimaryKey][AutoIncrement] public int Id { get; set; }
        public DateTime Sent { get; set; }
        public string Message { get; set; }
        public bool IsDismissed { get; set; }
        public string Subject { get; set; }
        public string From { get; set; }
        public string HtmlBody { get; set; }
        public string type { get; set; } = "notifications";

        [Ignore]
        public string SentDisplay
        {
            // ToLocalTime converts a Utc or Unspecified Sent from UTC, and leaves a Local value
            // unchanged. ToString uses the current culture's format.
            get {
                DateTime s = this.Sent;
                s = s.ToLocalTime();
                return s.ToString();
            }
        }

        [Ignore]
        public HtmlWebViewSource EmailWebviewSource
        {
            // A new source object is built on every read, wrapping HtmlBody as the page's HTML.
            get {
                return new HtmlWebViewSource()
                {
                    Html = this.HtmlBody
                };
            }
        }
    }
}
