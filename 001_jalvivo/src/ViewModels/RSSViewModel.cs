/*
 * Fetches items from the feed address in AppConstants through RSSService and copies them into the
 * bound Items collection. LoadData drives the flow: it sets IsBusy, awaits the service, replaces
 * Items, then sets IsEmpty and IsNotEmpty to opposite values. RefreshCommand runs the same load
 * inside IsRefreshing.
 */
using System;
using System.Windows.Input;
using jalvivo.Models;
using jalvivo.Services;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using jalvivo.Interfaces;

namespace jalvivo.ViewModels
{
    /// <summary>
    /// Lists learner-driver news from the feed address in AppConstants.
    /// </summary>
    public class RSSViewModel : BaseViewModel
    {
        RSSService _rssService = new RSSService();
        bool _isRefreshing;

        bool _isEmpty;
        public bool IsEmpty
        {
            get => _isEmpty;

            set
            {
                _isEmpty = value;
                OnPropertyChanged("IsEmpty");
            }
        }
        bool _isNotEmpty;
        public bool IsNotEmpty
        {
            get => _isNotEmpty;

            set
            {
                _isNotEmpty = value;
                OnPropertyChanged("IsNotEmpty");
            }
        }
        public RSSViewModel()
        {
            Items = new ObservableCollection<RSSItem>();
        }

        public ObservableCollection<RSSItem> Items { get; set; }

        public bool IsRefreshing {
            get => _isRefreshing;

            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }
        /// <summary>
        /// Each read of this property builds a new Command. IsRefreshing stays true for the whole
        /// awaited load, including a load whose error is caught inside LoadData.
        /// </summary>
        public ICommand RefreshCommand =>  new Command( async () => { IsRefreshing = true; await LoadData(); IsRefreshing = false; }  );

        public async Task LoadData()
        {
            IsBusy = true;

            try
            {
                var result = await _rssService.GetItemsFromServer(AppConstants.RSSFeedUrl);

                // Items is cleared only when the fetch returned something, so an empty result
                // keeps the items already shown. That is why the flags below are set from Items
                // and not from result.
                if (result.Count > 0)
                    Items.Clear();
                
                foreach (var r in result)
                    Items.Add(r);

                if(Items.Count > 0)
                {
                    IsEmpty = false;
                    IsNotEmpty = true;
                } else
                {
                    IsNotEmpty = false;
                    IsEmpty = true;
                }

            } 
            catch(Exception) 
            { 
            
            }
            finally 
            {
                IsBusy = false;
            }
        }
    }
}
