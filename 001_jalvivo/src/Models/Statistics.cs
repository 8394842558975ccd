/*
 * Holds one set of journey statistics that serves as both a JSON-mapped object and a SQLite row.
 * The raw numbers arrive through the JsonProperty-named properties, while the Ignore-marked
 * properties are read-only display strings computed from them on every read and never stored as
 * columns. The properties below the JSON block have no explicit JSON name and are stored like the
 * rest.
 */
using Newtonsoft.Json;
using SQLite;
using System;

namespace jalvivo.Models
{
    public class Statistics
    {
        /// <summary>
        /// The key has no AutoIncrement, so whoever saves the row must set Id.
        /// </summary>
        [PrimaryKey()]
        public int Id { get; set; }

        [JsonProperty("NumberOfJourneys")]
        public long NumberOfJourneys { get; set; }

        [JsonProperty("TotalMileage")]
        public double TotalMileage { get; set; }

        [JsonProperty("TotalDuration")]
        public long TotalDuration { get; set; }

        [JsonProperty("AverageJourneyLengthSeconds")]
        public double AverageJourneyLengthSeconds { get; set; }

        [JsonProperty("MaxJourneyLengthSeconds")]
        public long MaxJourneyLengthSeconds { get; set; }

        /// <summary>
        /// The hh specifier shows only the hours component, so whole days are dropped: 90000
        /// seconds is 1 day and 1 hour and displays as "01:00". The backslash escapes the colon in
        /// the custom format.
        /// </summary>
        [IgnoreAttribute]
        public string MaxJourneyLengthTimespan => TimeSpan.FromSeconds(MaxJourneyLengthSeconds).ToString(@"hh\:mm");

        /// <summary>
        /// Minutes are truncated, not rounded: an average of 1799 seconds is 29 minutes 59 seconds
        /// and shows "00:29".
        /// </summary>
        [IgnoreAttribute]
        public string AverageJourneyLengthTimespan => TimeSpan.FromSeconds(AverageJourneyLengthSeconds).ToString(@"hh\:mm");

        [JsonProperty("MaxJourneyLengthSecondsDate")]
        public DateTimeOffset MaxJourneyLengthSecondsDate { get; set; }

        [JsonProperty("AverageJourneyLengthMeters")]
        public double AverageJourneyLengthMeters { get; set; }

        [JsonProperty("MaxJourneyLengthMeters")]
        public double MaxJourneyLengthMeters { get; set; }

        /// <summary>
        /// The "0.#" format keeps at most one rounded decimal and drops a trailing zero. 5000
        /// meters gives about 3.107 miles and shows "3.1", while 1609.344 meters shows "1".
        /// </summary>
        [IgnoreAttribute]
        public string AverageJourneyMiles => GetMiles(AverageJourneyLengthMeters).ToString("0.#");

        [IgnoreAttribute]
        public string LongestJourneyMiles => GetMiles(MaxJourneyLengthMeters).ToString("0.#");

        [JsonProperty("MaxJourneyLengthMetersDate")]
        public DateTimeOffset MaxJourneyLengthMetersDate { get; set; }

        [JsonProperty("ZeroMileJourneys")]
        public long ZeroMileJourneys { get; set; }

        [JsonProperty("LastTenDaysZeroMileJourneys")]
        public long LastTenDaysZeroMileJourneys { get; set; }

        [JsonProperty("LastTenDaysConsecutiveZeroMileJourneys")]
        public long LastTenDaysConsecutiveZeroMileJourneys { get; set; }

        [JsonProperty("AverageJourneysPerDay")]
        public double AverageJourneysPerDay { get; set; }

        [JsonProperty("LastTenDaysMileage")]
        public double LastTenDaysMileage { get; set; }

        [JsonProperty("LastTenDaysJourneyCount")]
        public long LastTenDaysJourneyCount { get; set; }

        [JsonProperty("Timeslot1Percentage")]
        public double Timeslot1Percentage { get; set; }

        [JsonProperty("Timeslot2Percentage")]
        public double Timeslot2Percentage { get; set; }

        [JsonProperty("Timeslot3Percentage")]
        public double Timeslot3Percentage { get; set; }

        [JsonProperty("Timeslot4Percentage")]
        public double Timeslot4Percentage { get; set; }

        [JsonProperty("Timeslot5Percentage")]
        public double Timeslot5Percentage { get; set; }

        [JsonProperty("Timeslot6Percentage")]
        public double Timeslot6Percentage { get; set; }

        [JsonProperty("Timestamp")]
        public DateTimeOffset Timestamp { get; set; }

        [JsonProperty("ETag")]
        public string ETag { get; set; }

        /// <summary>
        /// These two dates and the fields below have no JsonProperty, so the JSON name is the
        /// property name itself.
        /// </summary>
        public DateTime BestScoreDate { get; set; }
        public DateTime WorstScoreDate { get; set; }

        // Additional values
        public string BatteryLevel { get; set; }

        public string MOTDueDate { get; set; }

        public string TaxDueDate { get; set; }

        public int TotalDaysDriven { get; set; }

        public int DaysBack { get; set; }

        public DateTime StartDate { get; set; }

        public string MOTDueDaysLeft { get; set; }

        public string TaxDueDaysLeft { get; set; }

        public string DVSADescription { get; set; }

        private double GetMiles(double meters)
        {
            // This is miles per meter (1 / 1609.344).
            double conversionFactor = 0.000621371192;

            return meters * conversionFactor;
        }
    }
}
