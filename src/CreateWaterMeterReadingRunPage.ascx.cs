using System;

namespace Welririx.MeterManagement.Water
{
    /// <summary>
    /// Summary description for CreateWaterMeterReadingRunPage.
    /// </summary>
    public class CreateWaterMeterReadingRunPage : System.Web.UI.UserControl
    {
        #region Page Load
        /// <summary>
        /// Handles the Page_Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void Page_Load(object sender, System.EventArgs e) { }
        #endregion
    }
}
