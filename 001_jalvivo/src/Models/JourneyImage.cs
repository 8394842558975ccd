/*
 * Holds one image that belongs to a journey, stored as Base64 text under a string Id primary key,
 * along with the journey's id and an integer Index. Base64Image notifies bindings when its value
 * changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using jalvivo.Annotations;
using SQLite;

namespace jalvivo.Models
{
    public class JourneyImage : INotifyPropertyChanged
    {
        [PrimaryKey] public string Id { get; set; }
        public string JourneyId { get; set; }
        public int Index { get; set; }
        private string _base64Image;
        public string Base64Image
        {
            get => _base64Image;
            set
            {
                // String equality compares content, so assigning the same text again raises no
                // event.
                if (value == _base64Image) return;
                _base64Image = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        { 
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); 
        }
    }
}
