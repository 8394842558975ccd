/*
 * Keeps a local database cache of content items in step with a GraphQL content API. GetContent
 * serves cached items and refreshes first when a refresh is forced, when no "content" check record
 * exists, when that check is over an hour old, or when the cache is empty. A refresh calls
 * GetContentAndSave, stamps the check and reloads. GetContentAndSave fetches one content type
 * through JalviVoContentFromApi and maps each entry onto a ContentItem, passing in any cached
 * record with the same Id. It saves the entries and then deletes cached rows of that type that the
 * server no longer returns. Processing errors are reported to App Center and returned as false
 * instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;




using jalvivo.Services;
using jalvivo.Models;
using Newtonsoft.Json;

using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace jalvivo.ServicesCyvilio.LearnerDrivers.Services
{
    public class ContentService : APIConnector
    {

        /// <summary>
        /// If the first read has no "category" items, it forces one refresh through
        /// GetContent(true) and filters again. If the refresh also finds none, the result is an
        /// empty list and there is no further retry.
        /// </summary>
        public async Task<List<ContentItem>> GetCategories()
        {

            var contentItems = await GetContent();
            var cats = contentItems.Where(x => x.Type == "category").ToList();
            if (cats.Count == 0)
            {
                //if no cats force refresh.
                contentItems = await GetContent(true);
            }

            return contentItems.Where(x => x.Type == "category").OrderBy(x => x.SortOrder).ToList();
        }

        /// <summary>
        /// Deletes each cached item of contentType whose Id is missing from itemsFromServer. For
        /// example, cached Ids A, B and C with server Ids A and C deletes only B. Each cached item
        /// scans the whole server list, and the method returns true whenever it completes.
        /// </summary>
        private async Task<Boolean> RemoveDeletions(List<ContentItem> itemsFromServer, List<ContentItem> dbContentItems, string contentType)
        {
            var deletionCheck = dbContentItems.Where(x => x.Type == contentType);
            foreach (var contentItem in deletionCheck)
            {
                var matching = itemsFromServer.Where(x => x.Id == contentItem.Id).FirstOrDefault();
                if (matching == null)
                {
                    await App.Database.DeleteContentItem(contentItem);
                }
            }
            return true;
        }

        /// <summary>
        /// Handles "article", "video", "webLink" and "faq"; for any other value it only reads the
        /// cache and returns true. It returns false only when a branch's processing throws. A null
        /// API result (non-200 status or JSON that fails to parse) returns true and leaves the
        /// cache as it was, with no deletions.
        /// </summary>
        public async Task<bool> GetContentAndSave(string type)
        {
            // Web links are stored with the type "link".
            var existingItems = await App.Database.GetContentItems(type == "webLink" ? "link" : type);
            if (type == "article")
            {
                //get the articles and generate guid from the Id                            
                var articleResult = await JalviVoContentFromApi("article");

                if (articleResult != null)
                {
                    var articlesFromServer = new List<ContentItem>();
                    try
                    {
                        foreach (var article in articleResult.Data.Article)
                        {
                            // Every mapped item is added to articlesFromServer so that
                            // RemoveDeletions keeps it. Only items whose ShouldSave is set after
                            // construction are written to the database.
                            var val = new ContentItem(article, existingItems.Where(x => x.Id == article.ContentItemId).FirstOrDefault(), "article");
                            val.Html = article.HtmlBody.Html;
                            articlesFromServer.Add(val);
                            if (val.ShouldSave)
                            {
                                await App.Database.SaveContentItem(val);
                            }
                        }
                        // Deletion runs only after the whole loop succeeds. An exception partway
                        // through skips it but keeps the saves already made.
                        await RemoveDeletions(articlesFromServer, existingItems, "article");
                    }
                    catch (Exception er)
                    {
                        Crashes.TrackError(er);
                        Analytics.TrackEvent("Content Parsing Error", new Dictionary<string, string> { { "type", "Articles" } });
                        return false;
                    }
                }
            }

            if (type == "video")
            {
                try
                {
                    var videoResult = await JalviVoContentFromApi("video");

                    if (videoResult != null)
                    {
                        var articlesFromServer = new List<ContentItem>();
                        foreach (var video in videoResult.Data.Video)
                        {
                            var val = new ContentItem(video, existingItems.Where(x => x.Id == video.ContentItemId).FirstOrDefault(), "video");
                            // An explicit link is used as given. Otherwise the first URL of the
                            // uploaded file is prefixed with the API base URL. If that URL list is
                            // empty, First() throws, which reaches the catch below and returns
                            // false.
                            if (video.Link != null)
                            {
                                val.Link = video.Link.ToString();
                            }
                            else
                            {
                                val.Link = AppConstants.ContentAPIUrl + video.VideoFile.Urls.First();
                            }

                            articlesFromServer.Add(val);
                            if (val.ShouldSave)
                            {
                                await App.Database.SaveContentItem(val);
                            }
                        }
                        await RemoveDeletions(articlesFromServer, existingItems, "video");

                    }
                }
                catch (Exception er)
                {
                    Crashes.TrackError(er);
                    Analytics.TrackEvent("Content Parsing Error", new Dictionary<string, string> { { "type", "Videos" } });
                    return false;
                }
            }

            if (type == "webLink")
            {
                try
                {
                    var webLinkResult = await JalviVoContentFromApi("webLink");

                    if (webLinkResult != null)
                    {
                        var articlesFromServer = new List<ContentItem>();
                        foreach (var link in webLinkResult.Data.WebLinks)
                        {
                            // Web links are stored with the type "link", not "webLink". This
                            // matches the type used to load existingItems and the one passed to
                            // the deletion pass.
                            var val = new ContentItem(link, existingItems.Where(x => x.Id == link.ContentItemId).FirstOrDefault(), "link");
                            val.Link = link.Link.Url.ToString();
                            articlesFromServer.Add(val);
                            if (val.ShouldSave)
                            {
                                await App.Database.SaveContentItem(val);
                            }
                        }
                        await RemoveDeletions(articlesFromServer, existingItems, "link");
                    }
                }
                catch (Exception er)
                {
                    Crashes.TrackError(er);
                    Analytics.TrackEvent("Content Parsing Error", new Dictionary<string, string> { { "type", "Links" } });
                    return false;
                }
            }


            if (type == "faq")
            {
                try
                {
                    var faqResult = await JalviVoContentFromApi("faq");

                    if (faqResult != null)
                    {
                        var articlesFromServer = new List<ContentItem>();
                        foreach (var question in faqResult.Data.FAqQuestion)
                        {

                            var cachedFAQ = existingItems.Where(x => x.Id == question.ContentItemId).FirstOrDefault(); //get our existing record if it exists

                            // FAQ entries copy the answer, the login-page flag, both category
                            // fields and the video link onto the cached item.
                            var val = new ContentItem(question, cachedFAQ, "faq");
                            val.Answer = question.Answer;

                            val.AvailableOnLoginPage = question.AvailableOnLoginPage;
                            val.Category = question.FAQCategory;
                            val.ParentCategory = question.ParentCategory;
                            val.Link = question.VideoLink;

                            articlesFromServer.Add(val);

                            // FAQ items are saved on every pass; ShouldSave is not consulted here.
                            await App.Database.SaveContentItem(val);


                        }
                        await RemoveDeletions(articlesFromServer, existingItems, "faq");

                    }
                }
                catch (Exception er)
                {
                    Crashes.TrackError(er);
                    Analytics.TrackEvent("Content Parsing Error", new Dictionary<string, string> { { "type", "FAQ" } });
                    return false;
                }
            }



            return true;
        }


        /// <summary>
        /// Refresh example: a check stamped at 09:00, read at 10:30, is older than 09:30, so a
        /// refresh runs. The refresh fetches only "faq" and ignores its result. The timestamp is
        /// saved even when that fetch fails, so no new fetch happens within the hour unless the
        /// cache is empty or a refresh is forced.
        /// </summary>
        public async Task<List<ContentItem>> GetContent(Boolean refreshFromAPI = false)
        {

            var ret = await App.Database.GetContentItems();
            var check = await App.Database.GetAPICheck("content");
            if (check == null)
            {
                // A missing check record starts at DateTime.MinValue and is first stored by
                // SaveLastAPICheck after the refresh.
                check = new LastAPICheck() { Api = "content", Date = DateTime.MinValue };
                refreshFromAPI = true;
            }
            else
            {
                if (check.Date < DateTime.Now.AddHours(-1))
                    refreshFromAPI = true;
            }

            if (ret.Any() == false)
            {
                refreshFromAPI = true;
            }

            if (refreshFromAPI)
            {
                await GetContentAndSave("faq");

                check.Date = DateTime.Now;
                await App.Database.SaveLastAPICheck(check);
                ret = await App.Database.GetContentItems();
            }
            // Items flagged IsDeleted are still held in the database but are filtered out of the
            // result here.
            return ret.Where(x => x.IsDeleted == false).ToList(); ;
        }



        /// <summary>
        /// Picks the GraphQL query text by type and posts it to the content endpoint as
        /// application/graphql. An unrecognised type leaves the query empty, and it is posted
        /// anyway.
        /// </summary>
        private async Task<JalviVoContent> JalviVoContentFromApi(string type)
        {
            var _query = "";
            if (type == "video")
            {
                _query = @"query GetVideos {
  video {
    contentItemId
    requiresRegistration
    videoFile {
      urls
    }
    displayText
    thumbnail {
      urls
    }
    jalviVoCategory {
      termContentItems {
        displayText
      }
    }
    trophies {
      termContentItems {
        displayText
      }
    }
    relatedContent {
      contentItemIds (first:1)
    }
    publishedUtc
    modifiedUtc
    landscapeMode
    link,
    isNew,
    sortOrder
  }
}
";
            }
            if (type == "article")
            {
                _query = @"query GetAllArticles {
  article {
    contentItemId
    requiresRegistration
    displayText,
    isNew,
    sortOrder,
    htmlBody {
      html
    }
    jalviVoCategory {
      termContentItems {
        displayText
      }
    }
    trophies {
      termContentItems {
        displayText
      }
    }
    publishedUtc
    modifiedUtc
    landscapeMode
    thumbnail {
      urls
    }
    relatedContent {
      contentItemIds (first:1)
    }
  }
}
";
            }
            if (type == "webLink")
            {

                _query = @"query GetAllLinks {
  
  webLink {
    contentItemId
    requiresRegistration
    displayText,
    isNew,
    sortOrder,
    jalviVoCategory {
      termContentItems {
        displayText
      }
    }
    trophies {
      termContentItems {
        displayText
      }
    }
    publishedUtc
    modifiedUtc
    landscapeMode
    thumbnail {
      urls
    }
    link {
      url
    }
    relatedContent {
      contentItemIds (first:1)
    }
  }
}
";

            }

            if (type == "faq")
            {
                // "faqCategory:category" is a GraphQL alias, so the category field arrives under
                // the key faqCategory.
                _query = @"query getFAQ {
  fluxFAQQuestion {
    contentItemId
    displayText
    answer
    publishedUtc
    modifiedUtc,
    availableOnLoginPage,
    faqCategory:category,
    parentFAQCategory,
    videoLink,
   sortOrder,
  }
}";
            }

            APIResponse UserResult = await ContentAPICall(AppConstants.ContentAPIUrl + "/api/graphql", "CONTENT", _query, "application/graphql");
            // The status is compared with the string "200". Any other code, including other 2xx
            // values, records an "API Failure" event with the type and code, then returns null.
            if (UserResult.ResponseCode == "200")
            {
                try
                {
                    try
                    {

                        // A JSON body that does not match JalviVoContent is logged with the
                        // query type and yields null.
                        var ret = JsonConvert.DeserializeObject<JalviVoContent>(UserResult.Response);
                        return ret;
                    }
                    catch (Exception er)
                    {
                        Crashes.TrackError(er, new Dictionary<string, string> { { "Method", "getFourFiveContentFromApi" }, { "Query", type } });
                        return null;
                    }
                }
                catch (Exception Ex)
                {
                    Crashes.TrackError(Ex, new Dictionary<string, string> { { "Method", "getFourFiveContentFromApi" }, { "Query", type } });
                    System.Console.Write(Ex);
                    return null;
                }
            }
            Analytics.TrackEvent("API Failure", new Dictionary<string, string> { { "apiName", "Content" }, { "apiType", type }, { "statusCode", UserResult.ResponseCode } });

            return null;
        }

        /// <summary>
        /// Reads the contentItems of the first "JalviVoCategories" taxonomy and binds them to
        /// Category objects. SortOrder is numbered by server order: the first item gets 0, the
        /// second 1, and so on. A non-200 status returns null.
        /// </summary>
        private async Task<List<Category>> getCategoriesFromAPI()
        {
            // The "... on Category" inline fragment requests fields only for items of the Category
            // type.
            var _query = @"query Categories {
  taxonomy (where: {displayText: ""JalviVoCategories""}) {
            taxonomy  {
                contentItems {
                    ... on Category {
                        displayText
                            contentItemId
                        modifiedUtc
                        tileColor
                        thumbnail {
                            urls
                        }
                    }
                }
            }
        }
    }";

            APIResponse UserResult = await ContentAPICall(AppConstants.ContentAPIUrl + "/api/graphql", "CONTENT", _query, "application/graphql");

            if (UserResult.ResponseCode == "200")
            {
                dynamic json = JsonConvert.DeserializeObject(UserResult.Response);
                dynamic arrayData = json.data.taxonomy[0].taxonomy.contentItems;
                // The dynamic subtree is turned back into JSON text so that Newtonsoft.Json can
                // bind it to a typed List<Category>.
                dynamic serializedData = JsonConvert.DeserializeObject<List<Category>>(arrayData.ToString());
                var i = 0;
                foreach (Category item in serializedData)
                {
                    item.SortOrder = i;
                    i++;
                }

                return serializedData;
            }

            return null;

        }

    }





}
