/*
 * Shows one content item. Article HTML and link URLs appear in a WebView, video and faq items play
 * in a video player, and a not-found label appears when no item is selected. The page is built
 * either from an item id, which is looked up after loading content, or from a view model that
 * already holds the selection. Initialise binds the view model, builds the XAML, adds a favourite
 * star button and renders, then renders again whenever SelectedArticle changes. Links inside
 * article HTML either switch to another item in place or open in the system browser, and caught
 * exceptions are reported to crash tracking.
 */
using System;
using System.Linq;
using jalvivo.Constants;
using jalvivo.ViewModels;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
 
namespace jalvivo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticlePage : ContentPage
    {
        /// <summary>
        /// Shared by every handler on the page; its SelectedArticle decides what is shown.
        /// </summary>
        private ContentViewModel vm;
        /// <summary>
        /// Created only when an item is selected at the time Initialise runs.
        /// </summary>
        private ToolbarItem favouriteButton;
        private DateTime timeToPage;

        /// <summary>
        /// LoadArticle is async void and is not awaited, so this constructor returns before loading
        /// finishes. The XAML components are only built once LoadArticle reaches Initialise.
        /// </summary>
        public ArticlePage(string contentId)
        {
            try
            {
                vm = new ContentViewModel();
                LoadArticle(contentId);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// With a view model supplied, the page is built and rendered at once, using its current
        /// selection.
        /// </summary>
        public ArticlePage(ContentViewModel viewModel)
        {
            vm = viewModel;
            Initialise();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            try
            {
                timeToPage = DateTime.Now;
                // With no selected item, no view event is recorded.
                if (vm.SelectedArticle == null)
                {
                    return;
                }
                Analytics.TrackEvent("Content Viewed", new Dictionary<string, string> {
                    { "contentTitle", vm.SelectedArticle.Title },
                    { "contentId", vm.SelectedArticle.Id }
                });
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }


        /// <summary>
        /// Searches the loaded content for the id, and if nothing matches, calls LoadAllArticles
        /// again with true and searches once more. Initialise runs whether or not a match was
        /// found, so an unknown id ends in the not-found view. An exception while loading skips
        /// Initialise entirely.
        /// </summary>
        private async void LoadArticle(string id)
        {
            try
            {
                await vm.LoadAllArticles(false);
                vm.SelectedArticle = vm.AllContent.Where(x => x.Id == id).FirstOrDefault();
                if (vm.SelectedArticle == null)
                {
                    await vm.LoadAllArticles(true);
                    vm.SelectedArticle =
                        vm.AllContent.Where(x => x.Id == id).FirstOrDefault();
                }
                Initialise();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        private void Initialise()
        {
            try
            {
                BindingContext = vm;
                // Builds NotFound, videoPlayer, WebView and the page resources. SetContent and the
                // star icons need these, so this must come before them.
                InitializeComponent();
                if (vm.SelectedArticle != null)
                {
                    favouriteButton = new ToolbarItem
                    {
                        IconImageSource = vm.SelectedArticle.IsFavourite ? Resources["SolidStar"] as FontImageSource : Resources["EmptyStar"] as FontImageSource,
                        Order = ToolbarItemOrder.Primary,
                        Priority = 0
                    };
                    favouriteButton.Clicked += MnuFavorite_OnClicked;
                    ToolbarItems.Add(favouriteButton);
                }
                SetContent();
                // A later change of SelectedArticle, such as from SelectNextArticle, re-renders
                // the page through this handler.
                vm.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == "SelectedArticle")
                    {
                        SetContent();
                    }
                };
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        private async void SetContent()
        {
            try
            {
                // With no item, both the WebView and the player are hidden and disabled so that
                // only the not-found label shows.
                if (vm.SelectedArticle == null)
                {
                    NotFound.IsVisible = true;
                    videoPlayer.IsVisible = false;
                    videoPlayer.IsEnabled = false;
                    WebView.IsVisible = false;
                    WebView.IsEnabled = false;
                }
                else
                {
                    NotFound.IsVisible = false;
                    Title = vm.SelectedArticle.Title;
                    // Types are matched exactly. A type matching none of the four cases leaves the
                    // views as they were and only updates the title and the star.
                    if (vm.SelectedArticle.Type == "article")
                    {
                        videoPlayer.IsVisible = false;
                        videoPlayer.IsEnabled = false;
                        WebView.IsVisible = true;
                        WebView.IsEnabled = true;

                        WebView.Source = new HtmlWebViewSource
                        {
                            Html = vm.SelectedArticle.Html
                        };
                        // Removing before adding keeps exactly one subscription when the same page
                        // renders several articles.
                        WebView.Navigating -= WebViewOnNavigating;
                        WebView.Navigating += WebViewOnNavigating;
                    }
                    if (vm.SelectedArticle.Type == "link")
                    {
                        videoPlayer.IsVisible = false;
                        videoPlayer.IsEnabled = false;
                        WebView.IsVisible = true;
                        WebView.IsEnabled = true;
                        // A link page loads in place, so the article's link handler comes off first.
                        WebView.Navigating -= WebViewOnNavigating;
                        WebView.Source = new UrlWebViewSource { Url = vm.SelectedArticle.Link };
                    }

                    if (vm.SelectedArticle.Type == "video" || vm.SelectedArticle.Type == "faq")
                    {
                        videoPlayer.IsVisible = true;
                        videoPlayer.IsEnabled = true;
                        WebView.IsVisible = false;
                        WebView.IsEnabled = false;
                        // A Source is assigned only when the player does not already hold this
                        // item's video, so each item's video starts once when it is selected.
                        if (videoPlayer.Source?.OriginalString != vm.SelectedArticle.Link)
                        {
                            // The player keeps its headers between items, so the key is checked
                            // first and is not added a second time.
                            if (!videoPlayer.HttpHeaders.ContainsKey("x-ms-version"))
                            {
                                videoPlayer.HttpHeaders.Add("x-ms-version", "2011-08-18");
                            }
                            // A Link that is not a valid absolute URI throws here, and the catch
                            // below reports it.
                            videoPlayer.Source = new Uri(vm.SelectedArticle.Link);
                            videoPlayer.Play();
                        }
                    }

                    // Keeps the star in step with whichever item is now selected.
                    favouriteButton.IconImageSource = vm.SelectedArticle.IsFavourite ? Resources["SolidStar"] as FontImageSource : Resources["EmptyStar"] as FontImageSource;
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        private async void WebViewOnNavigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url.StartsWith("bellario"))
            {
                string articleId = e.Url.ToString().Replace("bellario://", "");
                e.Cancel = true;
                vm.SelectArticle(articleId);
                SetContent();
            }
            // This also matches https. Such pages open outside the app, and the WebView stays on
            // the article.
            if (e.Url.StartsWith("http"))
            {
                e.Cancel = true;
                await Browser.OpenAsync(e.Url, BrowserLaunchMode.SystemPreferred);
            }
        }

        protected override void OnDisappearing()
        {
            try
            {
                base.OnDisappearing();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Flips the item's favourite flag and its icon, then saves the item through App.Database.
        /// The icon changes before the save completes.
        /// </summary>
        private async void MnuFavorite_OnClicked(object sender, EventArgs e)
        {
            if (vm.SelectedArticle.IsFavourite)
            {
                vm.SelectedArticle.IsFavourite = false;
                favouriteButton.IconImageSource = Resources["EmptyStar"] as FontImageSource;
            }
            else
            {
                vm.SelectedArticle.IsFavourite = true;
                favouriteButton.IconImageSource = Resources["SolidStar"] as FontImageSource;
            }
            await App.Database.SaveContentItem(vm.SelectedArticle);
        }

        /// <summary>
        /// Does not call SetContent itself. The page updates through the PropertyChanged handler
        /// added in Initialise.
        /// </summary>
        private async void BtnNext_OnClicked(object sender, EventArgs e)
        {
            vm.SelectNextArticle();
        }

        /// <summary>
        /// A failed video is only written to the console. The player stays visible.
        /// </summary>
        private void VideoPlayer_OnMediaFailed(object sender, EventArgs e)
        {
            Console.Write(e.ToString());
        }
    }
}
