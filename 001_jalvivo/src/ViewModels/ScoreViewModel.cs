/*
 * Loads scores through ScoreService, picks the one with the latest ScoreDate and turns its flags
 * into the State string. The constructor starts a load with false and builds three help steps,
 * while RefreshCommand loads with true only when IsBusy is clear. State comes from an ordered
 * chain of checks where the first match wins, and "NOTSCORED" is appended for Advanced or Expiring
 * app types. Failures are sent to Crashes and shown as a short alert.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using jalvivo.Helpers;
using jalvivo.Services;
using Xamarin.Forms;
using jalvivo.Models;
using System.Linq;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using jalvivo.Interfaces;
using jalvivo.Constants;

namespace jalvivo.ViewModels
{
    public class ScoreViewModel : BaseViewModel
    {
        public List<Score> Scores { get { return scores; } set { SetProperty(ref scores, value); } }
        public Score LatestScore { get { return latestscore; } set { SetProperty(ref latestscore, value); } }
        public DateTime DataTime { get { return dataTime; } set { SetProperty(ref dataTime, value); } }
        public List<HelpStep> HelpSteps { get; set; }

        long dataTimeTicks;
        public long DataTimeTicks { get { return dataTimeTicks; } set { SetProperty(ref dataTimeTicks, value); } }

        private List<Score> scores;
        private Score latestscore;
        string viewState;
        public string State { get { return viewState; } set { SetProperty(ref viewState, value); } }
        public List<string> AvailableStates { get; set; }
        private DateTime dataTime;

        //Commands
        public ICommand RefreshCommand { get; }

        public ScoreViewModel()
        {
            LoadData(false);

            RefreshCommand = new Command(ExecuteRefreshCommand);

            HelpSteps = new List<HelpStep>();
            HelpSteps.Add(new HelpStep { HelpText = "This shows you the effect yesterday's driving had on your next renewal premium.", ShowNext = true });
            HelpSteps.Add(new HelpStep { HelpText = "This is your next renewal premium based on how your car has been driven to date.  This can still reduce.", ShowNext = true });
            HelpSteps.Add(new HelpStep { HelpText = "This is the best your renewal premium can be.  It's based on how your car has been driven so far and safe driving for the remainder of the policy.", ShowNext = false });
        }

        public void ExecuteRefreshCommand()
        {
            if(IsBusy)
                return;

            LoadData(true);
        }

        /// <summary>
        /// Unlike ExecuteRefreshCommand, this method has no IsBusy guard. IsBusy is cleared after
        /// the try/catch, so it is reset whether or not loading threw.
        /// </summary>
        async void LoadData(bool fromAPI)
        {
            IsBusy = true;

            var ss = new ScoreService();

            try
            {
                var returned = await ss.GetScores(fromAPI);
                Scores = returned.Item1;
                DataTime = returned.Item2;
                DataTimeTicks = DataTime.Ticks;

                if (Scores.Count > 0)
                    LatestScore = scores.OrderByDescending(s=> s.ScoreDate).First();
                else
                    LatestScore = new Score() { NoScoreForDay = true };

              
                // Order matters. A score that is activated, not cancelled, needs no insurer
                // contact, has a score, has AlertLevel 0 and has BatteryLevel 8 gives "LOWBATT"
                // even when PremiumChange is positive. The same score with BatteryLevel 50, Driven
                // true and PremiumChange 2 gives "A0N". An AlertLevel outside 0 to 3 gives
                // "UNKNOWN".
                if (!latestscore.Activated)
                    State = "INACTIVE";
                else if (latestscore.Cancelled)
                    State = "CANCELLED";
                else if (latestscore.ContactInsurer)
                    State = "ENDOFSCORING";
                else if (latestscore.NoScoreForDay)
                    State = "NOSCORE";
                else if (latestscore.AlertLevel == 0)
                {
                    if (latestscore.BatteryLevel <= 10)
                        State = "LOWBATT";
                    else if (!latestscore.Driven)
                        State = "NOTDRIVEN";
                    else if (latestscore.PremiumChange > 0)
                        State = "A0N";
                    else
                        State = "A0";
                }
                else if (latestscore.AlertLevel == 1)
                    State = "A1";
                else if (latestscore.AlertLevel == 2)
                    State = "A2";
                else if (latestscore.AlertLevel == 3)
                    State = "A3";
                else
                    State = "UNKNOWN";

                // This comparison runs before the suffix is added, so Advanced and Expiring apps
                // get the low-battery text too. The text is not restored on later loads.
                if(State == "LOWBATT")
                    HelpSteps[0].HelpText = "Your Smartbox has no battery power. This has increased your renewal premium and if not rectified may impact your insurance. You must charge your Smartbox immediately.";

                //Check whether to hide Next Renewal Premium or not
                if (App.AppViewModel.AppType == AppType.Advanced.ToString() || App.AppViewModel.AppType == AppType.Expiring.ToString())
                    State = State + "NOTSCORED";
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
                DependencyService.Get<IMessage>().ShortAlert("There was a problem loading Scores.  Please try again.");
            }

            IsBusy = false;
        }

        /// <summary>
        /// Holds one help step's text and whether a Next control follows it; the third step built
        /// here has ShowNext false.
        /// </summary>
        public class HelpStep
        {
            public string HelpText { get; set; }
            public int YValue { get; set; }
            public bool ShowNext { get; set; }
        }
    }
}
