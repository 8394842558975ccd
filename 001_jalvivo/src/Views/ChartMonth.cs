using System;

namespace jalvivo.Views
{
    /// <summary>
    /// One month offered by the history pages' month picker: from the 1st of the month to the
    /// 1st of the next.
    /// </summary>
    public class ChartMonth
    {
        public ChartMonth(int month, int year)
        {
            StartDate = new DateTime(year, month, 1);
            EndDate = StartDate.AddMonths(1);
        }

        public DateTime StartDate { get; }
        public DateTime EndDate { get; }
        public string DisplayName => StartDate.ToString("MMMM yyyy");
    }
}
