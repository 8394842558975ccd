/*
 * Binds a page to an RSS view model that loads its data once at construction, and opens a selected
 * item's link in the system browser.
 */
using System;
using jalvivo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalvivo.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class RSSPage : ContentPage
	{
		RSSViewModel vm = new RSSViewModel();

		public RSSPage ()
		{
			InitializeComponent ();
			BindingContext = vm;
			// Loading happens here rather than in OnAppearing, so returning to the page does not
			// reload it.
			vm.LoadData ();
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
		}

		async void RssList_OnItemSelected (object sender, SelectedItemChangedEventArgs e)
		{
			var item = e.SelectedItem as Models.RSSItem;
			// Any exception while opening the link is caught and ignored, so the page stays as it
			// is.
			try {
				await Browser.OpenAsync (item.Link);
			} catch (Exception) {
			}
		}

		void RssList_OnRefreshing (object sender, EventArgs e)
		{
		}
	}
}
