using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using jalvivo.Annotations;
using SQLite;

namespace jalvivo.Models
{
    /// <summary>
    /// The app's single user row. Id is fixed at 1, so saving again replaces the row. Status runs
    /// "new", "registrationstarted", "verified", "ready"; the user is authenticated once the
    /// server has issued a token.
    /// </summary>
    public class User : INotifyPropertyChanged
    {
        [PrimaryKey]
        public int Id { get; set; } = 1;
        public string Token { get; set; }
        public string Surname { get; set; }
        public string Email { get; set; }
        public string RegistrationNumber { get; set; }
        public string VerificationCode { get; set; }
        public string PushToken { get; set; }
        public bool IsPolicyHolder { get; set; }
        public string SupportNumber { get; set; }
        public string RenewalNumber { get; set; }
        public DateTime LastDateWithScore { get; set; }
        public DateTime LastDateWithMileage { get; set; }
        public DateTime LastJourneyCheck { get; set; }

        public string Status
        {
            get => status;
            set { status = value; OnPropertyChanged(); }
        }

        public string BranchCode
        {
            get => branchCode;
            set { branchCode = value; OnPropertyChanged(); }
        }

        [Ignore] public bool isAuthenticated => !string.IsNullOrEmpty(Token);

        private string status;
        private string branchCode;
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
