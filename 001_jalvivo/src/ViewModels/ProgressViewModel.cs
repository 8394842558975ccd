/*
 * Builds the progress screen from mileage, progress statistics and scores. CalculateData fetches
 * each source in order and stops early with NoDataFound set when mileage or scores are empty. It
 * then fills a day-of-week mileage chart and a time-of-day percentage chart, which are cleared in
 * place. LoadData wraps CalculateData in the busy flag, and RefreshCommand calls it with
 * refreshApi set to true.
 */
using System;
using jalvivo.Services;
using System.Linq;
using System.Windows.Input;
using jalvivo.Models;
using System.Threading.Tasks;
using System.Collections.Generic;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using Microsoft.AppCenter.Crashes;

namespace jalvivo.ViewModels
{
    public class ProgressViewModel : BaseViewModel
    {
        ObservableCollection<ProgressDataItem> _dayOfWeek = new ObservableCollection<ProgressDataItem>();
        Statistics currentStatistics = new Statistics();
        private ProgressService _progressService = new ProgressService();

        public Statistics CurrentStatistics
        {
            get => currentStatistics;
            set => SetProperty(ref currentStatistics, value);
        }

        List<Mileage> _mileages;
        ObservableCollection<ProgressDataItem> _journeysByTime = new ObservableCollection<ProgressDataItem>();
        bool _noDataFound;
        string dayOfWeekTitle;
        DateTime dataTime;
        Score latestScore;

        public DateTime DataTime
        {
            get => dataTime;
            set => SetProperty(ref dataTime, value);
        }

        public ObservableCollection<ProgressDataItem> DayOfWeek
        {
            get => _dayOfWeek;
            set => SetProperty(ref _dayOfWeek, value);
        }

        public ObservableCollection<ProgressDataItem> JourneysByTime
        {
            get => _journeysByTime;
            set => SetProperty(ref _journeysByTime, value);
        }

        public bool NoDataFound
        {
            get => _noDataFound;
            set => SetProperty(ref _noDataFound, value);
        }

        public string DayOfWeekTitle
        {
            get => dayOfWeekTitle;
            set => SetProperty(ref dayOfWeekTitle, value);
        }

        public Score LatestScore
        {
            get => latestScore;
            set => SetProperty(ref latestScore, value);
        }

        /// <summary>
        /// Computed, so CalculateData raises its change notification by hand after loading
        /// statistics.
        /// </summary>
        public bool StatisticsAvailable => CurrentStatistics != null;


        public ICommand RefreshCommand { get; }

        public ProgressViewModel()
        {
            RefreshCommand = new Command(ExecuteRefresh);
        }


        void ExecuteRefresh(object obj)
        {
            LoadData(true);
        }

        /// <summary>
        /// Always returns true; CalculateData's own result is not passed on.
        /// </summary>
        public async Task<bool> LoadData(bool refreshApi)
        {
            IsBusy = true;

            await CalculateData(refreshApi);

            IsBusy = false;

            return true;
        }

        public async Task<bool> CalculateData(bool refreshApi)
        {
            try
            {
                var mileageService = new MileageService();
                var (mileageResponse, _) = await mileageService.GetMilages(refreshApi);

                _mileages = mileageResponse;

                // Returns before statistics or scores are fetched, and both charts keep their
                // previous contents.
                if (_mileages.Count < 1)
                {
                    NoDataFound = true;
                    return false;
                }

                var filteredMileages = _mileages;

                //Load progress data
                var (stats, statsDate) = await _progressService.GetProgress(refreshApi);
                CurrentStatistics = stats;
                DataTime = statsDate;
                OnPropertyChanged("StatisticsAvailable");

                //Load score data
                var scoreService = new ScoreService();
                var (scores, scoresTime) = await scoreService.GetScores(refreshApi);

                if (scores.Count < 1)
                {
                    NoDataFound = true;
                    return false;
                }

                LatestScore =
                    scores.OrderByDescending(x => x.ScoreDate).First(); // this should be the latest score
                OnPropertyChanged("CurrentStatistics.LatestScore.ScoreDate");

                // The "d" format gives the current culture's short date.
                if (currentStatistics != null)
                    DayOfWeekTitle = "Since " + CurrentStatistics.StartDate.ToString("d");

                // Seeds Monday to Sunday with zeros, so the chart always has seven bars in this
                // order and days without mileage show 0.
                DayOfWeek.Clear();
                DayOfWeek.Add(new ProgressDataItem {Name = "Monday", Value1 = 0, Value2 = 0});
                DayOfWeek.Add(new ProgressDataItem {Name = "Tuesday", Value1 = 0, Value2 = 0});
                DayOfWeek.Add(new ProgressDataItem {Name = "Wednesday", Value1 = 0, Value2 = 0});
                DayOfWeek.Add(new ProgressDataItem {Name = "Thursday", Value1 = 0, Value2 = 0});
                DayOfWeek.Add(new ProgressDataItem {Name = "Friday", Value1 = 0, Value2 = 0});
                DayOfWeek.Add(new ProgressDataItem {Name = "Saturday", Value1 = 0, Value2 = 0});
                DayOfWeek.Add(new ProgressDataItem {Name = "Sunday", Value1 = 0, Value2 = 0});

                // Sums MilesToday per weekday and copies it into the seeded bar whose name matches
                // DayOfWeek.ToString(). Mileage of 10 and 15 on two Mondays gives Monday a Value1
                // of 25. All seven names are seeded, so First always finds a match.
                foreach (var dataItem in from grp in from x in filteredMileages group x by x.DateTime.DayOfWeek
                        into grp
                        orderby grp.Key ascending
                        select new { Name = grp.Key, Data = grp }
                    let name = grp.Name.ToString()
                    select new ProgressDataItem {Name = name, Value1 = grp.Data.Sum(x => x.MilesToday)})
                {
                    DayOfWeek.First(x => x.Name == dataItem.Name).Value1 = dataItem.Value1;
                }

                if (filteredMileages.Count == 0)
                {
                    NoDataFound = true;
                    IsBusy = false;
                    return false;
                }

                // NoDataFound is cleared only once mileage and scores are both present.
                NoDataFound = false;

                JourneysByTime.Clear();

                // Six bars for the time slots, each taking its percentage from the statistics.
                // With null statistics the chart stays empty.
                if (currentStatistics != null)
                {
                    JourneysByTime.Add(new ProgressDataItem
                        {Name = "00:00-05:59", Value1 = CurrentStatistics.Timeslot1Percentage});
                    JourneysByTime.Add(new ProgressDataItem
                        {Name = "06:00-08:59", Value1 = CurrentStatistics.Timeslot2Percentage});
                    JourneysByTime.Add(new ProgressDataItem
                        {Name = "09:00-15:59", Value1 = CurrentStatistics.Timeslot3Percentage});
                    JourneysByTime.Add(new ProgressDataItem
                        {Name = "16:00-18:59", Value1 = CurrentStatistics.Timeslot4Percentage});
                    JourneysByTime.Add(new ProgressDataItem
                        {Name = "19:00-21:59", Value1 = CurrentStatistics.Timeslot5Percentage});
                    JourneysByTime.Add(new ProgressDataItem
                        {Name = "22:00-23:59", Value1 = CurrentStatistics.Timeslot6Percentage});
                }

                OnPropertyChanged(nameof(DayOfWeek));

                OnPropertyChanged(nameof(JourneysByTime));

                return true;
            }
            catch (Exception e)
            {
                // On failure the error is reported and NoDataFound keeps its previous value.
                Crashes.TrackError(e);
                return false;
            }
        }
    }
}
