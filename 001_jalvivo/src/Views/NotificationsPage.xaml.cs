using jalvivo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalvivo.Views
{
    /// <summary>
    /// Communications: the user's notifications, emails and SMS, loaded each time the page shows.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsPage : ContentPage
    {
        NotificationsViewModel vm = new NotificationsViewModel();

        public NotificationsPage()
        {
            InitializeComponent();
            BindingContext = vm;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            App.TrackEvent(AppConstants.Pages.notifications, "view");
            await vm.Load();
        }
    }
}
