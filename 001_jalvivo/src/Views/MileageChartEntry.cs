/*
 * Holds one day's mileage figures for a chart and derives the stacked-series values from
 * TotalMiles and QuotaUsed, so that at most one of the two difference series is nonzero for any
 * entry.
 */
using System;

namespace jalvivo.Views
{
    public class MileageChartEntry
    {
        public DateTime Date { get; set; }
        public string DateString { get; set; }
        public double TotalMiles { get; set; }
        public double QuotaUsed { get; set; }

        public double MilesToday { get; set; }

        public string Month { get; set; }

        public double StackedQuotaUsed
        {
            get 
            {
                // Example: QuotaUsed 120 and TotalMiles 100 give 20. An equal or smaller quota
                // gives 0.
                if (this.QuotaUsed > this.TotalMiles)
                    return this.QuotaUsed - this.TotalMiles;
                else
                    return 0;
            }
        }

        public double StackedMileageTotal
        {
            get 
            {
                return TotalMiles;
            }
        }

        public double StackedMileageOverageTotal
        {
            get
            {
                // Example: QuotaUsed 80 and TotalMiles 100 give 20. This mirrors StackedQuotaUsed,
                // and equal values give 0.
                if (this.QuotaUsed < this.TotalMiles)
                    return this.TotalMiles - this.QuotaUsed;
                else
                    return 0;
            }
        }
    }
}
