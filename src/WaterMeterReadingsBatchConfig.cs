using System.Collections.Generic;

namespace Welririx.MeterManagement.Water
{
    /// <summary>
    /// The configuration of a water meter reading run task, stored as XML by the scheduler.
    /// </summary>
    public class WaterMeterReadingsBatchConfig
    {
        /// <summary>
        /// The key of the route to read; 0 reads all routes of the cycle.
        /// </summary>
        public int routeKey { get; set; }
        /// <summary>
        /// The reading cycle code.
        /// </summary>
        public string MeterReadingCycle { get; set; }
        /// <summary>
        /// What each reading is compared with in reading review.
        /// </summary>
        public List<ReadingReviewComparisonOptions> comparisonOptions { get; set; }
        /// <summary>
        /// Reads the routes imported in the last 24 hours instead of a cycle.
        /// </summary>
        public bool UseRoutesImportedLast24Hrs { get; set; }
        /// <summary>
        /// The number of days in the billing cycle.
        /// </summary>
        public int BillingCycleDays { get; set; }
        /// <summary>
        /// The key of the conditional meter selection formula's event handler.
        /// </summary>
        public int FormulaEventHandlerKey { get; set; }
    }
}
