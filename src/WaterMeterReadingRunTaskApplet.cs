using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml.Serialization;

using Welririx.Core;
using Welririx.Core.BatchProcessing;
using Welririx.Core.Data;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web;
using Welririx.UI.Web.Events;

namespace Welririx.MeterManagement.Water
{
    /// <summary>
    /// Summary description for WaterMeterReadingRunTaskApplet.
    /// </summary>
    public class WaterMeterReadingRunTaskApplet : ContainedVisualApplet, ICalendarBasedTaskApplet
    {
        #region CONSTANTS
        private const string COMPARE_GRIDNAME = "grdCompareOptions";
        #endregion

        #region ResultCodes

        /// <summary>
        /// Result codes as returned from methods within this class.
        /// </summary>
        public struct ResultCodesApplet
        {
            /// <summary>
            /// The comp list is null.
            /// </summary>
            public const long NULLCompList = 0;
            /// <summary>
            /// The object is null.
            /// </summary>
            public const long NULLObject = 1;
            /// <summary>
            /// Something failed during an operation.
            /// </summary>
            public const long FAILEDOperation = 2;
            /// <summary>
            /// Control not found.
            /// </summary>
            public const long NOTFOUNDControl = 3;
            /// <summary>
            /// Unable to read resource.
            /// </summary>
            public const long UNABLEToReadResource = 4;
        }
        #endregion

        #region State State Value

        // Private members
        private const string m_SVSHOWDATEFIELDS = "ShowDateFields";
        private const string m_SVREQUIREDATEFIELDS = "RequireDateFields";
        private const string m_USEIMPORTEDROUTES = "cbUseRoutesImported24Hrs";
        private const string m_CYCLE = "ebCycle";
        private const string m_ROUTE = "ddlRoute";
        private const string m_FORMULA = "ebformulaName";
        private const string m_DAYS = "ebDays";
        #endregion

        #region CleanUp State Settings
        protected override void CleanUpStateSettings()
        {
            // Removes the per-task state so a later task does not pick up this configuration.
            ClearStateValue("taskConfig");
            ClearStateValue(m_SVSHOWDATEFIELDS);
            ClearStateValue(m_SVREQUIREDATEFIELDS);
            base.CleanUpStateSettings();
        }
        #endregion

        #region PageUrl
        /// <summary>
        /// Resolves the page under the base path; it must stay the same file name that
        /// TaskConfigPageName returns.
        /// </summary>
        protected override string PageUrl { get { return (base.PagePath + "/CreateWaterMeterReadingRunPage.ascx"); } }

        #endregion

        #region InitView
        public Result InitViewEx(object p_Key, string p_Id, string p_sConfig)
        {
            // Passes task key 1 when the caller gives none.
            return InitViewEx(p_Key, p_Id, p_sConfig, 1);
        }

        /// <summary>
        /// Inits the view.
        /// </summary>
        /// <param name="p_Key">The p_ key.</param>
        /// <param name="p_Id">The p_ id.</param>
        /// <param name="p_sConfig">The p_s config.</param>
        /// <param name="taskKey">The task key.</param>
        /// <returns></returns>
        public Result InitViewEx(object p_Key, string p_Id, string p_sConfig, int taskKey)
        {
            return (InitViewEx(p_Key, p_Id, p_sConfig, taskKey, null, true, true));
        }

        #endregion InitView

        #region SetDefaultValues
        /// <summary>
        /// Sets the default values.
        /// </summary>
        /// <returns>Member of Success or Failure groups</returns>
        protected override Result SetDefaultValues()
        {
            Result result = Result.Success;
            result = base.SetDefaultValues();

            // Creates new task config
            WaterMeterReadingsBatchConfig oTaskConfig = new WaterMeterReadingsBatchConfig();
            // Stores an empty configuration first. The TaskConfig setter may replace it, and
            // InitialLoad reads whatever is in state when it fills the controls.
            SaveStateValue("taskConfig", oTaskConfig);
            // Adds Route component
            IRoute oRoute = (IRoute)NewComponent(
                "Welririx.MeterManagement.Water.Route", CurrentUser);

            // Checks if route component is valid
            if (oRoute != null)
            {
                //Adds Route component
                CompList.Add(oRoute, "Route");
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLObject, ResultSeverity.Error, "Failed to create objects in InitialLoad().");
            }
            return result;
        }

