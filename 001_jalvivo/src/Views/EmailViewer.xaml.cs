/*
 * Displays one Notification by making it the page's binding context, and the close handler pops
 * the topmost modal page from the application's main page navigation.
 */
using jalvivo.Models;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalvivo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailViewer : ContentPage
    {
        public EmailViewer(Notification email)
        {
            InitializeComponent();

            BindingContext = email;
        }

        private void CloseEmail(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PopModalAsync();
        }
    }
}
