/*
 * Holds a named pair of numbers, Value1 and Value2, for display. Every setter raises
 * PropertyChanged only when the new value differs from the stored one.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using jalvivo.Annotations;

namespace jalvivo.Models
{
    public class ProgressDataItem : INotifyPropertyChanged
    {
        private string _name;
        private double _value1;
        private double _value2;

        public string Name
        {
            get => _name;
            set
            {
                // Skipping equal values means that a binding writing back the same text does not
                // trigger a second notification.
                if (value == _name) return;
                _name = value;
                OnPropertyChanged();
            }
        }

        public double Value1
        {
            get => _value1;
            set
            {
                // Unlike ==, double.Equals treats NaN as equal to NaN, so setting NaN over NaN
                // raises no event.
                if (value.Equals(_value1)) return;
                _value1 = value;
                OnPropertyChanged();
            }
        }

        public double Value2
        {
            get => _value2;
            set
            {
                if (value.Equals(_value2)) return;
                _value2 = value;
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