        #endregion

        #region InitialLoad

        /// <summary>
        /// Initializes the UI.
        /// </summary>
        /// <returns>Member of Success or Failure groups</returns>
        protected override Result InitialLoad()
        {
            // Set up return value
            Result result = Result.Success;

            // Makes base call
            result = base.InitialLoad();

            //Populating grdCompareOptions grid
            result += PopulateCompareOptionsDropDown();

            //Set control values from the task configuration
            result += SetControlValues();
            return result;
        }
        #endregion

        #region OnClickPopup
        /// <summary>
        /// Opens the cycle search window.
        /// </summary>
        /// <returns></returns>
        public Result OnCyclePopUp()
        {
            Result result = Result.Success;

            result += OpenGenericSearchWindow(new EventDelegate(OnCyclePopUpClose), true, true);

            return result;
        }

        #endregion

        #region Close popup

        /// <summary>
        /// Called when [cycle pop up close].
        /// </summary>
        /// <param name="p_parms">The p_parms.</param>
        /// <returns></returns>
        public Result OnCyclePopUpClose(params object[] p_parms)
        {
            Result result = Result.Success;

            // The popup may close with a plain string when the grid was not used. Only a GridState
            // carries a selected cycle.
            if (p_parms.Length > 0)
            {
                //if user did not mess with the grid, this will be a string
                if (p_parms[0] is GridState)
                {
                    //if user used the grid, this will be a GridState object
                    GridState gridState = (Welririx.UI.Web.Controls.GridState)p_parms[0];

                    if (gridState != null)
                    {
                        //Get the cycle code from the Inquiry
                        string cycleCode = Converter.CastToString(gridState.SelectedRows[0].Cells.GetByInternalColumnID("Code").Value);

                        object currCycle = base.GetControlValueContaining(m_CYCLE);

                        if (currCycle != null)
                        {
                            string control = Converter.CastToString(currCycle);

                            //populate route dropdown only if user selected a different cycle
                            if (cycleCode.ToUpper() != control.ToUpper())
                            {
                                //Set cycle drop down to the selected cycle and populate the route drop down

                                result += SetControlValueContaining(m_CYCLE, cycleCode);
                                result += PopulateRouteDropDown(cycleCode);
                            }
                        }
                    }
                }
            }
            return result;
        }

        #endregion

        #region OnChangeCycle

        /// <summary>
        /// Called when [change cycle].
        /// </summary>
        /// <returns></returns>
        public Result OnChangeCycle()
        {
            Result result = Result.Success;

            //Get the cycle code from the cycle control at the applet page
            object objCycle = base.GetControlValueContaining(m_CYCLE);

            if (objCycle != null)
            {
                string cycle = Converter.CastToString(objCycle);
                // A blank cycle leaves the route list unchanged instead of clearing it.
                if (cycle.Length > 0)
                {					//If cycle is not blank, populate the route drop down
                    result += PopulateRouteDropDown(cycle);
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error, "Cycle control not found in OnChangeCycle");
            }

            return result;
        }

        #endregion

        #region GetCondition

        /// <summary>
        /// Gets the condition.
        /// </summary>
        /// <param name="scheduleKey">The schedule key.</param>
        /// <param name="condition">The condition.</param>
        /// <returns></returns>
        public Result GetCondition(int scheduleKey, out object condition)
        {
            Result result = Result.Success;
            condition = null;

            // GetTaskConfiguration writes into this state object in place, so the condition
            // returned is the same instance held in state.
            WaterMeterReadingsBatchConfig taskConfig = (WaterMeterReadingsBatchConfig)GetStateValue("taskConfig");

            // Extract values from controls
            result = GetTaskConfiguration(taskConfig);

            if (result.IsSuccess)
            {
                condition = taskConfig;
            }
            return result;
        }

        #endregion

