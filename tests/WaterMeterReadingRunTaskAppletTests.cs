/*
 * Tests the water meter reading task page against a SQLite file that is built fresh for each test
 * from Route.sql and EventHandler.sql, plus three routes and two event handlers. Each test opens
 * the applet through Open. It then posts form values under "t_" control ids and raises handlers
 * through Raise, which captures the client commands those handlers queue in m_Commands. Finally it
 * checks form values, control attributes, commands, or the XML the applet produces as TaskConfig.
 * xUnit creates a new instance per test, so the constructor and Dispose give each test its own
 * database file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Xml.Serialization;
using Mono.Data.Sqlite;
using Welririx.Core;
using Welririx.MeterManagement.Water;
using Welririx.UI.Web.Controls;
using Xunit;

/// <summary>
/// Drives the task page as the host does, on a SQLite database made from Route.sql and EventHandler.sql.
/// </summary>
public class WaterMeterReadingRunTaskAppletTests : IDisposable
{
    /// <summary>
    /// A saved task with route key 5 in cycle C1, compare options 1 and 3 (PreviousReading and
    /// AverageConsumption in the grid), imported routes off, 30 billing days and formula key 7,
    /// which is "High usage" in the seed data. Tests make variants of it by plain string
    /// replacement.
    /// </summary>
    private const string m_SAVED = "<WaterMeterReadingsBatchConfig><routeKey>5</routeKey><MeterReadingCycle>C1</MeterReadingCycle>"
        + "<comparisonOptions><ReadingReviewComparisonOptions>PreviousReading</ReadingReviewComparisonOptions>"
        + "<ReadingReviewComparisonOptions>AverageConsumption</ReadingReviewComparisonOptions></comparisonOptions>"
        + "<UseRoutesImportedLast24Hrs>false</UseRoutesImportedLast24Hrs><BillingCycleDays>30</BillingCycleDays>"
        + "<FormulaEventHandlerKey>7</FormulaEventHandlerKey></WaterMeterReadingsBatchConfig>";
    /// <summary>
    /// GetTempFileName creates an empty file with a unique name, which SQLite then opens as the
    /// database; Dispose deletes it.
    /// </summary>
    private readonly string m_sDatabase = Path.GetTempFileName();
    private readonly User m_User;
    private WaterMeterReadingRunTaskApplet m_Applet;
    /// <summary>
    /// Replaced on every Raise, so it holds only the commands from the most recent event.
    /// </summary>
    private List<string> m_Commands;

    public WaterMeterReadingRunTaskAppletTests()
    {
        string folder = AppDomain.CurrentDomain.BaseDirectory;
        using (SqliteConnection connection = new SqliteConnection("Data Source=" + m_sDatabase))
        {
            connection.Open();
            // Seeds routes 4 and 5 in cycle C1 and route 9 in C2, so a cycle change shows whether
            // routes from other cycles are left out of the dropdown.
            new SqliteCommand(File.ReadAllText(Path.Combine(folder, "Route.sql")) + File.ReadAllText(Path.Combine(folder, "EventHandler.sql"))
                + "INSERT INTO Route VALUES (4, 'R-01', 'C1'), (5, 'R-02', 'C1'), (9, 'R-09', 'C2');"
                + "INSERT INTO EventHandler VALUES (7, 'High usage'), (8, 'Leak check');", connection).ExecuteNonQuery();
        }
        // The User gets the database path only after the seeding connection is disposed.
        m_User = new User(m_sDatabase);
    }

    public void Dispose() { File.Delete(m_sDatabase); }

    /// <summary>
    /// An empty p_sSaved opens a new task. The config is set before LoadPage, so the page loads
    /// from the saved values and not from defaults.
    /// </summary>
    private void Open(string p_sSaved = "")
    {
        m_Applet = new WaterMeterReadingRunTaskApplet { CurrentUser = m_User };
        // The prefix "t" matches the "t_" that Form, Post and Attribute put in front of every
        // control id.
        m_Applet.InitViewEx(1, "t", "");
        m_Applet.TaskConfig = p_sSaved;
        Control view;
        Assert.True(Raise(() => m_Applet.LoadPage(out view)).IsSuccess);
    }

    private Result Raise(Func<Result> p_Event)
    {
        Result result = p_Event();
        m_Commands = m_Applet.Page.RunCommands().Select(command => command.ToString()).ToList();
        return result;
    }

    private object Form(string p_sId) { return m_Applet.ControlValues["t_" + p_sId]; }

    private void Post(string p_sId, object p_Value) { m_Applet.ControlValues["t_" + p_sId] = p_Value; }

    private object Attribute(string p_sId, string p_sAttribute) { return m_Applet.ControlAttributes["t_" + p_sId + "." + p_sAttribute]; }

    private GridState Grid { get { return (GridState)Form("grdCompareOptions"); } }

    /// <summary>
    /// Column 0 of a compare option row is its number, so selecting rows 1 and 3 gives { 1, 3 }.
    /// </summary>
    private IEnumerable<int> Selected { get { return Grid.SelectedRows.Select(row => Converter.CastToInt(row.Data[0])); } }

    /// <summary>
    /// Posting "All" as the route should be saved as routeKey 0, and the formula is posted by name,
    /// which saving maps to key 7.
    /// </summary>
    private void FillIn()
    {
        Post("ebCycle", "C1");
        Post("ddlRoute", "All");
        Post("ebDays", "30");
        Post("ebformulaName", "High usage");
        Grid.Select(new[] { 1, 3 });
    }

    /// <summary>
    /// Reading TaskConfig reflects the form as currently posted, not only what Open was given.
    /// </summary>
    private WaterMeterReadingsBatchConfig Saved()
    {
        return (WaterMeterReadingsBatchConfig)new XmlSerializer(typeof(WaterMeterReadingsBatchConfig)).Deserialize(new StringReader(m_Applet.TaskConfig));
    }

    private void ToggleImportedRoutes(bool p_bUse)
    {
        Post("cbUseRoutesImported24Hrs", p_bUse);
        Assert.True(Raise(m_Applet.OnChangeUseImportedRoutes).IsSuccess);
    }

    [Fact]
    public void NewTaskListsTheCompareOptionsWithNothingFilledIn()
    {
        Open();
        Assert.Equal(new[] { "1 PreviousReading", "2 SamePeriodLastYear", "3 AverageConsumption" },
            Grid.Rows.Select(row => string.Join(" ", row.Data.ItemArray)));
        Assert.Empty(Selected);
        Assert.Equal("", Form("ebCycle"));
        Assert.Equal("", Form("ebformulaName"));
        // Billing days start as the string "0", not empty like the other boxes.
        Assert.Equal("0", Form("ebDays"));
    }

    [Fact]
    public void SavedTaskOpensOnItsValues()
    {
        Open(m_SAVED);
        Assert.Equal("C1", Form("ebCycle"));
        Assert.Equal("30", Form("ebDays"));
        Assert.Equal("High usage", Form("ebformulaName"));
        // The route dropdown holds the route key as a string.
        Assert.Equal("5", Form("ddlRoute"));
        Assert.Equal(false, Form("cbUseRoutesImported24Hrs"));
        Assert.Equal(true, Attribute("ebCycle", "Enabled"));
        Assert.Equal(new[] { 1, 3 }, Selected);
    }

    [Fact]
    public void SavedTaskSelectsAllForARouteOutsideItsCycleAndDisablesControlsForImportedRoutes()
    {
        // Route 9 belongs to cycle C2 while the saved cycle is C1, so the dropdown falls back to
        // "0". The true flag also disables the four inputs.
        Open(m_SAVED.Replace("<routeKey>5", "<routeKey>9").Replace(">false<", ">true<"));
        Assert.Equal("0", Form("ddlRoute"));
        Assert.Equal(true, Form("cbUseRoutesImported24Hrs"));
        Assert.Equal(new object[] { false, false, false, false },
            new[] { "ebCycle", "ddlRoute", "ebDays", "ebformulaName" }.Select(id => Attribute(id, "Enabled")));
    }

    [Fact]
    public void ChangingTheCycleRefillsTheRoutes()
    {
        Open();
        Post("ebCycle", "C1");
        Assert.True(Raise(m_Applet.OnChangeCycle).IsSuccess);
        // The expected order is clear, an "All" entry, the C1 routes in key order 4 then 5, select
        // "All", then focus. Route 9 of C2 is absent.
        Assert.Equal(new[] { "CmdClearDropDownBox(t_ddlRoute)", "CmdAddDropDownSelection(t_ddlRoute, All, All)",
            "CmdAddDropDownSelection(t_ddlRoute, R-01, 4)", "CmdAddDropDownSelection(t_ddlRoute, R-02, 5)",
            "CmdSetDropDownBoxSelectedValue(t_ddlRoute, All)", "CmdSetFocus(t_ddlRoute)" }, m_Commands);
        Assert.Equal("All", Form("ddlRoute"));

        // An empty cycle queues no commands, so the route list keeps what it had.
        Post("ebCycle", "");
        Raise(m_Applet.OnChangeCycle);
        Assert.Empty(m_Commands);
    }

    [Fact]
    public void CyclePickedInTheSearchWindowFillsTheCycleAndRoutes()
    {
        Open(m_SAVED);
        Raise(m_Applet.OnCyclePopUp);
        Assert.Equal("GenericSearchWindow", m_Applet.OpenedWindow);
        System.Data.DataTable cycles = new System.Data.DataTable();
        cycles.Columns.Add("Code");
        cycles.Rows.Add("C2");
        GridState choice = new GridState(cycles);
        choice.Select(new[] { "C2" });
        // Closing the search window with C2 selected sets the cycle and reloads the routes, so
        // R-09 now appears.
        Raise(() => m_Applet.CloseWindow(choice));
        Assert.Equal("C2", Form("ebCycle"));
        Assert.Contains("CmdAddDropDownSelection(t_ddlRoute, R-09, 9)", m_Commands);

        // Picking the cycle already shown, or closing with no choice, queues nothing and leaves
        // the cycle as it was.
        Raise(m_Applet.OnCyclePopUp);
        Raise(() => m_Applet.CloseWindow(choice));
        Assert.Empty(m_Commands);
        Raise(m_Applet.OnCyclePopUp);
        Raise(() => m_Applet.CloseWindow());
        Assert.Empty(m_Commands);
        Assert.Equal("C2", Form("ebCycle"));
    }

    [Fact]
    public void ImportedRoutesDisableTheCycleRouteDaysAndFormula()
    {
        Open();
        ToggleImportedRoutes(true);
        Assert.All(new[] { "ebCycle", "ddlRoute", "ebDays", "ebformulaName" }, id => Assert.Equal(false, Attribute(id, "Enabled")));
        // Imported routes also lift the requirement to enter a cycle, which is why validation
        // passes without one in a later test.
        Assert.Equal(false, Attribute("ebCycle", "Required"));
        ToggleImportedRoutes(false);
        Assert.All(new[] { "ebCycle", "ddlRoute", "ebDays", "ebformulaName" }, id => Assert.Equal(true, Attribute(id, "Enabled")));
        Assert.Equal(true, Attribute("ebCycle", "Required"));
    }

    [Fact]
    public void FormulaPopupOpensOnTheCurrentFormulaAndShowsTheChosenOne()
    {
        Open();
        Raise(m_Applet.OnAddFormula);
        Assert.Equal("Welririx.EventMaintenance.FormulaPopupApplet", m_Applet.OpenedWindow);
        // Parameters 2 to 4 are the current formula key (0 on a new task), 0 and the window title.
        // After choosing key 8, reopening passes 8.
        Assert.Equal(new object[] { 0, 0, "Select a formula" }, m_Applet.OpenedParms.Skip(2).Take(3));
        Raise(() => m_Applet.CloseWindow(8, "Leak check"));
        Assert.Equal("Leak check", Form("ebformulaName"));

        Raise(m_Applet.OnAddFormula);
        Assert.Equal(new object[] { 8, 0, "Select a formula" }, m_Applet.OpenedParms.Skip(2).Take(3));
    }

    [Fact]
    public void ValidateAsksForACompareOption()
    {
        Open();
        Post("ebCycle", "C1");
        // The cycle is filled, so the only missing input is a compare option, and the result is an
        // Alert rather than a plain failure.
        Result result = m_Applet.OnValidate();
        Assert.Equal(ResultSeverity.Alert, result.Severity);
        Assert.Equal("Choose one or more Options to Compare.", result.Message);
        Grid.Select(new[] { 2 });
        Assert.True(m_Applet.OnValidate().IsSuccess);
    }

    [Fact]
    public void EmptyCycleFailsValidationUntilImportedRoutesAreTicked()
    {
        Open();
        Grid.Select(new[] { 1 });
        // A compare option is chosen but the cycle is empty; ticking imported routes then makes
        // the same form valid.
        Assert.False(m_Applet.OnValidate().IsSuccess);
        ToggleImportedRoutes(true);
        Assert.True(m_Applet.OnValidate().IsSuccess);
    }

    [Fact]
    public void SaveStoresTheFormAndReopensToTheSameXml()
    {
        Open();
        FillIn();
        WaterMeterReadingsBatchConfig config = Saved();
        // The "All" route is stored as key 0.
        Assert.Equal(0, config.routeKey);
        Assert.Equal("C1", config.MeterReadingCycle);
        Assert.Equal(30, config.BillingCycleDays);
        Assert.Equal(7, config.FormulaEventHandlerKey);
        Assert.False(config.UseRoutesImportedLast24Hrs);
        Assert.Equal(new[] { 1, 3 }, config.comparisonOptions.Select(option => (int)option));

        // Changing the route to 5 and reopening must give back identical XML, so loading and
        // saving lose nothing.
        Post("ddlRoute", "5");
        string xml = m_Applet.TaskConfig;
        Open(xml);
        Assert.Equal(xml, m_Applet.TaskConfig);
    }

    [Fact]
    public void SaveWithImportedRoutesStoresTheFixedValues()
    {
        Open();
        FillIn();
        ToggleImportedRoutes(true);
        WaterMeterReadingsBatchConfig config = Saved();
        // With imported routes ticked, the typed values are ignored and fixed ones are stored:
        // route 1, empty cycle, formula 1, 0 days.
        Assert.Equal(new object[] { 1, "", 1, 0, true },
            new object[] { config.routeKey, config.MeterReadingCycle, config.FormulaEventHandlerKey, config.BillingCycleDays, config.UseRoutesImportedLast24Hrs });
    }

    [Fact]
    public void UnknownFormulaNameIsStoredAsKeyZero()
    {
        Open();
        FillIn();
        Post("ebformulaName", "No such formula");
        // A formula name with no matching event handler is saved as key 0 instead of failing.
        Assert.Equal(0, Saved().FormulaEventHandlerKey);
    }

    [Fact]
    public void ConditionIsTheFormsConfiguration()
    {
        Open(m_SAVED);
        Post("ebDays", "45");
        object condition;
        // The condition reflects the posted 45 days rather than the saved 30, while the untouched
        // route 5 is kept.
        Assert.True(m_Applet.GetCondition(1, out condition).IsSuccess);
        WaterMeterReadingsBatchConfig config = (WaterMeterReadingsBatchConfig)condition;
        Assert.Equal(45, config.BillingCycleDays);
        Assert.Equal(5, config.routeKey);
    }

    [Fact]
    public void CloseClearsTheTaskState()
    {
        Open(m_SAVED);
        m_Applet.Close();
        // Close removes the "taskConfig" session entry and empties TaskConfig.
        Assert.False(m_User.Session.ContainsKey("taskConfig"));
        Assert.Equal("", m_Applet.TaskConfig);
    }
}
