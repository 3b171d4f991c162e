using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.MeterManagement.Water
{
    /// <summary>
    /// The routes of a reading cycle.
    /// </summary>
    public class RouteCollection : BusinessCollection<Route>, IRouteCollection
    {
        /// <summary>
        /// The reading cycle whose routes are loaded.
        /// </summary>
        public string ReadingCycle { get; set; }

        /// <summary>
        /// Loads the routes of the reading cycle, in the order set.
        /// </summary>
        /// <returns>Member of Success or Failure groups; no data when the cycle has no routes</returns>
        public Result Load()
        {
            DBOperativeCollection operatives = new DBOperativeCollection();
            operatives.Add(new IDOperativeByCommonID("Water", "Route.ReadingCycle", ComparisonOperator.Equals, ReadingCycle));
            return Load(operatives);
        }
    }
}
