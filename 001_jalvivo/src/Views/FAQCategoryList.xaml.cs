/*
 * Shows FAQ categories and opens the chosen one. Each appearance starts loading FAQ articles into
 * the view model and logs a page view. A button tap filters the loaded articles by its text, sorts
 * them by SortOrder into FAQContent, and pushes an FAQList page that shares the same view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalvivo.Models;
using jalvivo.ViewModels;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalvivo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FAQCategoryList : ContentPage
    {
        ContentViewModel vm;

        public FAQCategoryList()
        {
            vm = new ContentViewModel();
            BindingContext = vm;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            vm.LoadArticles("faq", false);
            Analytics.TrackEvent("Page Viewed", new Dictionary<string, string> { { "name", "FAQ Category Page" } });
        }

        async void GoToFAQList(object sender, EventArgs e)
        {

            // The button's label is the category key, so renaming a button in XAML changes which
            // articles match.
            string category = ((Button)sender).Text;
            // A category tapped before the content has loaded waits for it.
            if (vm.CategoryContent == null && !await vm.LoadArticles("faq", false))
                return;
            // This heading matches on ParentCategory and gathers articles from its subcategories.
            // Other labels must equal Category exactly.
            if (category == "General Telematics Questions")
            {
                vm.FAQContent = vm.CategoryContent.Where(x => x.ParentCategory == category).OrderBy(x => x.SortOrder).ToList();
            }
            else
            {
                vm.FAQContent = vm.CategoryContent.Where(x => x.Category == category).OrderBy(x => x.SortOrder).ToList();
            }

            await Application.Current.MainPage.Navigation.PushAsync(new FAQList(vm, category));

        }
    }
}