        #region Handle checkbox 'Use latest routes imported' check change

        /// <summary>
        /// Called when [change use last route imported].
        /// </summary>
        /// <returns></returns>
        public Result OnChangeUseImportedRoutes()
        {
            Result result = Result.Success;

            CheckBox chkUseRouteImported = (CheckBox)FindControl(m_USEIMPORTEDROUTES);
            bool useImportedRoutes = false;
            if (chkUseRouteImported != null)
            {
                useImportedRoutes = chkUseRouteImported.Checked;
            }
            else
            {
                // Falls back to the posted value when the checkbox is not in the control tree, for
                // example during a callback.
                useImportedRoutes = (bool)GetControlValueContaining(m_USEIMPORTEDROUTES);
            }
            
            // The cycle, route, days and formula controls only apply when imported routes are not
            // used.
            EnableCycleRouteControls(!useImportedRoutes);

            return result;
        }

        #endregion

        #region helper applet methods

        #region PopulateRouteDropDown

        /// <summary>
        /// Populates the route drop down.
        /// </summary>
        /// <param name="p_sCycleCode">The p_s cycle code.</param>
        /// <returns></returns>
        private Result PopulateRouteDropDown(string p_sCycleCode)
        {
            Result result = Result.Success;

            //Initialize a collection
            IRouteCollection oRouteList = NewComponent(
                "Welririx.MeterManagement.Water.RouteCollection", CurrentUser)
                    as IRouteCollection;

            if (result.IsSuccess)
            {
                //check if the collection is not null and if it is not empty
                if (oRouteList != null)
                {
                    // Add user criteria
                    oRouteList.ReadingCycle = p_sCycleCode;
                    oRouteList.SetOrderBy("RouteId", OrderByDirection.Ascending);
                    // Do load of collection
                    result += oRouteList.Load();
                }
                else
                {
                    result += new Result(this, 100, ResultSeverity.Error, "Null object reference in PopulateRouteDropDown().");
                }
            }

            // Client commands are sent only when routes were loaded. If there is no data, the
            // previous options stay in the drop-down.
            if ((result.IsSuccess) && !result.IsNoDataFound)
            {
                // Clears the list first so the routes from the earlier cycle are not kept.
                Page.AddCommand(new CmdClearDropDownBox(GetDecoratedName(m_ROUTE)));

                Page.AddCommand(new CmdAddDropDownSelection(
                    GetDecoratedName(m_ROUTE), "All", "All"));

                foreach (IRoute oRoute in oRouteList)
                {
                    Page.AddCommand(new CmdAddDropDownSelection(GetDecoratedName(m_ROUTE),
                        oRoute.RouteId, Converter.CastToString(oRoute.RouteKey)));
                }
                //Pre-Select the first item in the list
                Page.AddCommand(new CmdSetDropDownBoxSelectedValue(GetDecoratedName(m_ROUTE), "All"));

                //Set focus to dropdown box
                result += Page.AddCommand(new CmdSetFocus(GetDecoratedName(m_ROUTE)));
            }


            return result;
        }

        /// <summary>
        /// Server-side overload used when restoring a saved configuration. It builds items directly
        /// on the control and selects the saved route key, or "All" (value 0) when that key is not
        /// in the cycle. For example, a saved key of 57 that is absent selects "0".
        /// </summary>
        private Result PopulateRouteDropDown(string p_sCycleCode, int routeKey)
        {
            Result result = Result.Success;

            //Initialize a collection
            IRouteCollection oRouteList = NewComponent(
                "Welririx.MeterManagement.Water.RouteCollection", CurrentUser)
                    as IRouteCollection;
            // This default selects the "All" item when the saved route key is not found.
            string sSelectedValue = "0";

            DropDownBox dropDown = (DropDownBox)FindControl(m_ROUTE);
            if (result.IsSuccess)
            {
                //check if the collection is not null and if it is not empty
                if (oRouteList != null)
                {
                    // Add user criteria
                    oRouteList.ReadingCycle = p_sCycleCode;
                    oRouteList.SetOrderBy("RouteId", OrderByDirection.Ascending);
                    // Do load of collection
                    result += oRouteList.Load();
                }
                else
                {
                    result += new Result(this, 100, ResultSeverity.Error, "Null object reference in PopulateRouteDropDown().");
                }
            }

            if ((result.IsSuccess) && !result.IsNoDataFound && dropDown!=null)
            {
                DropDownItem ddItem = new DropDownItem("All", "0", "");
                dropDown.AddItem(ddItem);

                foreach (IRoute oRoute in oRouteList)
                {
                    if (oRoute.RouteKey == routeKey)
                    {
                        sSelectedValue = oRoute.RouteKey.ToString();
                    }
                    ddItem = new DropDownItem(oRoute.RouteId, oRoute.RouteKey.ToString(), "");
                    dropDown.AddItem(ddItem);
                }

                //populate selected item in the list
                dropDown.SelectedItem = sSelectedValue;
            }
            return result;
        }
        #endregion

