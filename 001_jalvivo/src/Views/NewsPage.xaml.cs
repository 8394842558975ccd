/*
 * Sends web-view taps on http or https links outside the news site's host to the device browser
 * and keeps all other navigation inside the page.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using jalvivo.ViewModels;

namespace jalvivo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsPage : ContentPage
    {
        public NewsPage()
        {
            InitializeComponent();
        }
        void OpenExternal(object sender, WebNavigatingEventArgs e)
        {
            // Other schemes are left alone and load in the web view.
            if (e.Url.StartsWith("http://") || e.Url.StartsWith("https://"))
            {
                if(!e.Url.Contains(new Uri(AppConstants.NewsPageUrl).Authority))
                {
                    Device.OpenUri(new Uri(e.Url));
                    // Cancelling stops the web view from also loading the external page.
                    e.Cancel = true;
                }
            }
        }
    }
}
