/*
 * Exposes a car's coordinates, lock state and last movement time for binding, filled with fixed
 * values when it is built.
 */
using System;
using Xamarin.Forms;

namespace jalvivo.ViewModels
{
    public class CarLocationViewModel : BaseViewModel
    {
        /// <summary>
        /// These public fields back the properties, so writing them directly skips change
        /// notification.
        /// </summary>
        public string latitude;
        public string longitude;
        public DateTime lastMovement;
        public bool isLocked;


        public string Latitude
        {
            get { return latitude; }
            set { SetProperty(ref latitude, value); }
        }

        public string Longitude
        {
            get { return longitude; }
            set { SetProperty(ref longitude, value); }
        }

        public bool IsLocked
        {
            get { return isLocked; }
            set { SetProperty(ref isLocked, value); }
        }

        /// <summary>
        /// Derived from isLocked and raises no change of its own, so a view only sees a new Status
        /// when it reads it again.
        /// </summary>
        public string Status
        {
            get
            {
                if (isLocked == false)
                {
                    return "Unlocked";
                }
                return "Locked";
            }
        }

        public DateTime LastMovement
        {
            get { return lastMovement; }
            set { SetProperty(ref lastMovement, value); }
        }


        public CarLocationViewModel()
        {
            LoadData();
        }



        /// <summary>
        /// Coordinates are kept as strings, and the last movement is set three days before the
        /// current local time.
        /// </summary>
        private async void LoadData()
        {
            IsBusy = true;

            Latitude = "51.602850";
            Longitude = "-1.269540";
            LastMovement = DateTime.Now.AddDays(-3);
            IsLocked = false;

            IsBusy = false;
        }
    }
}
