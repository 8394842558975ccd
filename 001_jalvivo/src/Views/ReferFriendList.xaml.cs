/*
 * Shows a caller-supplied friend list under a caller-supplied heading, binding both to the page's
 * controls each time it appears and logging a page view to App Center Analytics.
 */
using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;
using Xamarin.Forms.Xaml;
using jalvivo.Models;

namespace jalvivo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReferFriendList : Xamarin.Forms.ContentPage
    {
        List<Friend> friendList;
        string title;

        /// <summary>
        /// The constructor only stores the values; they reach the controls in OnAppearing.
        /// </summary>
        public ReferFriendList(List<Friend> Friends, string Title)
        {
            InitializeComponent();
            title = Title;
            friendList = Friends;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            lstFriends.ItemsSource = friendList;
            lblTitle.Text = title;

            // Runs on every appearance, so returning to the page logs another view.
            Analytics.TrackEvent("Page Viewed", new Dictionary<string, string>{{ "name", "Refer a Friend List Page" }});
        }
    }
}
