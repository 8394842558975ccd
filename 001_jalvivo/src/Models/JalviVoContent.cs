/*
 * JSON shapes for the content API response. Data holds one array per content type. Each array is
 * null when its key is missing from the JSON. Video, Article, WebLink and FAqQuestion share
 * ContentBase. ContentBase builds display values from nested objects. Quiz and HazardQuiz are also
 * SQLite tables keyed by ContentItemId. Their LastTaken and LastResult are [Ignore]d, so they stay
 * out of the table.
 */
using System;
using Newtonsoft.Json;
using SQLite;
using System.Linq;

namespace jalvivo.Models
{
    public class JalviVoContent
    {
        [JsonProperty("data")]
        public Data Data { get; set; }
    }

    public class Data
    {
        [JsonProperty("video")]
        public Video[] Video { get; set; }
        [JsonProperty("article")]
        public Article[] Article { get; set; }
        [JsonProperty("webLink")]
        public WebLink[] WebLinks { get; set; }
        [JsonProperty("fluxFAQQuestion")]
        public FAqQuestion[] FAqQuestion { get; set; }
        [JsonProperty("quiz")]
        public Quiz[] Quiz { get; set; }
        [JsonProperty("hazardQuiz")]
        public HazardQuiz[] HazardQuiz { get; set; }
    }

    /// <summary>
    /// Question references arrive as one comma-separated string rather than an array.
    /// </summary>
    public class Quiz
    {
        [JsonProperty("contentItemId")][PrimaryKey] public string ContentItemId { get; set; }
        [JsonProperty("displayText")] public string DisplayText { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("dVSAQuestions")] public string DVSAQuestions { get; set; }
        [JsonProperty("publishedUtc")] public DateTimeOffset PublishedUtc { get; set; }
        [JsonProperty("modifiedUtc")] public DateTimeOffset ModifiedUtc { get; set; }
        [JsonProperty("masterClass")] public bool MasterClass { get; set; }
        [JsonProperty("randomQuestions")] public bool RandomQuestions { get; set; }
        /// <summary>
        /// Ignoring a JSON null leaves SortOrder at its default 0, where a null could not be
        /// converted into a double.
        /// </summary>
        [JsonProperty("sortOrder", NullValueHandling = NullValueHandling.Ignore)] public double SortOrder { get; set; }
        [Ignore] public DateTime LastTaken { get; set; }
        [Ignore] public string LastResult { get; set; }
        /// <summary>
        /// Counts comma-separated entries. "a,b,c" gives 3, null gives 0, and an empty string gives
        /// 1, because splitting "" returns one empty element.
        /// </summary>
        [Ignore] public int NumberOfQuestions { get { return DVSAQuestions != null ? DVSAQuestions.Split(',').Length : 0; } }
    }
    public class HazardQuiz
    {
        [JsonProperty("contentItemId")][PrimaryKey] public string ContentItemId { get; set; }
        [JsonProperty("displayText")] public string DisplayText { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("dVSAVideos")] public string DVSAVideos { get; set; }
        [JsonProperty("publishedUtc")] public DateTimeOffset PublishedUtc { get; set; }
        [JsonProperty("modifiedUtc")] public DateTimeOffset ModifiedUtc { get; set; }
        [JsonProperty("sortOrder", NullValueHandling = NullValueHandling.Ignore)] public double SortOrder { get; set; }
        [Ignore] public DateTime LastTaken { get; set; }
        [Ignore] public string LastResult { get; set; }
        /// <summary>
        /// Same counting as NumberOfQuestions. "a,b" gives 2, null gives 0 and an empty string
        /// gives 1.
        /// </summary>
        [Ignore] public int NumberOfVideos { get { return DVSAVideos != null ? DVSAVideos.Split(',').Length : 0; } }
    }

    public class Video : ContentBase
    {
        [JsonProperty("videoFile")]
        public Thumbnail VideoFile { get; set; }
        [JsonProperty("link")]
        public string Link { get; set; }
    }

