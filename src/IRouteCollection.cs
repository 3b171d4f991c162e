using System.Collections;
using Welririx.Core;
using Welririx.Core.Data;

namespace Welririx.MeterManagement.Water
{
    /// <summary>
    /// The routes of a reading cycle.
    /// </summary>
    public interface IRouteCollection : IEnumerable
    {
        /// <summary>
        /// The reading cycle whose routes are loaded.
        /// </summary>
        string ReadingCycle { get; set; }
        /// <summary>
        /// Sets the order the routes are loaded in.
        /// </summary>
        void SetOrderBy(string p_sColumn, OrderByDirection p_Direction);
        /// <summary>
        /// Loads the routes of the reading cycle.
        /// </summary>
        Result Load();
    }
}
