/*
 * Vehicle record read from JSON and stored as one SQLite row. The raw fields keep the JSON's date
 * strings as they arrive. The calculated properties turn those strings into display text through
 * FormatDate, or into a nullable DateTime through StringToDateTime. Properties marked [Ignore] are
 * left out of the table and worked out again on each read.
 */
using Newtonsoft.Json;
using SQLite;
using System;
using System.Dynamic;

namespace jalvivo.Models
{
    public class DVLAInfo
    {
        /// <summary>
        /// Every instance defaults to key 1, so records that keep the default share a single key
        /// and map to the same row.
        /// </summary>
        [PrimaryKey]
        public int Id { get; set; } = 1;

        [JsonProperty("registrationNumber")]
        public string RegistrationNumber { get; set; }
        [JsonProperty("co2Emissions")]
        public int Co2Emissions { get; set; }
        [JsonProperty("engineCapacity")]
        public int EngineCapacity { get; set; }
        [JsonProperty("markedForExport")]
        public bool MarkedForExport { get; set; }
        [JsonProperty("fuelType")]
        public string FuelType { get; set; }
        [JsonProperty("motStatus")]
        public string MotStatus { get; set; }
        [JsonProperty("revenueWeight")]
        public int RevenueWeight { get; set; }
        [JsonProperty("colour")]
        public string Colour { get; set; }
        [JsonProperty("make")]
        public string Make { get; set; }
        [JsonProperty("typeApproval")]
        public string TypeApproval { get; set; }
        [JsonProperty("yearOfManufacture")]
        public int YearOfManufacture { get; set; }
        [JsonProperty("taxDueDate")]  //yyyy-mm-dd
        public string TaxDueDate { get; set; }
        [JsonProperty("taxStatus")]
        public string TaxStatus { get; set; }
        [JsonProperty("dateOfLastV5CIssued")]
        public string DateOfLastV5CIssued { get; set; }
        [JsonProperty("motExpiryDate")]
        public string MotExpiryDate { get; set; }  
        [JsonProperty("wheelplan")]
        public string Wheelplan { get; set; }
        [JsonProperty("monthOfFirstRegistration")] 
        public string MonthOfFirstRegistration { get; set; }

        //Calculated properties
        [Ignore]
        public string TaxDueDateString
        {
            get {
                return FormatDate(TaxDueDate, false);
            }
        }
        /// <summary>
        /// Gives "in N days" only while the tax date is still ahead; otherwise it gives the
        /// formatted date.
        /// </summary>
        public string TaxDueDateDaysLeft 
        {
            get {
                return FormatDate(TaxDueDate, true);
            }
        }

        [Ignore]
        public string MOTExpiryDateString
        {
            get {
                return FormatDate(MotExpiryDate, false);
            }
        }
        [Ignore]
        public string MOTExpiryDaysLeftString
        {
            get {
                return FormatDate(MotExpiryDate, true);
            }
        }

        [Ignore]
        public string V5DateString
        {
            get {
                return FormatDate(DateOfLastV5CIssued, false);
            }
        }

        [Ignore]
        public string RegDateString
        {
            get {
                return FormatDate(MonthOfFirstRegistration, false);
            }
        }
        /// <summary>
        /// Missing values become empty gaps: a null Colour gives "YOUR  &lt;year&gt;
        /// &lt;make&gt;.", and the int year shows as 0 when absent.
        /// </summary>
        [Ignore]
        public string VehicleBlurb
        {
            get {
                return String.Format("YOUR {0} {1} {2}.", Colour, YearOfManufacture, Make);
            }
        }

        [Ignore]
        public DateTime? MOTExpiryDateTime
        {
            get {
                return StringToDateTime(MotExpiryDate);
            }
        }

        /// <summary>
        /// Null or empty gives null. Two dash-separated parts are read as year and month, with the
        /// day set to 1. Otherwise the first three parts are year, month and day. A part that is
        /// not numeric makes int.Parse throw. A single part throws on the index of the second part.
        /// </summary>
        private DateTime? StringToDateTime(string date)
        {
            if (String.IsNullOrEmpty(date))
                return null;

            string[] dateParts = date.Split('-');
            if (dateParts.Length == 2) //Month & Year
                return new DateTime(int.Parse(dateParts[0]), int.Parse(dateParts[1]), 1);
            else
                return new DateTime(int.Parse(dateParts[0]), int.Parse(dateParts[1]), int.Parse(dateParts[2]));
        }

        /// <summary>
        /// Empty input gives "". A year-month value returns the month name and year at once, so
        /// includeDaysLeft has no effect on it. A full date is compared with the current local
        /// time.
        /// </summary>
        private string FormatDate(string date, bool includeDaysLeft)
        {
            if (String.IsNullOrEmpty(date))
                return "";
            string[] dateParts = date.Split('-');
            DateTime localDate;
            if (dateParts.Length == 2) //Month & Year
            {
                localDate = new DateTime(int.Parse(dateParts[0]), int.Parse(dateParts[1]), 1);
                
                return localDate.ToString("MMMM yyyy");
            }
            else
                localDate = new DateTime(int.Parse(dateParts[0]), int.Parse(dateParts[1]), int.Parse(dateParts[2]));
            // localDate is midnight, so a date equal to today already counts as past and falls to
            // the plain formatted date.
            if (localDate > DateTime.Now)
            {
                // The days are rounded, not truncated. For example, 10.6 days ahead gives 11, and
                // 10.4 gives 10.
                var daysLeft = Math.Round((localDate - DateTime.Now).TotalDays);
                var stringDate = localDate.ToString("d MMM yyyy");
                if (includeDaysLeft)
                    return string.Format("in {1} days",stringDate, daysLeft);
                else
                    return stringDate;
            }
            else
                return localDate.ToString("d MMM yyyy");
        }
    }
}
