/*
 * Shows content items bound to the given ContentViewModel under the given title, opens an article
 * page when an item's button is tapped, and logs an analytics page view whenever the page appears.
 */
using System;
using System.Collections.Generic;
using jalvivo.Models;
using jalvivo.ViewModels;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalvivo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FAQList : ContentPage
    {
        private ContentViewModel vm;

        public FAQList(ContentViewModel vm, string title)
        {
            Title = title;
            InitializeComponent();
            BindingContext = vm;
        }

        private void PlayVideoLink(object sender, EventArgs e)
        {
            // The tapped button's binding context is read as its ContentItem, and that item's Id
            // selects the article to push.
            ContentItem link = (sender as Button).BindingContext as ContentItem;
            Application.Current.MainPage.Navigation.PushAsync(new ArticlePage(link.Id));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, including when the user returns from a pushed
            // article, so one visit can log several views.
            Analytics.TrackEvent("Page Viewed", new Dictionary<string, string>
        {
            { "name", "FAQ List Page" },
        });
        }
    }
}
