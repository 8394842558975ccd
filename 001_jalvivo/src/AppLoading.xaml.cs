/*
 * Code-behind for a XAML page that only builds its compiled layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalvivo
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AppLoading : ContentPage
	{
		public AppLoading ()
		{
			InitializeComponent ();
		}
	}
}
