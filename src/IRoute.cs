using System.Data;
using Welririx.Core;

namespace Welririx.MeterManagement.Water
{
    /// <summary>
    /// A meter reading route.
    /// </summary>
    public interface IRoute
    {
        /// <summary>
        /// The route's code, as shown to the user.
        /// </summary>
        string RouteId { get; }
        /// <summary>
        /// The route's key.
        /// </summary>
        int RouteKey { get; }
        /// <summary>
        /// Fills the table with the reading review compare options.
        /// </summary>
        Result GetReadingReviewCompareOptions(ref DataTable p_Table);
    }
}
