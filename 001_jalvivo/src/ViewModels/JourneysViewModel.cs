/*
 * Loads the user's journeys and shapes the last seven days into a grouped list and a daily bar
 * chart. The constructor picks the service and starts a load without waiting for it;
 * RefreshCommand reloads with fromAPI set to true. LoadJourney separately fetches the parts of one
 * journey and keeps their JSON in SingleJourney. IsBusy is raised for the length of each load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using jalvivo.Interfaces;
using jalvivo.Models;
using jalvivo.Services;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;


namespace jalvivo.ViewModels
{
    public class JourneysViewModel : BaseViewModel
    {
        public bool UseNativeMap => App.AppViewModel.UseNativeMap;
        List<Journey> _journeys;

        public List<Journey> Journeys
        {
            get => _journeys;
            set => SetProperty(ref _journeys, value);
        }

        ObservableCollection<JourneyChartEntry> _chartJourneys = new ObservableCollection<JourneyChartEntry>();

        public ObservableCollection<JourneyChartEntry> ChartJourneys
        {
            get => _chartJourneys;
            set => SetProperty(ref _chartJourneys, value);
        }

        ObservableCollection<Grouping<string, Journey>> groupedJourneys;
        int journeyCount = 0;
        long dataTimeTicks;
        string viewState;
        DateTime dataTime;

        public HtmlWebViewSource JourneyHtml { get; set; }

        IJourneyService journeyService = new JourneyService();
        public string SingleJourney { get; set; }
        public Journey SelectedJourney { get; set; }

        public DateTime DataTime
        {
            get => dataTime;
            set => SetProperty(ref dataTime, value);
        }

        public long DataTimeTicks
        {
            get => dataTimeTicks;
            set => SetProperty(ref dataTimeTicks, value);
        }

        public ObservableCollection<Grouping<string, Journey>> GroupedJourneys
        {
            get => groupedJourneys;
            set => SetProperty(ref groupedJourneys, value);
        }

        ObservableCollection<Pt> _infringements;

        public ObservableCollection<Pt> Infringements
        {
            get => _infringements;
            set => SetProperty(ref _infringements, value);
        }

        int _infringementsCount;

        public int InfringementsCount
        {
            get => _infringementsCount;
            set => SetProperty(ref _infringementsCount, value);
        }

        public int JourneyCount
        {
            get => journeyCount;
            set => SetProperty(ref journeyCount, value);
        }

        public string State
        {
            get => viewState;
            set => SetProperty(ref viewState, value);
        }

        public ICommand RefreshCommand { get; set; }

        public JourneysViewModel()
        {
            // The service is swapped before LoadData runs, because LoadData calls whichever
            // service is set at that moment.
            if (App.MockMode)
                journeyService = new MockJourneyService();

            LoadData(false);
            RefreshCommand = new Command(ExecuteRefreshCommand);
            IsBusy = false;
        }

        void ExecuteRefreshCommand()
        {
            LoadData(true);
        }

        async void LoadData(bool fromAPI)
        {
            IsBusy = true;

            try
            {
                var (journeys, journeysTime) = await journeyService.GetJourneys(fromAPI);

                // Takes journeys after midnight seven days ago, newest first, and groups them by
                // DateLabel. Groups keep the order in which their keys first appear, so the newest
                // day's group comes first.
                var jg =
                    from journey in journeys
                    where journey.Start > DateTime.Today.AddDays(-7)
                    orderby journey.Start descending
                    group journey by journey.DateLabel
                    into journeyGroup
                    select new Grouping<string, Journey>(journeyGroup.Key, journeyGroup);

                ChartJourneys.Clear();
                var jc = journeys.Where(journey => journey.Start > DateTime.Today.AddDays(-7));

                // Builds seven bars, oldest first, for the seven days before today. On 10 March
                // they run from 03/03 to 09/03, so today's journeys are in the list but have no
                // bar.
                for (var i = 7; i > 0; i--)
                {
                    var date = DateTime.Now.AddDays(i * -1);

                    // Matches on calendar date only; the time of day is ignored.
                    var journeysOnDate = jc.Where(x => x.Start.Day == date.Day && x.Start.Month == date.Month && x.Start.Year == date.Year).Count();
                    ChartJourneys.Add(new JourneyChartEntry() {Name = date.ToString("dd/MM"), Count = journeysOnDate});
                }

                GroupedJourneys = new ObservableCollection<Grouping<string, Journey>>(jg);
                // Counts groups, not journeys: five journeys over two date labels give 2.
                JourneyCount = jg.Count();
                DataTime = journeysTime;
                DataTimeTicks = DataTime.Ticks;
                // Writing the field directly raises no Journeys change notification.
                _journeys = journeys;
            }
            catch (Exception ex)
            {
                // Any failure shows a long alert and is reported to App Center; the previous lists
                // stay as they were.
                DependencyService.Get<IMessage>().LongAlert("There was a problem loading your journeys.  Please contact support.");
                Crashes.TrackError(ex);
            }
            finally
            {
                IsBusy = false;
            }
            IsBusy = false;
        }

        /// <summary>
        /// Returns true only when parts come back with non-empty JourneyJSON. Exceptions from
        /// GetJourneyParts reach the caller.
        /// </summary>
        public async Task<bool> LoadJourney(Journey j)
        {
            IsBusy = true;
            var jp = await journeyService.GetJourneyParts(j);

            if (jp != null)
            {
                SingleJourney = jp.JourneyJSON;
                IsBusy = false;

                if (!string.IsNullOrEmpty(SingleJourney))
                    return true;

                return false;
            }

            IsBusy = false;
            return false;
        }
    }

    /// <summary>
    /// One bar of the journeys chart: a dd/MM day label and that day's journey count.
    /// </summary>
    public class JourneyChartEntry
    {
        public string Name { get; set; }
        public int Count { get; set; }
    }
}
