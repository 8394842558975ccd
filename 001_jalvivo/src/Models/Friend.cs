/*
 * Models a friend entry. Its mobile number, names, expiry countdown, status and group are stored
 * through SQLite, and the two [Ignore] properties derive display text and action visibility from
 * Surname. Only MobileNumber raises PropertyChanged, so changes to the other properties reach
 * bound views only when those views read them again.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using jalvivo.Annotations;
using SQLite;

namespace jalvivo.Models
{
    public class Friend : INotifyPropertyChanged
    {

        public string MobileNumber
        {
            get => mobileNumber;
            set
            {
                mobileNumber = value;
                OnPropertyChanged();
            }
        } 
        public string FirstName { get; set; }
        public string Surname { get; set; }
        public int DaysToExpiry { get; set; }
        public string Status { get; set; }
        public bool IsExisting { get; set; }
        public string Group { get; set; }
        public bool IsLearner { get; set; } = true;

        /// <summary>
        /// A null Surname selects the add-friend prompt. Otherwise a DaysToExpiry of 12 gives
        /// "EXPIRES IN 12 DAYS".
        /// </summary>
        [Ignore] public string ButtonLabel => 
            Surname == null ? "YOU CAN ADD AN EXTRA FRIEND" : $"EXPIRES IN {DaysToExpiry} DAYS";

        [Ignore] public bool ShowActions => Surname != null;

        public string mobileNumber = "";
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        { 
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); 
        }

    }
}
