/*
 * Builds the home screen's summary of the signed-in user's recent driving. LoadData reads
 * App.User, then fetches in turn the notification registration, the referral status, mileages,
 * scores and journeys, and for some app types the battery level, storing each result in a bindable
 * property. Each stage catches and reports its own failure to App Center, so properties set by
 * earlier stages keep their values when a later stage fails. LoadData does not set the busy flag;
 * it is copied from App.AppViewModel. PageCommand opens Shell routes only when the user's status
 * is "ready".
 */
using jalvivo.Interfaces;
using jalvivo.Models;
using jalvivo.Services;
using Microsoft.AppCenter.Crashes;
using System;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace jalvivo.ViewModels
{
    public class HomeViewModel : BaseViewModel
    {
        bool pushEnabled = true;
        decimal savings = decimal.MaxValue;
        User user;
        string miles;
        string journeys;
        bool showSummary;
        bool showRaf;
        string batteryLevel;
        private Score latestScore;

        public User User
        {
            get => user;
            set => SetProperty(ref user, value);
        }

        public bool PushEnabled
        {
            get => pushEnabled;
            set => SetProperty(ref pushEnabled, value);
        }

        public string Miles
        {
            get => miles;
            set => SetProperty(ref miles, value);
        }

        public string NumberOfJourneys
        {
            get => journeys;
            set => SetProperty(ref journeys, value);
        }

        public decimal Savings
        {
            get => savings;
            set => SetProperty(ref savings, value);
        }

        public bool ShowSummary
        {
            get => showSummary;
            set => SetProperty(ref showSummary, value);
        }

        public bool ShowRaf
        {
            get => showRaf;
            set => SetProperty(ref showRaf, value);
        }

        public string BatteryLevel
        {
            get => batteryLevel;
            set
            {
                // Skips the change notification when the text is unchanged, so setting the same
                // battery reading again does nothing.
                if (value == batteryLevel)
                    return;

                batteryLevel = value;
                OnPropertyChanged("BatteryLevel");
            }
        }

        public Score LatestScore
        {
            get => latestScore;
            set
            {
                if (Equals(value, latestScore))
                    return;

                latestScore = value;
                OnPropertyChanged("LatestScore");
            }
        }

        public ICommand PageCommand { get; set; }

        public HomeViewModel()
        {
            PageCommand = new Command(ExecutePageCommand);
            // Copies the app-wide busy flag now and then follows its changes, so this page is busy
            // whenever App.AppViewModel is.
            IsBusy = App.AppViewModel.IsBusy;

            App.AppViewModel.PropertyChanged += (sender, args) =>
            {
                if (args.PropertyName == nameof(App.AppViewModel.IsBusy))
                    IsBusy = App.AppViewModel.IsBusy;
            };
        }

        private async void ExecutePageCommand(object parameter)
        {
            try
            {
                var canNavigate = true;

                // The command parameter is the Shell route, and any status other than "ready"
                // makes the command do nothing.
                if (App.User.Status == "ready")
                {
                    if (canNavigate)
                        await Shell.Current.GoToAsync((ShellNavigationState) (parameter as string));
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// async void, so callers cannot await it; each load step catches and reports its own
        /// failures.
        /// </summary>
        public async void LoadData()
        {
            User = App.User;
            // Hidden first so that a reload never shows an old summary; only a non-zero Savings
            // further down turns it back on.
            ShowSummary = false;

            // For an unauthenticated user, every property except User and ShowSummary keeps its
            // previous value.
            if (!User.isAuthenticated)
                return;

            //Notifications

            try
            {
                PushEnabled = DependencyService.Get<INotificationCheckerService>().registeredForNotifications();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // If the check throws, push is treated as enabled, which still lets the referral
                // banner appear below.
                PushEnabled = true;
            }

            try
            {
                var referService = new ReferService();
                var resultFriends = await referService.GetFriends(true, false);
                // ShowRaf is only ever set to true here and never back to false, so an earlier
                // true value stays.
                if (resultFriends.Item1.IsQualified && PushEnabled)
                {
                    ShowRaf = true;
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }

            try
            {
                var mileageService = new MileageService();
                // The three fetches run one after another. If any of them throws, the rest of this
                // block, including the battery read, is skipped and ShowSummary is set to false.
                var (mileages, mileagesTime) = await mileageService.GetMilages(false);

                var scoreService = new ScoreService();
                var (scores, scoresTime) = await scoreService.GetScores(false);

                var journeyService = new JourneyService();
                var (journeys, journeysTime) = await journeyService.GetJourneys(false);

                // Counts journeys that start after midnight seven days ago. On the 10th, a journey
                // on the 3rd at 08:00 is counted and one on the 2nd is not.
                if (journeys.Count > 0)
                    NumberOfJourneys = journeys.Count(s => s.Start > DateTime.Today.AddDays(-7)).ToString();
                else
                    NumberOfJourneys = "0";

                if (scores.Count > 0)
                {
                    // The newest score by ScoreDate provides PremiumChange as Savings.
                    LatestScore = scores.OrderByDescending(s => s.ScoreDate)
                        .First(); // this should be the latest score
                    Savings = LatestScore.PremiumChange;
                }
                else
                    Savings = 0;


                //Get latest miles

                var yesterday = DateTime.Today.AddDays(-1).Date;

                // Only entries dated yesterday are used, and the newest of them provides
                // MilesToday, so mileage dated today is not shown.
                var milesToday = mileages.Where(s => s.DateTime.Date == yesterday)
                    .OrderByDescending(s => s.DateTime);

                if (milesToday.Count() > 0)
                    Miles = milesToday.First().MilesToday
                        .ToString(); // this should be the miles for most recent mileage update
                else
                    Miles = "0";

                // A latest score whose PremiumChange is exactly 0 hides the summary, the same as
                // having no scores.
                if (Savings != 0)
                    ShowSummary = true;

                //See if we should load the battery
                if (App.AppViewModel.AppType == "Advanced" || App.AppViewModel.AppType == "Expiring")
                {
                    // Only the "Advanced" and "Expiring" app types fetch the battery level, and a
                    // null response keeps the previous reading.
                    var batteryService = new BatteryService();
                    var (batteryResponse, _) = await batteryService.GetBatteryLevel(false);
                    if (batteryResponse != null)
                        BatteryLevel = batteryResponse;
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                ShowSummary = false;
            }
        }
    }
}
