namespace Welririx.MeterManagement.Water
{
    /// <summary>
    /// What a reading is compared with in reading review.
    /// </summary>
    public enum ReadingReviewComparisonOptions
    {
        /// <summary>
        /// The previous reading of the meter.
        /// </summary>
        PreviousReading = 1,
        /// <summary>
        /// The reading of the same period last year.
        /// </summary>
        SamePeriodLastYear = 2,
        /// <summary>
        /// The meter's average consumption.
        /// </summary>
        AverageConsumption = 3
    }
}
