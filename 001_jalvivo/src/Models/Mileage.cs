/*
 * Stores one snapshot of mileage figures as a SQLite row keyed by its DateTime: monthly and daily
 * miles, quota use, forecasts and predicted overage. Only TotalMiles raises PropertyChanged, so it
 * alone updates bound views when set; every other property is a plain auto-property.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using jalvivo.Annotations;
using Microcharts;
using SQLite;

namespace jalvivo.Models
{
    public class Mileage : INotifyPropertyChanged
    {
        /// <summary>
        /// The timestamp is the primary key, so two snapshots with the same DateTime cannot both be
        /// stored as separate rows.
        /// </summary>
        [PrimaryKey] 
        public DateTime DateTime { get; set; }
        public int DaysToExpiry { get; set; }
        public bool EndorsedMileage { get; set; }
        public int ForecastDaysRemaining { get; set; }
        public double MileageLastMonth { get; set; }
        public int MileageMessage { get; set; }
        public double MileageThisMonth { get; set; }
        public double MilesToday { get; set; }
        public double PercentageUsed { get; set; }
        public double PredictedOverage { get; set; }
        public double PredictedOveragePercent { get; set; }
        public double QuotaMiles { get; set; }
        public double QuotaUsed { get; set; }

        private double _totalMiles;
        public double TotalMiles
        {
            get => _totalMiles;
            set
            {
                // There is no equality check here, so assigning the current value still raises
                // PropertyChanged.
                _totalMiles = value;
                OnPropertyChanged();
            }
        }
        public double ZeroQuotaDays { get; set; }


        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        { 
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); 
        }
    }
}
