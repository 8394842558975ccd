/*
 * SQLite journey summary with display labels. The date label comes from the journey's end time,
 * Start plus Duration, passed through the Friendly extension. The time labels use 24-hour format.
 */
using System;
using Xamarin.Forms.Maps;
using SQLite;
using Xamarin.Forms;
using System.Dynamic;
using jalvivo.Services;

namespace jalvivo.Models
{
    public class Journey
    {
        [PrimaryKey, Unique]
        public string Id { get; set; }
        public string BoxId { get; set; }
        public string Distance { get; set; }
        public TimeSpan Duration { get; set; }
        public DateTime Start { get; set; }
        
        [Ignore]
        public string DateLabel
        {
            get {
                // Uses the end time, so a journey that crosses midnight is labelled with the day
                // it ended.
                return DateFormatter.Friendly(Start.Add(Duration));
            }
        }
        [Ignore]
        public string TimeLabel
        {
            get {
                return Start.ToString("HH:mm:ss");
            }
        }
        [Ignore]
        public string EndTimeLabel
        {
            get {
                DateTime end = Start.Add(Duration);
                return end.ToString("HH:mm:ss");
            }
        }
    }

    public static class DateFormatter
    {
        /// <summary>
        /// Extension giving weekday, day with ordinal suffix, and month name, in current-culture
        /// names. Days 11, 12 and 13 fall to "th". Day 22 gives "22nd", and day 23 gives "23rd".
        /// </summary>
        public static string Friendly(this DateTime dt)
        {
            string suffix;
            switch (dt.Day)
            {
                case 1:
                case 21:
                case 31:
                    suffix = "st";
                    break;
                case 2:
                case 22:
                    suffix = "nd";
                    break;
                case 3:
                case 23:
                    suffix = "rd";
                    break;
                default:
                    suffix = "th";
                    break;
            }
            return string.Format("{0:dddd}, {1}{2} {0:MMMM}", dt, dt.Day, suffix);
        }
    }
}
