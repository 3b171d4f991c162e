using System;
using System.Data;
using Welririx.Core;
using Welririx.Core.Business;

namespace Welririx.MeterManagement.Water
{
    /// <summary>
    /// A meter reading route (table Route).
    /// </summary>
    public class Route : BusinessObject, IRoute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Route"/> class.
        /// </summary>
        public Route() : base("Route", "RouteKey") { }

        /// <summary>
        /// The route's code, as shown to the user.
        /// </summary>
        public string RouteId { get { return Converter.CastToString(this["RouteId"]); } }

        /// <summary>
        /// The route's key.
        /// </summary>
        public int RouteKey { get { return Converter.CastToInt(this["RouteKey"]); } }

        /// <summary>
        /// Fills the table with a row for each compare option: its key and its description.
        /// </summary>
        /// <param name="p_Table">The table to fill.</param>
        /// <returns>Member of Success or Failure groups</returns>
        public Result GetReadingReviewCompareOptions(ref DataTable p_Table)
        {
            p_Table.Columns.Add("CompareOptionsKey", typeof(int));
            p_Table.Columns.Add("Description", typeof(string));
            foreach (ReadingReviewComparisonOptions option in Enum.GetValues(typeof(ReadingReviewComparisonOptions)))
            {
                p_Table.Rows.Add((int)option, option.ToString());
            }
            return Result.Success;
        }
    }
}
