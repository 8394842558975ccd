/*
 * Binds an FAQ banner to its own view model and shows it only when a question has loaded, unless
 * App.ShowFAQBanner is off.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using jalvivo.ViewModels;

namespace jalvivo.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FAQBanner : ContentView
    {
        FAQBannerViewModel vm = new FAQBannerViewModel();

        public FAQBanner()
        {
            InitializeComponent();
            BindingContext = vm;

        }

        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            vm.Load();
        }


        public async Task<bool> Load()
        {
            // Returns false before loading anything, so IsVisible keeps whatever value it already
            // had.
            if (!App.ShowFAQBanner)
                return false;

            await vm.Load();

            // A null question hides the banner; true is returned whenever loading ran, whatever
            // the visibility.
            if (vm.ShowFAqQuestion != null)
            {
                IsVisible = true;
            }
            else
            {
                IsVisible = false;
            }

            return true;
        }

    }
}
