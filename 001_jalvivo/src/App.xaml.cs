using System;
using jalvivo.Models;
using jalvivo.Services;
using jalvivo.ViewModels;
using jalvivo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace jalvivo
{
    /// <summary>
    /// The application the platform head creates. It holds the state every page shares and
    /// starts the app: the loading page, the database and user, the shared view model, terms and
    /// contacts for a signed-in user, then the shell that fits the user's state.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class App : Application
    {
        public static User User { get; set; } = new User();
        public static AppViewModel AppViewModel { get; set; }
        public static Database Database { get; set; }

        public static bool TestMode;
        public static bool MockMode;
        public static int mockHTTPStatusCode;
        public static bool ShowFAQBanner = true;
        public static bool reviewMade;
        public static DateTime? friendApprovedTime;
        public static double Density = 1;

        public static double fontSizes10 = 10;
        public static double fontSizes12 = 12;
        public static double fontSizes15 = 15;
        public static double fontSizes20 = 20;
        public static double fontSizes25 = 25;
        public static double fontSizes30 = 30;
        public static double fontSizes40 = 40;
        public static double fontSizes50 = 50;

        public App()
        {
            InitializeComponent();

            Database = new Database(AppConstants.dbPath, AppConstants.dbName, AppConstants.dbPassword);
            MainPage = new LoadingPage();
            Start();
        }

        private async void Start()
        {
            await Database.Setup;
            User = await Database.GetUser() ?? new User();
            AppViewModel = new AppViewModel();

            if (User.isAuthenticated)
            {
                await AppViewModel.LoadTerms();
                await AppViewModel.LoadContacts();
            }

            UpdateShell();
        }

        /// <summary>
        /// A user who is signed in and has accepted the terms gets the full shell; anyone else
        /// gets the shell with only the welcome and account pages.
        /// </summary>
        public static void UpdateShell()
        {
            Current.MainPage = User.isAuthenticated && User.Status == "ready" ? (Page)new AppShell() : new AppShellUnauthorized();
        }

        public static void TrackEvent(AppConstants.Pages page, string evt)
        {
            new LoggingService().LogEvent(page, evt);
        }

        /// <summary>
        /// Safe to call from any thread and before there is a page: the alert waits for the main
        /// thread and is dropped when nothing is shown yet.
        /// </summary>
        public static void ShowAlert(string message)
        {
            Device.BeginInvokeOnMainThread(() => Current?.MainPage?.DisplayAlert(jalvivo.Resources.AppResources.AppTitle, message, "OK"));
        }
    }
}
