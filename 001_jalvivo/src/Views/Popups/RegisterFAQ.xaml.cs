/*
 * Shows a popup that reveals one of its sections based on the string given to the constructor, and
 * closes it when its button is clicked.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace jalvivo.Views.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RegisterFAQ : PopupPage
    {
        public RegisterFAQ(string divType)
        {
            InitializeComponent();

            // An unrecognized value, including null, falls back to the registered section.
            switch (divType)
            {
                case "registered":
                    registeredDiv.IsVisible = true;
                        break;
                case "registrationStarted":
                    registrationStartedDiv.IsVisible = true;
                        break;

                default:
                    registeredDiv.IsVisible = true;
                        break;

            }
        }

        private async void Button_OnClicked(object sender, EventArgs e)
        {
            // Passing true animates the dismissal.
            await Navigation.PopPopupAsync(true);
        }
    }
}