    /// <summary>
    /// A Category is itself a ContentBase, so it can nest its own Category and Trophies. Only
    /// TermContentItems is read for display.
    /// </summary>
    public class Category : ContentBase
    {
        [JsonProperty("termContentItems")]
        public TermContentItem[] TermContentItems { get; set; }
        [JsonProperty("tileColor")]
        public string TileColor { get; set; }
    }

    public class ContentBase
    {
        [JsonProperty("contentItemId")]
        public string ContentItemId { get; set; }
        [JsonProperty("displayText")]
        public string DisplayText { get; set; }
        [JsonProperty("jalviVoCategory")]
        public Category Category { get; set; }
        [JsonProperty("publishedUtc")]
        public DateTimeOffset PublishedUtc { get; set; }
        [JsonProperty("modifiedUtc")]
        public DateTimeOffset ModifiedUtc { get; set; }
        [JsonProperty("thumbnail")]
        public Thumbnail Thumbnail { get; set; }
        [JsonProperty("requiresRegistration")]
        public string RequiresRegistration { get; set; }
        [JsonProperty("relatedContent")]
        public RelatedContent RelatedContent { get; set; }
        [JsonProperty("trophies")]
        public Category Trophies { get; set; }
        [JsonProperty("sortOrder", NullValueHandling = NullValueHandling.Ignore)]
        public double SortOrder { get; set; }
        [JsonProperty("isNew", NullValueHandling = NullValueHandling.Ignore)]
        public bool IsNew { get; set; }
        /// <summary>
        /// Nullable with a false default. A JSON null sets it to null, because no NullValueHandling
        /// is given here.
        /// </summary>
        [JsonProperty("landscapeMode")]
        public bool? LandscapeMode { get; set; } = false;
        public string ThumbnailUrl
        {
            // A missing Thumbnail or an empty Urls array falls back to the bundled "icon.png". A
            // null Urls array throws at the Length check. Otherwise only the first URL is used. It
            // is prefixed with the content API base and suffixed with a 256×100 size query.
            get {
                if (Thumbnail == null)
                    return "icon.png";
                if (Thumbnail.Urls.Length == 0)
                    return "icon.png";
                return AppConstants.ContentAPIUrl + Thumbnail.Urls.First() + "?width=256&height=100";
            }
        }
        public string CategoryString
        {
            // A missing Category or empty TermContentItems gives "". A null TermContentItems
            // throws before the try. The catch covers a null first item, whose DisplayText access
            // would throw.
            get {
                if (Category == null)
                    return "";
                if (Category.TermContentItems.Length == 0)
                    return "";
                try
                {
                    return Category.TermContentItems.First().DisplayText;
                }
                catch(Exception)
                {
                    return "";
                }
            }
        }
    }

    public class WebLink : ContentBase
    {
        [JsonProperty("link")]
        public Link Link { get; set; }
        /// <summary>
        /// Reads straight through Link, so content without a "link" object throws here.
        /// </summary>
        public Uri LinkUrl { get
            {
                return Link.Url;
            } }
    }

    public class Article : ContentBase
    {
        [JsonProperty("htmlBody")]
        public HtmlBody HtmlBody { get; set; }
    }

    public class TermContentItem
    {
        [JsonProperty("displayText")]
        public string DisplayText { get; set; }
    }

    public class HtmlBody
    {
        [JsonProperty("html")]
        public string Html { get; set; }
    }
    public class Thumbnail
    {
        [JsonProperty("urls")]
        public string[] Urls { get; set; }
    }

    public class Link
    {
        /// <summary>
        /// Newtonsoft converts the JSON string into a Uri while deserializing.
        /// </summary>
        [JsonProperty("url")]
        public Uri Url { get; set; }
    }

    public class RelatedContent
    {
        [JsonProperty("contentItemIds")]
        public string[] ContentItemIds { get; set; }
    }

    public class FAqQuestion :ContentBase
    {
        [JsonProperty("answer")]
        public string Answer { get; set; }
        [JsonProperty("availableOnLoginPage")]
        public bool AvailableOnLoginPage { get; set; }
        [JsonProperty("faqCategory")]
        public string FAQCategory { get; set; }
        [JsonProperty("parentFAQCategory")]
        public string ParentCategory { get; set; }
        [JsonProperty("videoLink")]
        public string VideoLink { get; set; }
    }

}
