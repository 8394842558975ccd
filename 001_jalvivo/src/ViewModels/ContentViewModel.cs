/*
 * Serves help articles by category, tracks the selected article and its follow-on, and refreshes
 * content on demand. LoadArticles fills AllContent from the content service only when it is empty,
 * filters and sorts it into CategoryContent, and sets the paired IsEmpty and IsNotEmpty flags.
 * SelectArticle links the chosen item to the article named by its RelatedContent, so
 * SelectNextArticle can step along that chain.
 */
using jalvivo.Models;
using jalvivo.ServicesCyvilio.LearnerDrivers.Services;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace jalvivo.ViewModels
{
    public class ContentViewModel : BaseViewModel
    {
        private bool _isRefreshing;
        private string _category;
        private bool _isEmpty;
        private bool _isNotEmpty;
        private List<ContentItem> _allContent;
        private List<ContentItem> _categoryContent;
        private List<ContentItem> _faqContent;
        private ContentItem _selectedArticle;
        private ContentItem _nextArticle;

        /// <summary>
        /// Set without change notification; it works as a cache that LoadArticles fills once and
        /// RefreshCommand replaces.
        /// </summary>
        public List<ContentItem> AllContent
        {
            get { return _allContent; }
            set { _allContent = value; }
        }

        public ContentItem SelectedArticle
        {
            get { return _selectedArticle; }
            set { 
                SetProperty(ref _selectedArticle, value);
                OnPropertyChanged(nameof(SelectedArticle));
            }
        }

        public ContentItem NextArticle
        {
            get { return _nextArticle; }
            set
            {
                SetProperty(ref _nextArticle, value);
                OnPropertyChanged(nameof(NextArticle));
            }
        }

        /// <summary>
        /// Also set silently; LoadArticles writes the backing field and raises the CategoryContent
        /// change once filtering is done.
        /// </summary>
        public List<ContentItem> CategoryContent
        {
            get { return _categoryContent; }
            set { _categoryContent = value; }
        }

        public List<ContentItem> FAQContent
        {
            get { return _faqContent; }
            set
            {
                _faqContent = value;
                OnPropertyChanged(nameof(FAQContent));
            }
        }

        public bool IsEmpty
        {
            get { return _isEmpty; }
            set
            {
                SetProperty(ref _isEmpty, value);
                OnPropertyChanged(nameof(IsEmpty));
            }
        }

        public bool IsNotEmpty
        {
            get { return _isNotEmpty; }
            set
            {
                SetProperty(ref _isNotEmpty, value);
                OnPropertyChanged(nameof(IsNotEmpty));
            }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        private ContentService _contentService = new ContentService();

        public ContentViewModel()
        {

        }

        public void SelectArticle(ContentItem item)
        {
            try
            {
                SelectedArticle = item;

                if (!string.IsNullOrEmpty(item.RelatedContent))
                {
                    // The follow-on is the AllContent item whose Id equals RelatedContent, and no
                    // match clears NextArticle. AllContent must be loaded first, or the lookup
                    // throws and the error is only logged.
                    var nextPage = AllContent.Where(x => x.Id == item.RelatedContent).FirstOrDefault();

                    if (nextPage != null)
                    {
                        NextArticle = nextPage;
                    }
                    else
                        NextArticle = null;
                }
                else
                    NextArticle = null;



            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Looks the article up in the local database by id and sets it only when found;
        /// NextArticle is left as it was.
        /// </summary>
        public async void SelectArticle(string itemId)
        {
            var article = await App.Database.GetContentItemsById(itemId);

            if (article != null)
            {
                SelectedArticle = article;
            }
        }

        public void SelectNextArticle()
        {
            // Selecting the next article sets NextArticle to that article's own follow-on.
            SelectArticle(NextArticle);
        }

        public ICommand RefreshCommand
        {
            get
            {
                // A new command is made on every read; it reloads all content from the service,
                // then filters again with the last category used.
                return new Command(async () =>
                {
                    IsRefreshing = true;
                    await LoadAllArticles(true);
                    await LoadArticles(_category);
                    IsRefreshing = false;
                });
            }
        }

        public async Task<bool> LoadArticles(string category, bool fromLoginPage = false)
        {
            IsBusy = true;

            try
            {
                _category = category;

                ////first load whole page..
                if (AllContent == null)
                {
                    await LoadAllArticles(false);
                }

                if (AllContent == null)
                {
                    await LoadAllArticles(true);
                }



                _categoryContent = AllContent.Where(x => x.Category == category).ToList();

                //only show the FAQs available from the login screen if the page is launched from the login screen

                if (category.ToLower().StartsWith("faq"))
                {
                    // Any category starting with faq is matched by Type instead of Category, so
                    // every faq-type item is listed. A category such as FAQ-Login still lists all
                    // faq items, cut down to login-page ones when fromLoginPage is true.
                    _categoryContent = AllContent.Where(x => x.Type.ToLower().StartsWith("faq")).OrderBy(x => x.SortOrder).ToList();

                    if (fromLoginPage)
                    {
                        _categoryContent = _categoryContent.Where(x => x.AvailableOnLoginPage == true).ToList();
                    }    
                }

                // Both the faq path and the plain category path end up ordered by SortOrder.
                _categoryContent = _categoryContent.OrderBy(x => x.SortOrder).ToList();

                // The two flags are set opposite each other after every load, including the
                // failure path.
                if (_categoryContent.Count > 0)
                {
                    IsEmpty = false;
                    IsNotEmpty = true;
                }
                else
                {
                    IsNotEmpty = false;
                    IsEmpty = true;
                }

                OnPropertyChanged(nameof(CategoryContent));

            }
            catch (Exception ex)
            {
                // On failure the page shows as empty and false is returned.
                Crashes.TrackError(ex);
                IsEmpty = true;
                IsNotEmpty = false;
                IsBusy = false;
                return false;
            }






            IsBusy = false;
            return true;
        }

        public async Task<bool> LoadAllArticles(bool refresh)
        {
            // Returns true whatever comes back, even a null list; errors from the service reach
            // the caller.
            AllContent = await _contentService.GetContent(refresh);
            return true;
        }
    }
}
