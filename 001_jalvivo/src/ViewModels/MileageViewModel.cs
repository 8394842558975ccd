/*
 * The constructor takes App.User, wires the refresh command and starts a cached load without
 * awaiting it. Each load fetches the readings, picks the newest by DateTime and derives State from
 * it. It then records the refresh time as both DateTime and ticks. IsBusy is true while a load
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using jalvivo;
using jalvivo.Models;
using jalvivo.Services;
using jalvivo.ViewModels;
using Xamarin.Forms;

namespace fluxmileage.ViewModels
{
    /// <summary>
    /// Mileage history and the latest reading. State follows the latest reading's message:
    /// MILEAGE0 (on track) to MILEAGE4 (quota used up), NOLOMILES for a policy without a mileage
    /// quota, and UNKNOWN when there is no reading or the message is not one of those.
    /// </summary>
    public class MileageViewModel : BaseViewModel
    {
        /// <summary>
        /// App.MockMode is read once, when each view model is created, so changing it later does
        /// not switch this instance's service.
        /// </summary>
        private readonly IMileageService service = App.MockMode ? (IMileageService)new MockMileageService() : new MileageService();
        private Mileage latestMileage;
        private string state = "UNKNOWN";
        private DateTime dataTime;
        private long dataTimeTicks;

        public List<Mileage> Mileages { get; set; } = new List<Mileage>();
        public User User { get; set; }
        public ICommand RefreshCommand { get; set; }

        public Mileage LatestMileage
        {
            get { return latestMileage; }
            set { SetProperty(ref latestMileage, value); }
        }

        public string State
        {
            get { return state; }
            set { SetProperty(ref state, value); }
        }

        public DateTime DataTime
        {
            get { return dataTime; }
            set { SetProperty(ref dataTime, value); }
        }

        public long DataTimeTicks
        {
            get { return dataTimeTicks; }
            set { SetProperty(ref dataTimeTicks, value); }
        }

        public MileageViewModel()
        {
            User = App.User;
            RefreshCommand = new Command(ExecuteRefreshCommand);
            // This load is not awaited, so the constructor returns while data is still loading and
            // IsBusy is already true.
            LoadData(false);
        }

        void ExecuteRefreshCommand()
        {
            // A refresh asked for during a load is dropped, so two loads never overlap.
            if (IsBusy)
                return;
            // A refresh passes true to force the API, while the first load passes false.
            LoadData(true);
        }

        private async void LoadData(bool fromAPI)
        {
            IsBusy = true;

            var (mileages, lastRefreshDate) = await service.GetMilages(fromAPI);
            Mileages = mileages;
            // The newest reading is chosen by date, not list position. An empty list gives null.
            LatestMileage = mileages.OrderByDescending(m => m.DateTime).FirstOrDefault();

            // QuotaMiles 0 is checked before the message, so a zero-quota reading is NOLOMILES
            // whatever its message. E.g. quota 500 with message 2 gives "MILEAGE2", and message 7
            // gives "UNKNOWN".
            if (LatestMileage == null)
                State = "UNKNOWN";
            else if (LatestMileage.QuotaMiles == 0)
                State = "NOLOMILES";
            else if (LatestMileage.MileageMessage >= 0 && LatestMileage.MileageMessage <= 4)
                State = "MILEAGE" + LatestMileage.MileageMessage;
            else
                State = "UNKNOWN";

            DataTime = lastRefreshDate;
            // The ticks are taken from DataTime just set, so both properties hold the same refresh
            // time.
            DataTimeTicks = DataTime.Ticks;
            IsBusy = false;
        }
    }
}
