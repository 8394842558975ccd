/*
 * Shows the details of an API response picked from a list bound to the shared app view model: its
 * execution time, URI and body, with the body pretty-printed when it is JSON. Two handlers copy
 * the shown URI or body to the clipboard and confirm with a short alert.
 */
using System;
using jalvivo.Services;
using jalvivo.Interfaces;
using Xamarin.Forms;
using jalvivo.ViewModels;
using Xamarin.Essentials;

namespace jalvivo.Views
{
	public partial class DebugAPIPage : ContentPage
	{
		public DebugAPIPage()
		{
			InitializeComponent ();

			
			BindingContext = App.AppViewModel;

		}

		void ListView_ItemSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
		{
			var APIResponse = e.SelectedItem as APIResponse;
			apiResponseTime.Text = "Execution Time: " + APIResponse.ResponseTime.ToString();
			try
			{
				// Parsing and then re-serializing with indentation reformats JSON text; a body
				// that is not valid JSON throws and falls back to the trimmed raw text below.
				var obj = Newtonsoft.Json.JsonConvert.DeserializeObject(APIResponse.Response);
				apiResponseLabel.Text = Newtonsoft.Json.JsonConvert.SerializeObject(obj,Newtonsoft.Json.Formatting.Indented);
			}
			catch
			{
				apiResponseLabel.Text = APIResponse.Response?.Trim();
			}
			apiURILabel.Text = APIResponse.Uri;
			
		}

		async void CopyURI(System.Object sender, System.EventArgs e)
		{
			var str = apiURILabel.Text;
			// The label stays null until a response is selected, so nothing is copied before then.
			if (str != null)
			{
				await Clipboard.SetTextAsync(str);
				DependencyService.Get<IMessage>().ShortAlert("URL Copied to Clipboard");
			}
		}

		async void CopyResponse(System.Object sender, System.EventArgs e)
		{
			var str = apiResponseLabel.Text;
			if (str != null)
			{
				await Clipboard.SetTextAsync(str);
				DependencyService.Get<IMessage>().ShortAlert("API Response Copied to Clipboard");
			}
		}
	}
}
