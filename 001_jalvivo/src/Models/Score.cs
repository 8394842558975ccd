/*
 * Represents one day's driving score stored in SQLite under ScoreDate, with premium, vehicle and
 * alert fields beside the numeric ScoreDelta. Three [Ignore] properties turn ScoreDelta and
 * AlertLevel into display text, a prefix and a color, and HasBlackDot flags AlertLevel 2.
 * ScoreEstimation and ScoreColor run the same checks in the same order, so each text pairs with
 * one color. Only the ScoreDelta setter notifies bindings about the derived properties; AlertLevel
 * is a plain auto-property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using jalvivo.Annotations;
using Xamarin.Forms;
using SQLite;

namespace jalvivo.Models
{
    public class Score : INotifyPropertyChanged
    {
        private double scoreDelta;

        /// <summary>
        /// Keyed by date, so at most one row is stored per exact DateTime value; Id is an ordinary
        /// column.
        /// </summary>
        [PrimaryKey] 
        public DateTime ScoreDate { get; set; }
        public int Id { get; set; }
        public bool Activated { get; set; }
        public int AlertLevel { get; set; }
        public int BatteryLevel { get; set; }
        public bool Cancelled { get; set; }
        public bool ContactInsurer { get; set; }
        public decimal CurrentPremium { get; set; }
        public bool Driven { get; set; }
        public decimal ForecastPremium { get; set; }
        public bool HasVehicle { get; set; }
        public bool NoScoreForDay { get; set; }
        public decimal PremiumChange { get; set; }
        public long TotalScorePoints { get; set; }

        /// <summary>
        /// Check order matters. A delta strictly between 0 and 10 returns "Fair" at any AlertLevel
        /// but 3, where the suspension text stands alone.
        /// </summary>
        [Ignore] public string ScoreEstimation
        {
            get
            {
                // Worked cases: a delta of -3 at level 0 gives Good, and a delta of 15 at level 0
                // gives Bad. A delta of -3 at level 1 or 2 skips the first three checks and gives
                // Bad.
                if (ScoreDelta < 0 && AlertLevel == 0)
                {
                    return "Good";
                }

                if (ScoreDelta > 0 && ScoreDelta < 10 && AlertLevel != 3)
                {
                    return "Fair";
                }

                if (ScoreDelta >= 10 && AlertLevel == 0)
                {
                    return "Bad";
                }

                if(AlertLevel == 1)
                {
                    return "Bad";
                }
                if(AlertLevel == 2)
                {
                    return "Bad";
                }

                if(AlertLevel == 3)
                {
                    return "Your account has been suspended.";
                }

                // This point is reached only when no check matched. Examples are a delta of
                // exactly 0 at level 0, or a negative or 10-plus delta at a level outside 0 to 3;
                // the text then falls back to Good.
                OnPropertyChanged(nameof(ScoreEstimationPrefix));
                
                return "Good";
            }
        }

        [Ignore] public string ScoreEstimationPrefix
        {
            get
            {
                // At level 3 the estimation is already a complete sentence, so no prefix is given.
                if (AlertLevel == 3)
                {
                    return "";
                }
               
                    return "Your driving yesterday was ";
                
            }
        }

        public double ScoreDelta
        {
            get => scoreDelta;
            set
            {
                if (value.Equals(scoreDelta)) return;
                scoreDelta = value;
                OnPropertyChanged();
                // The derived properties have no setters of their own, so the delta setter
                // announces them here for bound views to read again.
                OnPropertyChanged(nameof(ScoreEstimation));
                OnPropertyChanged(nameof(ScoreColor));
                OnPropertyChanged(nameof(ScoreEstimationPrefix));
            } 
        }

        public int AppType { get; set; }

        [Ignore] 
        public bool HasBlackDot
        {
            get
            {
                if (AlertLevel == 2)
                {
                    return true;
                }

                return false;
            }
        }

        [Ignore] public Color ScoreColor
        {
            get
            {
                // Follows ScoreEstimation branch for branch: Good is green, Fair is orange, Bad at
                // level 0 is red, and the remaining level 1, 2 and 3 cases are dark red. The
                // fallthrough case is green.
                if (ScoreDelta < 0 && AlertLevel == 0)
                {
                    return Color.Green;
                }

                if (ScoreDelta > 0 && ScoreDelta < 10 && AlertLevel != 3)
                {
                    return Color.Orange;
                }

                if (ScoreDelta >= 10 && AlertLevel == 0)
                {
                    return Color.Red;
                }

                if(AlertLevel == 1)
                {
                    return Color.DarkRed;
                }
                if(AlertLevel == 2)
                {
                    return Color.DarkRed;
                }

                if(AlertLevel == 3)
                {
                    return Color.DarkRed;
                }

                OnPropertyChanged(nameof(ScoreEstimationPrefix));
                
                return Color.Green;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Returns false without notifying when the value is unchanged, so callers can tell
            // whether an event was raised.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
