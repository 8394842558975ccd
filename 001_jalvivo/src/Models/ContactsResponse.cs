using System;

namespace jalvivo.Models
{
    /// <summary>
    /// The branch's contact details and call-centre hours. A day whose From is not before its To
    /// is closed.
    /// </summary>
    public class ContactsResponse
    {
        public string BranchName { get; set; }
        public string BranchImageSource { get; set; }
        public string DynamicText { get; set; }
        public string CustomerServicesEmail { get; set; }
        public string CustomerServicesNumber { get; set; }
        public string RenewalsEmail { get; set; }
        public string RenewalsNumber { get; set; }
        public bool AllowRenewalsCalls { get; set; }
        public bool AllowCustomerServiceCalls { get; set; }
        public TimeSpan MondayFrom { get; set; }
        public TimeSpan MondayTo { get; set; }
        public TimeSpan TuesdayFrom { get; set; }
        public TimeSpan TuesdayTo { get; set; }
        public TimeSpan WednesdayFrom { get; set; }
        public TimeSpan WednesdayTo { get; set; }
        public TimeSpan ThursdayFrom { get; set; }
        public TimeSpan ThursdayTo { get; set; }
        public TimeSpan FridayFrom { get; set; }
        public TimeSpan FridayTo { get; set; }
        public TimeSpan SaturdayFrom { get; set; }
        public TimeSpan SaturdayTo { get; set; }
        public TimeSpan SundayFrom { get; set; }
        public TimeSpan SundayTo { get; set; }

        /// <summary>
        /// Opening time of a day of the week (0 is Sunday), e.g. "Monday at 8:00.", or "" when
        /// the call centre is closed that day.
        /// </summary>
        public string GetOpenTime(int dayOfWeek)
        {
            var hours = new[]
            {
                (SundayFrom, SundayTo), (MondayFrom, MondayTo), (TuesdayFrom, TuesdayTo), (WednesdayFrom, WednesdayTo),
                (ThursdayFrom, ThursdayTo), (FridayFrom, FridayTo), (SaturdayFrom, SaturdayTo)
            };
            var (from, to) = hours[dayOfWeek];
            if (from >= to)
                return "";
            return string.Format("{0} at {1}:{2:00}.", (DayOfWeek)dayOfWeek, from.Hours, from.Minutes);
        }
    }
}