        #region PopulateCompareOptionsDropDown

        private Result PopulateCompareOptionsDropDown()
        {
            Result result = Result.Success;
            Grid cmpGrid = (Grid)FindControl(COMPARE_GRIDNAME);
            if (cmpGrid != null)
            {
                DataTable dt = new DataTable();
                IRoute route = (IRoute)CompList.GetByID("Route");
                if (route != null)
                {
                    result += route.GetReadingReviewCompareOptions(ref dt);
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.NULLObject, ResultSeverity.Error, "Route object is null in PopulteCompareOptionsDropDown");
                }

                if (result.IsSuccess)
                {
                    cmpGrid.AddData(dt);
                }
            }
            return result;
        }
        #endregion

        #region EnableCycleRouteControls
        /// <summary>
        /// Enables the cycle route controls.
        /// </summary>
        /// <param name="enableflag">if set to <c>true</c> [enableflag].</param>
        private void EnableCycleRouteControls(bool enableflag)
        {
            EditBox ebCycle = (EditBox)FindControl(m_CYCLE);
            if (ebCycle != null)
            {
                ebCycle.Enabled = enableflag;
                // The cycle is required only while it is enabled; otherwise validation would fail
                // in imported-routes mode.
                ebCycle.Required = enableflag;
            }
            else
            {
                // Sets the attributes by name when the control object is not available.
                SetControlAttribute(this.GetDecoratedName(m_CYCLE), "Enabled",
                    "enabled", enableflag);
                SetControlAttribute(this.GetDecoratedName(m_CYCLE), "Required",
                    "Required", enableflag);
            }
            DropDownBox ddlRoute = (DropDownBox)FindControl(m_ROUTE);
            if (ddlRoute != null)
                ddlRoute.Enabled = enableflag;
            else
                SetControlAttribute(this.GetDecoratedName(m_ROUTE), "Enabled",
                  "enabled", enableflag);

            EditBox ebDays = (EditBox)FindControl(m_DAYS);
            if (ebDays != null)
                ebDays.Enabled = enableflag;
            else
                SetControlAttribute(this.GetDecoratedName(m_DAYS), "Enabled",
                  "enabled", enableflag);

            EditBox ebFormula = (EditBox)FindControl(m_FORMULA);
            if (ebFormula != null)
                ebFormula.Enabled = enableflag;
            else
                SetControlAttribute(this.GetDecoratedName(m_FORMULA), "Enabled",
                  "enabled", enableflag);
        }
        #endregion

        #region GetHandlerDisplayName
        /// <summary>
        /// Gets the display name of an event handler by its key.
        /// </summary>
        /// <param name="handlerKey">The handler key.</param>
        /// <returns>The display name, or an empty string if not loaded.</returns>
        private string GetHandlerDisplayName(int handlerKey)
        {
            string handlerDisplayName = string.Empty;
            // The result of the as-cast is not null-checked. A failed load returns an empty
            // string.
            IEventHandler eventHandler = NewComponent("Welririx.Core.EventHandler") as IEventHandler;
            eventHandler.HandlerKey = handlerKey;
            Result oResult = eventHandler.LoadByKey();
            if (oResult.IsSuccess)
            {
                handlerDisplayName = eventHandler.HandlerDisplayName;
            }
            return handlerDisplayName;
        }
        #endregion

        #region GetHandlerKey
        /// <summary>
        /// Gets the key of an event handler by its display name.
        /// </summary>
        /// <param name="displayName">The display name.</param>
        /// <returns>The handler key, or 0 if not found.</returns>
        private int GetHandlerKey(string displayName)
        {
            int handlerKey = 0;

            IEventHandlerCollection evCollection = NewComponent("Welririx.Core.EventHandlerCollection") as IEventHandlerCollection;
            DBOperativeCollection operatives = new DBOperativeCollection();
            // Looks up the handler by its exact display name. If names repeat, the first match
            // wins.
            operatives.Add(new IDOperativeByCommonID("Core", "EventHandler.HandlerDisplayName", ComparisonOperator.Equals
                                              , displayName));

            Result codeResult = evCollection.Load(operatives);
            if (codeResult.IsSuccess && evCollection.List.Count > 0)
            {
                handlerKey = evCollection[0].HandlerKey;
            }
            return handlerKey;
        }
        #endregion

        #region SetControlValues
        /// <summary>
        /// Sets the control values from the stored task configuration.
        /// </summary>
        /// <returns></returns>
        private Result SetControlValues()
        {
            Result result = Result.Success;

            WaterMeterReadingsBatchConfig taskConfig = (WaterMeterReadingsBatchConfig)GetStateValue("taskConfig");

            // Set values of controls
            if (taskConfig != null)
            {
                SetControlValueContaining(m_CYCLE, taskConfig.MeterReadingCycle);
                EditBox ebFormula = FindControl(m_FORMULA) as EditBox;
                // Keys of 1 or less are not looked up. Key 1 is what GetTaskConfiguration stores
                // when imported routes are used, so the formula box stays empty in that case.
                if (taskConfig.FormulaEventHandlerKey > 1)
                {
                    ebFormula.Text = GetHandlerDisplayName(taskConfig.FormulaEventHandlerKey);
                }
                SetControlValueContaining(m_DAYS, taskConfig.BillingCycleDays);
                //Set routes dropdown
                PopulateRouteDropDown(taskConfig.MeterReadingCycle, taskConfig.routeKey);

                CheckBox chkUseRoutesImported = (CheckBox)FindControl(m_USEIMPORTEDROUTES);
                if (chkUseRoutesImported != null)
                {
                    chkUseRoutesImported.Checked = taskConfig.UseRoutesImportedLast24Hrs;
                    // Restores the same enabled state that toggling the checkbox would give.
                    EnableCycleRouteControls(!taskConfig.UseRoutesImportedLast24Hrs);
                }
                SetCompareOptions(taskConfig.comparisonOptions);
            }

            return result;
        }
        #endregion

        #region GetTaskConfiguration
        /// <summary>
        /// Fills the task configuration from the control values.
        /// </summary>
        /// <param name="taskConfig">The task configuration.</param>
        /// <returns></returns>
        private Result GetTaskConfiguration(WaterMeterReadingsBatchConfig taskConfig)
        {
            Result result = Result.Success;

            // Extract values from controls
            IRoute oRoute = (IRoute)CompList.GetByID("Route");
            object routeValue = GetControlValueContaining(m_ROUTE);
            object cycleValue = GetControlValueContaining(m_CYCLE);
            // Check if controls are found
            if ((routeValue == null ||
                cycleValue == null))
            {
                result += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error, "Controls are not found in OnClickSearch");
            }
            // Check if route object is present
            if (oRoute == null)
            {
                result += new Result(this, ResultCodesApplet.NULLObject, ResultSeverity.Error, "Route object is null in OnClickSearch");
            }
            if (result.IsSuccess == true)
            {
                // "All" maps to route key 0. That is also the value of the "All" item that the
                // keyed PopulateRouteDropDown overload adds when it restores a saved route.
                if ((string)routeValue == "All")
                    taskConfig.routeKey = 0;
                else
                {
                    // Any other value is the route key that was stored as the drop-down item
                    // value.
                    taskConfig.routeKey = Converter.CastToInt(routeValue);
                }
                taskConfig.MeterReadingCycle = Converter.CastToString(cycleValue);

                taskConfig.comparisonOptions = this.GetCompareOptions();
                // The direct cast assumes the checkbox value comes back as a boxed bool; a null
                // value here would throw.
                taskConfig.UseRoutesImportedLast24Hrs = (bool)GetControlValueContaining(m_USEIMPORTEDROUTES);
                taskConfig.BillingCycleDays = Converter.CastToInt(GetControlValueContaining(m_DAYS));
                // The formula box holds a display name, so it is turned back into a handler key.
                // If no handler matches, the key is 0.
                taskConfig.FormulaEventHandlerKey = GetHandlerKey(Converter.CastToString(GetControlValueContaining(GetDecoratedName(m_FORMULA))));

                //if checkbox 'Use Routes imported in last 24 hrs' is checked, ignore sending other hidden values.
                if (taskConfig.UseRoutesImportedLast24Hrs == true)
                {
                    // When imported routes are used, the cycle, route, formula and days are
                    // replaced with fixed values so hidden control contents are not saved. Route
                    // key 1 and formula key 1 here differ from the 0 used for "All" and for an
                    // unset formula.
                    taskConfig.routeKey = 1;
                    taskConfig.MeterReadingCycle = string.Empty;
                    taskConfig.FormulaEventHandlerKey = 1;
                    taskConfig.BillingCycleDays = 0;
                }
            }
            return result;
        }
        #endregion

        #region GetCompareOptions

        /// <summary>
        /// Gets the compare options.
        /// </summary>
        /// <returns></returns>
        private List<ReadingReviewComparisonOptions> GetCompareOptions()
        {
            List<ReadingReviewComparisonOptions> compareList = new List<ReadingReviewComparisonOptions>();
            GridState gridState = GetControlValueContaining(COMPARE_GRIDNAME) as GridState;
            if (gridState != null)
            {
                foreach (GridState.GridRow gridrow in gridState.SelectedRows)
                {
                    // Each selected row's CompareOptionsKey is parsed as the enum. A value that is
                    // not defined there would throw.
                    compareList.Add((ReadingReviewComparisonOptions)Enum.Parse(typeof(ReadingReviewComparisonOptions), gridrow.Cells.GetByInternalColumnID("CompareOptionsKey").Value.ToString()));
                }
            }
            return compareList;
        }

        #endregion

        #region SetCompareOptions

        /// <summary>
        /// Sets the compare options.
        /// </summary>
        /// <param name="list">The list.</param>
        private void SetCompareOptions(List<ReadingReviewComparisonOptions> list)
        {
            Grid grid = (Grid)FindControl(COMPARE_GRIDNAME);
            ArrayList gridList = new ArrayList();
            // No rows are preselected when the grid has no state or the saved list is null. The
            // command is still sent, with an empty list.
            if (!((grid.State == null) || (list==null)))
            {
                foreach (ReadingReviewComparisonOptions option in list)
                {
                    // Grid rows are matched by the enum's integer value.
                    gridList.Add((int)option);
                }
            }
            Page.AddCommand(new CmdSelectMultipleGridRows(GetDecoratedName(COMPARE_GRIDNAME), gridList, true, false));
        }

        #endregion

        #region OnValidate
        /// <summary>
        /// Validates that at least one compare option is selected.
        /// </summary>
        /// <returns></returns>
        public override Result OnValidate()
        {
            Result result = base.OnValidate();
            GridState gridState = GetControlValueContaining(COMPARE_GRIDNAME) as GridState;
            // The check runs only when the grid posted a state. Without that state, the compare
            // selection is not enforced.
            if ((result.IsSuccess) && (gridState != null))
            {
                //validate that at least one compare option is selected
                if (gridState.SelectedRows.Count == 0)
                {
                    // This replaces the base result with an alert.
                    result = new Result(123131, ResultSeverity.Alert, "Choose one or more Options to Compare.");
                }
            }
            return result;
        }

        #endregion

        #region TaskConfig Properties

        /// <summary>
        /// Accessors and Mutator for the Task Configuration
        /// </summary>
        public string TaskConfig
        {
            get
            {
                XmlSerializer serializer = new XmlSerializer(typeof(WaterMeterReadingsBatchConfig));
                StringBuilder stringToBeReturned = new StringBuilder();
                StringWriter stringWriter = new StringWriter(stringToBeReturned);

                Result results = Result.Success;
                WaterMeterReadingsBatchConfig taskConfig = (WaterMeterReadingsBatchConfig)GetStateValue("taskConfig");
                if (taskConfig != null)
                {
                    // Extract values from controls
                    results = GetTaskConfiguration(taskConfig);

                    // Add to path if no problems found
                    if (results.IsSuccess && !results.IsNoDataFound)
                    {
                        // Serialization happens only after the controls validate. On failure, or
                        // when there is no state, an empty string is returned.
                        serializer.Serialize(stringWriter, taskConfig);
                    }
                }
                return stringToBeReturned.ToString();
            }
            set
            {
                XmlSerializer serializer = new XmlSerializer(typeof(WaterMeterReadingsBatchConfig));
                StringReader stringReader = null;
                WaterMeterReadingsBatchConfig taskConfig = (WaterMeterReadingsBatchConfig)GetStateValue("taskConfig");

                // An empty value keeps the configuration already in state, for example the new one
                // made in SetDefaultValues.
                if (value.Length > 0)
                {
                    stringReader = new StringReader(value);
                    taskConfig = (WaterMeterReadingsBatchConfig)serializer.Deserialize(stringReader);
                }

                SaveStateValue("taskConfig", taskConfig);
            }
        }

        /// <summary>
        /// The page used to set the Task Configuration
        /// </summary>
        public string TaskConfigPageName { get { return "CreateWaterMeterReadingRunPage.ascx"; } }

        #endregion

        #region OnAddFormula

        /// <summary>
        /// Opens the formula popup applet.
        /// </summary>
        /// <returns></returns>
        public Result OnAddFormula()
        {
            EventDelegate EDEvent = new EventDelegate(OnFormulaPopupAppletClose);

            Result result = Result.Success;
            int condFormulaKey = 0;
            string condFormula = NullDefault.StringDefault;
            // An existing formula name is resolved to its key so the popup opens on that formula.
            if (!(String.IsNullOrEmpty((string)base.ControlValues[this.ControlDecorator + m_FORMULA])))
            {
                condFormula = (string)base.ControlValues[this.ControlDecorator + m_FORMULA];
                condFormulaKey = GetHandlerKey(condFormula);
            }

            if (condFormulaKey != 0)
            {
                result = CallChildApplet(
                "Welririx.EventMaintenance.FormulaPopupApplet",
                EDEvent,
                true,//Applet should be not appear to WAM as Titlebar and children controls are shown in WAM view
                "Welririx.MeterManagement.Water.WaterMeterAnalysis",
                "ConditionalMeterSelectionFormula",
                condFormulaKey,//conditional formula eventhandlerKey
                0, //system.DateTime should be sent
                "Select a formula",
                0,
                0,
                0);
            }
            else
            {
                result = CallChildApplet(
                "Welririx.EventMaintenance.FormulaPopupApplet",
                EDEvent,
                true,//Applet should be not appear to WAM as Titlebar and children controls are shown in WAM view
                "Welririx.MeterManagement.Water.WaterMeterAnalysis",
                "ConditionalMeterSelectionFormula",
                0,//conditional formula eventhandlerKey should be null 
                0, //system.DateTime should be sent
                "Select a formula",
                0,
                0,
                0);
            }
            return result;
        }

        public Result OnFormulaPopupAppletClose(params object[] vals)
        {
            Result result = Result.Success;
            // Only a close with two values counts as a choice. The first value is taken as the
            // handler key and shown by its display name.
            if (vals.Length == 2)
            {
                base.SetControlValue(this.ControlDecorator + m_FORMULA, GetHandlerDisplayName((int)vals[0]));
            }
            return result;
        }
        #endregion
        #endregion
    }
}
