/*
 * Shows a battery level with the time of its data and a stage name derived from the level, and can
 * load historical scores. The constructor loads without the API, and the refresh command reloads
 * from the API unless a load is already running; every level change recomputes State.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace jalvivo.ViewModels
{
    public class BatteryViewModel : BaseViewModel
    {
        private int batteryLevel;
        private DateTime dataTime;
        private long dataTimeTicks;
        /// <summary>
        /// Initial value shown until a level loads; CalculateState only produces stage names, so it
        /// never sets this value again.
        /// </summary>
        private string state = "batteryAlert5";
        public List<Models.Score> Scores { get; set; }

        public int BatteryLevel
        {
            get { return batteryLevel; }
            set
            {
                SetProperty(ref batteryLevel, value);
                CalculateState();
            }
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

        public string State
        {
            get { return state; }
            set { SetProperty(ref state, value); }
        }
        public ICommand RefreshCommand { get; set; }


        public BatteryViewModel()
        {
            LoadData(false);
            RefreshCommand = new Command(ExecuteRefreshCommand);
        }

        void ExecuteRefreshCommand()
        {
            if (IsBusy)
                return;
            LoadData(true);
        }

        private async void LoadData(bool fromAPI)
        {
            IsBusy = true;

            Services.BatteryService service = new Services.BatteryService();

            var battery = await service.GetBatteryLevel(fromAPI);
            // A null level keeps the previous BatteryLevel, and a string that is not a number
            // makes Int32.Parse throw.
            if (battery.Item1 != null)
            {
                BatteryLevel = Int32.Parse(battery.Item1);
            }

            DataTime = battery.Item2;
            DataTimeTicks = DataTime.Ticks;
            // Called even when no level arrived, so State matches whatever BatteryLevel now holds.
            CalculateState();

            IsBusy = false;
        }

        public async Task LoadHistoricalData(bool fromAPI)
        {
            IsBusy = true;
            Services.ScoreService service = new Services.ScoreService();
            var response = await service.GetScores(fromAPI);
            Scores = response.Item1;
            IsBusy = false;
        }

        private void CalculateState()
        {
            // Bands: above 34 is stage1, 11 to 34 is stage2, 1 to 10 is stage3 and exactly 0 is
            // stage4; 35 gives stage1 and 34 gives stage2. A negative level matches no band and
            // keeps the previous State.
            if (BatteryLevel > 34)
            {
                State = "stage1";
            }

            else if (BatteryLevel <= 34 && BatteryLevel >= 11)
            {
                State = "stage2";
            }
            else if (BatteryLevel <= 10 && BatteryLevel > 0)
            {
                State = "stage3";
            }
            else if (BatteryLevel == 0)
            {
                State = "stage4";
            }
        }
    }
}
