/*
 * A Xamarin.Forms view that lists notifications, shows a bindable title in TitleLabel, navigates
 * to the score route when a same-day "notifications" item is tapped, and opens an item in a modal
 * EmailViewer from a button. The title reaches the label both through the Title setter and through
 * the property-changed callback, which assigns Title again.
 */
using System;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using jalvivo.Models;
using jalvivo.Resources;
using System.Runtime.CompilerServices;

namespace jalvivo.Views.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsCollectionView : ContentView
    {


        public string Title
        {
            get
            {
                return (string)GetValue(TitleProperty);
            }
            set
            {
                SetValue(TitleProperty, value);

                TitleLabel.Text = value;
            }
        }

        public static readonly BindableProperty TitleProperty =
           BindableProperty.Create(nameof(Title),
                typeof(string), typeof(ContentView),
                propertyChanged: OnTitlePropertyChanged);

        /// <summary>
        /// Values set by binding skip the Title setter, so reassigning Title here copies them into
        /// TitleLabel; the nested SetValue stores an equal value and raises no further change.
        /// </summary>
        private static void OnTitlePropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var c = (NotificationsCollectionView)bindable;
            if (oldvalue != newvalue)
            {
                c.Title = newvalue?.ToString();
            }
        }


        public NotificationsCollectionView()
        {
            InitializeComponent();


        }

        protected override void OnApplyTemplate()
        {
            base.OnApplyTemplate();


        }


        private void DeleteMsg(object sender, EventArgs e)
        {

            return;
        }

        private void MarkUnread(object sender, EventArgs e)
        {


            return;

        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

            try
            {



                var frame = (Frame)sender;

                var item = frame.BindingContext as Notification;
                if (item.type == "notifications")
                {
                    // Only calendar dates are compared, so an item sent at 00:05 today navigates
                    // and one from yesterday does not.
                    if (item.Sent.Date == DateTime.Now.Date)
                        await Shell.Current.GoToAsync("//score");

                }

            }
            catch (Exception ex)
            {
                // Any failure, including a frame without a Notification context, is reported to
                // App Center.
                Crashes.TrackError(ex);
            }
        }

        private void OpenEmail(object sender, EventArgs e)
        {


            var item = ((Button)sender).BindingContext as Notification;
            Application.Current.MainPage.Navigation.PushModalAsync(new EmailViewer(item));

        }
    }
}
