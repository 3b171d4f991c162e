// Stands in for the Welririx web host: it signs a user in on a SQLite database, opens the water
// meter reading run task page, and raises what the user does, read one action a line.
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.UI;
using System.Xml.Serialization;
using Welririx.Core;
using Welririx.MeterManagement.Water;
using Welririx.UI.Web.Controls;

namespace TaskHost
{
    public static class Program
    {
        public static int Main(string[] p_Args)
        {
            // Without a database path, or when that file does not exist, the host prints the usage
            // line and exits with 1 before any applet is built.
            if (p_Args.Length < 1 || !File.Exists(p_Args[0]))
            {
                Console.Error.WriteLine("usage: mono TaskHost.exe DATABASE [SAVED_CONFIG]  (DATABASE: an existing SQLite file)");
                return 1;
            }
            // The user carries the database path that every component query opens, and the session
            // that holds the applet's state values.
            WaterMeterReadingRunTaskApplet applet = new WaterMeterReadingRunTaskApplet { CurrentUser = new User(p_Args[0]) };
            // The "task" ID becomes the prefix of every form name. For example, control "Cycle" is
            // posted as "task_Cycle". Results are added up with "+", so the running result keeps
            // the worst severity and joins the messages.
            Result result = applet.InitViewEx(1, "task", "");
            if (p_Args.Length > 1)
            {
                // The saved configuration is set after InitViewEx and before LoadPage, so it is
                // already in place while the page loads.
                applet.TaskConfig = File.ReadAllText(p_Args[1]);
            }
            Control view;
            result += applet.LoadPage(out view);
            Console.WriteLine("page " + applet.TaskConfigPageName);
            foreach (DropDownBox box in view.Controls.OfType<DropDownBox>())
            {
                Console.WriteLine("  " + box.ID + " items: " + string.Join(", ", box.Items.Select(item => item.Text + "=" + item.Value)));
            }
            Show(applet, result);
            string line;
            // Each input line is one user action, until standard input ends. Each action is
            // echoed, and the page is then shown again.
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                Console.WriteLine("> " + line);
                // Empty lines are skipped before words[0] is read, because an empty line splits
                // into no words.
                if (line.Length == 0) continue;
                if (line.Contains("="))
                {
                    // The line is split at its first "=", so the value may itself contain "=". For
                    // example, "Cycle = A=1" posts "A=1" to "Cycle".
                    Post(applet, line.Substring(0, line.IndexOf('=')).Trim(), line.Substring(line.IndexOf('=') + 1).Trim());
                    // Posting a value raises no event, so the result shown next is plain success.
                    result = Result.Success;
                }
                else if (words[0] == "pick" && applet.OpenedWindow != null)
                {
                    // Words that parse as integers are passed as int, the others as strings. For
                    // example, "pick 12 abc" gives {12, "abc"}.
                    object[] values = words.Skip(1).Select(word => { int number; return int.TryParse(word, out number) ? (object)number : word; }).ToArray();
                    // A search window hands back a grid state, not plain values. So the first word
                    // becomes the only row of a one-column "Code" table, and that row is selected.
                    if (applet.OpenedWindow == "GenericSearchWindow" && values.Length > 0)
                    {
                        DataTable cycles = new DataTable();
                        cycles.Columns.Add("Code");
                        cycles.Rows.Add(words[1]);
                        GridState choice = new GridState(cycles);
                        choice.Select(new[] { words[1] });
                        values = new object[] { choice };
                    }
                    // CloseWindow clears the open window before it calls the stored callback, so
                    // the callback may open another window.
                    result = applet.CloseWindow(values);
                }
                else if (line == "save")
                {
                    result = applet.OnValidate();
                    if (result.IsSuccess) Console.WriteLine(applet.TaskConfig);
                }
                else if (line == "condition")
                {
                    object condition;
                    result = applet.GetCondition(0, out condition);
                    // The condition is serialized by its runtime type, whatever object
                    // GetCondition returned.
                    if (condition != null) new XmlSerializer(condition.GetType()).Serialize(Console.Out, condition);
                    Console.WriteLine();
                }
                else if (line == "close")
                {
                    applet.Close();
                    // The count shows how many state values are still in the session after the
                    // applet's cleanup has run.
                    Console.WriteLine("closed; task state left in the session: " + applet.CurrentUser.Session.Count);
                    return 0;
                }
                else
                {
                    // Any other line is taken as the name of a public method with no parameters.
                    // It is run only if it returns Result. For example, a line "Foo" calls
                    // applet.Foo().
                    MethodInfo method = applet.GetType().GetMethod(line, Type.EmptyTypes);
                    if (method == null || method.ReturnType != typeof(Result))
                    {
                        Console.WriteLine("unknown action: " + line);
                        continue;
                    }
                    result = (Result)method.Invoke(applet, null);
                }
                Show(applet, result);
            }
            return 0;
        }

        /// <summary>Posts what the user entered in a control, as the browser would.</summary>
        private static void Post(WaterMeterReadingRunTaskApplet p_Applet, string p_sId, string p_sValue)
        {
            // The ID is given undecorated, and the applet adds its prefix.
            string name = p_Applet.GetDecoratedName(p_sId);
            object current = p_Applet.ControlValues[name];
            // The value already in the form decides the conversion. A bool needs "true" or
            // "false", or bool.Parse throws. A grid takes comma-separated row keys and replaces
            // its selection. Anything else, including a name not yet in the form, is stored as a
            // string.
            if (current is bool)
                p_Applet.ControlValues[name] = bool.Parse(p_sValue);
            else if (current is GridState)
                ((GridState)current).Select(p_sValue.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(key => key.Trim()));
            else
                p_Applet.ControlValues[name] = p_sValue;
        }

        /// <summary>Prints the result, the client commands, what is open and the form.</summary>
        private static void Show(WaterMeterReadingRunTaskApplet p_Applet, Result p_Result)
        {
            Console.WriteLine("  result: " + p_Result.Severity + (p_Result.Message.Length > 0 ? " " + p_Result.Message : ""));
            // RunCommands applies each queued command to the form and empties the queue, so each
            // command is printed once and its effect shows in the form lines below.
            foreach (ClientCommand command in p_Applet.Page.RunCommands())
            {
                Console.WriteLine("  command: " + command);
            }
            if (p_Applet.OpenedWindow != null)
            {
                Console.WriteLine("  open: " + p_Applet.OpenedWindow + "(" + string.Join(", ", p_Applet.OpenedParms) + ")");
            }
            // Names are sorted so the form prints in the same order every time.
            foreach (string name in p_Applet.ControlValues.Keys.Cast<string>().OrderBy(name => name))
            {
                object value = p_Applet.ControlValues[name];
                GridState grid = value as GridState;
                // Grid rows print as their column values, marked [x] when selected. A control
                // counts as disabled unless its Enabled attribute is exactly true, so a missing
                // attribute shows "(disabled)".
                Console.WriteLine("  " + name + " = " + (grid == null ? "\"" + value + "\""
                    : string.Join("; ", grid.Rows.Select(row => (grid.SelectedRows.Contains(row) ? "[x] " : "[ ] ") + string.Join(" ", row.Data.ItemArray))))
                    + (true.Equals(p_Applet.ControlAttributes[name + ".Enabled"]) ? "" : " (disabled)")
                    + (true.Equals(p_Applet.ControlAttributes[name + ".Required"]) ? " (required)" : ""));
            }
        }
    }
}
