using System;
using System.Linq;
using SQLite;

namespace jalvivo.Models
{
    /// <summary>
    /// Cached copy of one content item (article, video, link or FAQ). The favourite flag is the
    /// user's own and is kept from the cached copy; ShouldSave is true when there was no cached
    /// copy or the server's copy changed since.
    /// </summary>
    public class ContentItem
    {
        [PrimaryKey]
        public string Id { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
        public string Category { get; set; }
        public string ParentCategory { get; set; }
        public double SortOrder { get; set; }
        public string RelatedContent { get; set; }
        public bool AvailableOnLoginPage { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsFavourite { get; set; }
        public string Answer { get; set; }
        public string Link { get; set; }
        public string Html { get; set; }
        public DateTimeOffset ModifiedUtc { get; set; }
        [Ignore] public bool ShouldSave { get; set; }

        public ContentItem()
        {
        }

        public ContentItem(ContentBase source, ContentItem cached, string type)
        {
            Id = source.ContentItemId;
            Title = source.DisplayText;
            Type = type;
            Category = source.CategoryString;
            SortOrder = source.SortOrder;
            RelatedContent = source.RelatedContent?.ContentItemIds?.FirstOrDefault();
            ModifiedUtc = source.ModifiedUtc;
            IsFavourite = cached?.IsFavourite ?? false;
            ShouldSave = cached == null || cached.ModifiedUtc != source.ModifiedUtc;
        }
    }
}
